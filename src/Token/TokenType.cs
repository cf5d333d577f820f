/*
 * Defines the fixed set of token kinds as a CustomEnum. Each kind has four flags: whether it may
 * be used on the performer, on the target, and separately on the performer and target in the
 * multi-hit damaging skill ignore checks. Every kind is a static readonly field built through the
 * private constructor, named with its field name lowercased. COUNT is read from the base on each
 * access.
 */
using System;

using Assets.Code.Skill;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Token
{
	// The type of tokens, and if they are valid to target actors with during a skill effect
	public class TokenType : CustomEnum<TokenType>
	{
		/// <summary>
		/// RIPOSTE, ON_KILLED and DEATHS_DOOR_ARMOR are the only kinds with false for performer.
		/// Every kind is true for target.
		/// </summary>
		public readonly bool m_IsValidForPerformer;
		public readonly bool m_IsValidForTarget;
		/// <summary>
		/// CRIT, SKILL_CALCULATE_DAMAGE_BUFF, SKILL_CALCULATE_DAMAGE_TOKEN_IGNORE and
		/// SKILL_DAMAGE_TOKEN_IGNORE are false for both multi-hit flags. EVADE is false for
		/// performer only. Every other kind is true for both.
		/// </summary>
		public readonly bool m_IsValidForMultiHitDamagingSkillIgnorePerformer;
		public readonly bool m_IsValidForMultiHitDamagingSkillIgnoreTarget;
		
		/// <summary>
		/// Computed from GetInstanceCount on each read instead of being stored. It therefore
		/// reflects every instance the base counts, including any added here later.
		/// </summary>
		static public int COUNT { get { return GetInstanceCount(); } }

		/// <summary>
		/// The attribute sits on MANUAL alone. As C# static field initializers, all these fields
		/// still run in declaration order, so moving one changes the order in which the base
		/// constructor receives the names.
		/// </summary>
		[StaticInitializer]
		public static readonly TokenType MANUAL									= new TokenType("MANUAL".ToLowerInvariant()									, true	, true	, true	, true	);
		
		/// <summary>
		/// The name is the field name passed through ToLowerInvariant, so CRIT is named "crit". A
		/// new kind should follow the same pattern so its name matches its field.
		/// </summary>
		public static readonly TokenType CRIT 									= new TokenType("CRIT".ToLowerInvariant()									, true	, true	, false	, false	);
		/// <summary>
		/// EVADE is the only kind whose two multi-hit flags differ: false for performer, true for
		/// target.
		/// </summary>
		public static readonly TokenType EVADE									= new TokenType("EVADE".ToLowerInvariant()									, true	, true	, false	, true	);
		public static readonly TokenType BLOCK_MOVE 							= new TokenType("BLOCK_MOVE".ToLowerInvariant()								, true	, true	, true	, true	);
		
		public static readonly TokenType TURN									= new TokenType("TURN".ToLowerInvariant()									, true	, true	, true	, true	);
	
		public static readonly TokenType SKILL_BUFF								= new TokenType("SKILL_BUFF".ToLowerInvariant()								, true	, true	, true	, true	);
		public static readonly TokenType SKILL_CALCULATE_DAMAGE_BUFF			= new TokenType("SKILL_CALCULATE_DAMAGE_BUFF".ToLowerInvariant()			, true	, true	, false	, false	);
		
		public static readonly TokenType SKILL_DAMAGE_BUFF						= new TokenType("SKILL_DAMAGE_BUFF".ToLowerInvariant()						, true	, true	, true	, true	);
		
		public static readonly TokenType ROUND_START_BUFF 						= new TokenType("ROUND_START_BUFF".ToLowerInvariant()						, true	, true	, true	, true	);
		public static readonly TokenType ROUND_END_BUFF 						= new TokenType("ROUND_END_BUFF".ToLowerInvariant()							, true	, true	, true	, true	);

		public static readonly TokenType SKILL_EFFECT 							= new TokenType("SKILL_EFFECT".ToLowerInvariant()							, true	, true	, true	, true	);
		public static readonly TokenType SKILL_TOKEN_IGNORE 					= new TokenType("SKILL_TOKEN_IGNORE".ToLowerInvariant()						, true	, true	, true	, true	);
		/// <summary>
		/// This kind and the next, along with CRIT and SKILL_CALCULATE_DAMAGE_BUFF, are the only
		/// ones excluded from both multi-hit ignore checks.
		/// </summary>
		public static readonly TokenType SKILL_CALCULATE_DAMAGE_TOKEN_IGNORE 	= new TokenType("SKILL_CALCULATE_DAMAGE_TOKEN_IGNORE".ToLowerInvariant()	, true	, true	, false	, false	);
		public static readonly TokenType SKILL_DAMAGE_TOKEN_IGNORE				= new TokenType("SKILL_DAMAGE_TOKEN_IGNORE".ToLowerInvariant()				, true	, true	, false	, false	);
		
		public static readonly TokenType EXTRA_LAUNCH 							= new TokenType("EXTRA_LAUNCH".ToLowerInvariant()							, true	, true	, true	, true	);
		public static readonly TokenType EXTRA_TARGET 							= new TokenType("EXTRA_TARGET".ToLowerInvariant()							, true	, true	, true	, true	);
		public static readonly TokenType SKIP_TURN								= new TokenType("SKIP_TURN".ToLowerInvariant()								, true	, true	, true	, true	);
		public static readonly TokenType FORCED_TARGET							= new TokenType("FORCED_TARGET".ToLowerInvariant()							, true	, true	, true	, true	);
		public static readonly TokenType BLOCK_STRESS_DAMAGE					= new TokenType("BLOCK_STRESS_DAMAGE".ToLowerInvariant()					, true	, true	, true	, true	);
		public static readonly TokenType DELAY_TURN								= new TokenType("DELAY_TURN".ToLowerInvariant()								, true	, true	, true	, true	);

		public static readonly TokenType STEALTH    							= new TokenType("STEALTH".ToLowerInvariant()    							, true	, true	, true	, true	);

		public static readonly TokenType GUARD									= new TokenType("GUARD".ToLowerInvariant()									, true	, true	, true	, true	);
		public static readonly TokenType GUARDING								= new TokenType("GUARDING".ToLowerInvariant()								, true	, true	, true	, true	);

		/// <summary>
		/// RIPOSTE is not valid on the performer in ordinary use, but it stays valid for both
		/// multi-hit checks.
		/// </summary>
		public static readonly TokenType RIPOSTE 								= new TokenType("RIPOSTE".ToLowerInvariant()								, false , true	, true	, true	);
	    
		public static readonly TokenType BLOCK_DOT_APPLY						= new TokenType("BLOCK_DOT_APPLY".ToLowerInvariant()						, true	, true	, true	, true	);
		
		public static readonly TokenType PASSIVE    							= new TokenType("PASSIVE".ToLowerInvariant()    							, true	, true	, true	, true	);
		
		public static readonly TokenType ON_DAMAGING_BLOCKED					= new TokenType("ON_DAMAGING_BLOCKED".ToLowerInvariant()					, true	, true	, true	, true	);
		public static readonly TokenType ON_DAMAGING_HIT						= new TokenType("ON_DAMAGING_HIT".ToLowerInvariant()						, true	, true	, true	, true	);
		public static readonly TokenType ON_DAMAGING_MISS						= new TokenType("ON_DAMAGING_MISS".ToLowerInvariant()						, true	, true	, true	, true	);
		public static readonly TokenType ON_NON_DAMAGING_MISS					= new TokenType("ON_NON_DAMAGING_MISS".ToLowerInvariant()					, true	, true	, true	, true	);
		public static readonly TokenType ON_NON_DAMAGING_HIT					= new TokenType("ON_NON_DAMAGING_HIT".ToLowerInvariant()					, true	, true	, true	, true	);
		/// <summary>
		/// ON_KILLED, like RIPOSTE and DEATHS_DOOR_ARMOR below, is excluded only for the performer
		/// in ordinary use.
		/// </summary>
		public static readonly TokenType ON_KILLED								= new TokenType("ON_KILLED".ToLowerInvariant()								, false	, true	, true	, true	);

		public static readonly TokenType DEATHS_DOOR_ARMOR						= new TokenType("DEATHS_DOOR_ARMOR".ToLowerInvariant()						, false	, true	, true	, true	);

		/// <summary>
		/// Arguments follow the column order of the table above: performer, target, multi-hit
		/// performer, multi-hit target. A new row with columns out of order would silently set the
		/// wrong flags.
		/// </summary>
		private TokenType(string name, bool isValidForPerformer, bool isValidForTarget, bool isValidForMultiHitDamagingSkillIgnorePerformer, bool isValidForMultiHitDamagingSkillIgnoreTarget) : base(name)
		{
			m_IsValidForPerformer 		 									= isValidForPerformer;
			m_IsValidForTarget		  	  	   								= isValidForTarget;
			m_IsValidForMultiHitDamagingSkillIgnorePerformer 				= isValidForMultiHitDamagingSkillIgnorePerformer;
			m_IsValidForMultiHitDamagingSkillIgnoreTarget 					= isValidForMultiHitDamagingSkillIgnoreTarget;
		}
	}

}
