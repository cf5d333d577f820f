/*
 * Holds one effect's settings, loaded from CSV text, plus the lists and per-attribute tag map
 * built from them. The constructor hands the text to CsvUtils.ParseText and handles the keys that
 * fill the condition, buff, quirk and run-value collections. Init then adds a condition looked up
 * by id. PostInit builds the skill-attribute tag map and the chance-multiplier sub-types, then
 * checks token, arena modifier, dot, item and skill ids against their libraries. Validate checks
 * the stress, crit, actor class and tag values. Other code uses the Has* properties, GetMaxAmount
 * and the token and skill-block queries to inspect the effect without applying it.
 */
using System;
using System.Collections.Generic;

using Assets.Code.Actor;
using Assets.Code.Bark;
using Assets.Code.Buff;
using Assets.Code.Combat.ArenaModifier;
using Assets.Code.Combat.Summon;
using Assets.Code.Condition;
using Assets.Code.Dot;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Quirk;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Token;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Assets.Code.Effect
{
	/// <summary>
	/// Most settings are public readonly fields with defaults that mean "not used". The derived
	/// collections are empty or null until Init and PostInit fill them, so code that reads the tag
	/// map must run after PostInit.
	/// </summary>
	public class EffectDefinition : SerializedLibraryElement<EffectDefinition>, IContentContainer<EffectDefinition>, IEquatable<EffectDefinition>, ISkillAttributeContainer
	{
		/// <summary>
		/// The callback handles only the keys listed in the switch. It returns true for a key it
		/// handled and false otherwise, and ParseText is given that result for each key.
		/// </summary>
		public EffectDefinition(string id, string csvText) : base(id)
		{
			CsvUtils.ParseText(csvText, m_Id, this, parseMembers: true, (key, cells) =>
			{
				bool parseResult = false;
				switch(key)
				{
					default:
						// Any key not listed above is tried as a run value type. When
						// RunValueType.Parse returns null the key counts as unhandled.
						RunValueType runValueType = RunValueType.Parse(key);
						if(runValueType != null)
						{
							// The value comes from the second cell of the row. If a run value type
							// appears twice, the later row overwrites the earlier one.
							m_RunValues[runValueType] = cells[1].ToFloatOrDefault();
							parseResult = true;
						}
						break;
					case "any_conditions":
						// Both keys use the same condition parser. "any_conditions" fills the list
						// that AnyConditions exposes, and "all_conditions" fills the list that
						// AllConditions exposes.
						parseResult = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AnyConditions);
						break;
					case "all_conditions":
						parseResult = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AllConditions);
						break;
					case "buffs":
						parseResult = BuffParse.ParseTextIntoBuffs(cells, GetType(), m_Id, m_Buffs);
						break;
					case "quirks":
						parseResult = QuirkParse.ParseTextIntoQuirks(cells, GetType(), id, m_Quirks);
						break;
				}

				return parseResult;
			});
		}

		/// <summary>
		/// The order matters. SetChanceMultiplierStatSubTypes and PostInitValidate both run after
		/// SetSkillAttributes, and PostInitValidate reads m_SkillAttributeTagsPerType, which stays
		/// null until that method has run.
		/// </summary>
		public void PostInit()
		{
			SetSkillAttributes();
			SetChanceMultiplierStatSubTypes();
			PostInitValidate();
		}

		/// <summary>
		/// Checks that use only this effect's own fields and the actor, quirk and buff libraries.
		/// Every problem is logged, not only the first one, and any logged problem makes the result
		/// false.
		/// </summary>
		public override bool Validate()
		{
			bool returnIsValid = true;

			// Init adds a condition to m_AllConditions when m_ConditionId names a known condition.
			// If this runs after Init and the list is still empty, the id named no condition.
			// Before Init the check fails whenever an id is set.
			if(m_ConditionId != null && m_AllConditions.IsEmpty())
			{
				Debug.LogErrorFormat("Effect:[{0}] has invalid m_ConditionId {1}]", m_Id, m_ConditionId);
				returnIsValid = false;
			}

			// A null class id is skipped, so only ids that are set must name an ActorDataClass in
			// the library.
			ValidateActorClassId(m_ChangeClassActorId);
			ValidateActorClassId(m_SummonClassActorId);

			ValidateQuirkTag(m_QuirkAddTag);
			ValidateQuirkTag(m_QuirkRemoveTag);

			ValidateBuffTag(m_BuffRemoveTag);
			// Each tag in the remove-all list must belong to at least one buff, the same as the
			// single remove tag.
			foreach(string tag in m_BuffRemoveAllTags)
			{
				ValidateBuffTag(tag);
			}

			if(m_StressDamage < 0)
			{
				Debug.LogErrorFormat("Effect[{0}] has negative stress damage", m_Id);
				returnIsValid = false;
			}

			if(m_StressHeal < 0)
			{
				Debug.LogErrorFormat("Effect[{0}] has negative stress heal", m_Id);
				returnIsValid = false;
			}

			// Only a positive crit chance paired with a multiplier of zero or less is rejected.
			// For example, chance 0.2 with multiplier 0 fails, chance 0.2 with multiplier 1.5
			// passes, and chance 0 with multiplier 1.5 passes.
			if(m_CritChance > 0 || m_CritMultiplier > 0)
			{
				if(m_CritChance > 0 && m_CritMultiplier <= 0)
				{
					Debug.LogErrorFormat("Effect[{0}] m_CritChance[{1}] and m_CritMultiplier[{2}] both need to be positive", m_Id, m_CritChance, m_CritMultiplier);
					returnIsValid = false;
				}
			}

			return returnIsValid;

			// The local functions below capture returnIsValid, so each one can clear the result
			// that the method returns.
			void ValidateActorClassId(string actorClassId)
			{
				if(actorClassId != null)
				{
					ActorDataClass actorClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(actorClassId);
					if(actorClass == null)
					{
						Debug.LogErrorFormat("Effect:[{0}] has invalid actor class id {1}]", m_Id, actorClassId);
						returnIsValid = false;
					}
				}
			}

			void ValidateQuirkTag(string quirkTag)
			{
				if(quirkTag != null)
				{
					bool isValid = LibraryQuirk.LibraryQuirkInstance.AllTags.Contains(quirkTag);
					if(!isValid)
					{
						Debug.LogErrorFormat("Effect:[{0}] has quirk tag {1} that does not exist on any quirks", m_Id, quirkTag);
						returnIsValid = false;
					}
				}
			}

			void ValidateBuffTag(string buffTag)
			{
				if(buffTag != null)
				{
					bool isValid = LibraryBuff.LibraryBuffInstance.AllTags.Contains(buffTag);
					if(!isValid)
					{
						Debug.LogErrorFormat("Effect:[{0}] has buff tag {1} that does not exist on any buffs", m_Id, buffTag);
						returnIsValid = false;
					}
				}
			}
		}

		/// <summary>
		/// Checks that need the skill-attribute tag map built by SetSkillAttributes, plus id
		/// lookups in the token, arena modifier, dot, item and skill libraries.
		/// </summary>
		private bool PostInitValidate()
		{
			bool returnIsValid = true;

			// An effect that moves is meant to carry only the MOVE attribute. If the map has more
			// than one key, this logs an error but leaves the result unchanged.
			if(HasMove && m_SkillAttributeTagsPerType.Keys.Count > 1)
			{
				Debug.LogError("Effect[" + m_Id + "]] has move but is not a move only effect");
			}

			// A locked team position needs at least one skill attribute whose type has
			// m_IsValidForLockTeamPosition set; otherwise the effect fails this check.
			if(m_IsLockedTeamPosition)
			{
				bool somethingToLock = false;
				foreach(SkillAttributeType key in m_SkillAttributeTagsPerType.Keys)
				{
					if(key.m_IsValidForLockTeamPosition)
					{
						somethingToLock = true;
					}
				}
				if(!somethingToLock)
				{
					Debug.LogErrorFormat("Effect[" + m_Id + "] is Lock Team Position but has nothing with that functionality");
					returnIsValid = false;
				}
			}

			// The token add id, and every id in the convert-from and invert lists, must be keys in
			// the token library. Each missing id is logged and fails the check.
			if(m_TokenAddId != null)
			{
				if(!SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetHasLibraryKey(m_TokenAddId))
				{
					Debug.LogError("Effect: [" + m_Id + "] has invalid m_TokenAddId: [" + m_TokenAddId + "]");
					returnIsValid = false;
				}
			}

			foreach(string tokenId in m_TokenConvertFromTokenIds)
			{
				if(!SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetHasLibraryKey(tokenId))
				{
					Debug.LogError("Effect: [" + m_Id + "] has invalid m_TokenConvertFromTokenId: [" + tokenId + "]");
					returnIsValid = false;
				}
			}

			foreach(string tokenId in m_TokenInvertIds)
			{
				if(!SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetHasLibraryKey(tokenId))
				{
					Debug.LogError("Effect: [" + m_Id + "] has invalid m_TokenInvertId: [" + tokenId + "]");
					returnIsValid = false;
				}
			}

			// The arena modifier, dot, stage coach and skill id checks from here to the end only
			// log an error. They do not change the returned result.
			if(m_ArenaModifierStartId != null)
			{
				if(!SingletonMonoBehaviour<Library<string, ArenaModifierDefinition>>.Instance.GetHasLibraryKey(m_ArenaModifierStartId))
				{
					Debug.LogError("Effect: " + m_Id + " has invalid m_ArenaModifierStartId " + m_ArenaModifierStartId);
				}
			}
			if(m_ArenaModifierStopId != null)
			{
				if(!SingletonMonoBehaviour<Library<string, ArenaModifierDefinition>>.Instance.GetHasLibraryKey(m_ArenaModifierStopId))
				{
					Debug.LogError("Effect: " + m_Id + " has invalid m_ArenaModifierStopId " + m_ArenaModifierStopId);
				}
			}
			if(m_DotAddId != null)
			{
				if(!SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetHasLibraryKey(m_DotAddId))
				{
					Debug.LogError("Effect: " + m_Id + " has invalid m_DotAddId " + m_DotAddId);
				}
			}
			if(m_StageCoachUpgradeRemoveId != null)
			{
				if(!SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetHasLibraryKey(m_StageCoachUpgradeRemoveId))
				{
					Debug.LogError("Effect: " + m_Id + " has invalid m_StageCoachUpgradeRemoveId " + m_StageCoachUpgradeRemoveId);
				}
			}

			if(m_SkillEquipId != null)
			{
				if(!SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetHasLibraryKey(m_SkillEquipId))
				{
					Debug.LogError("Effect: " + m_Id + " has invalid m_SkillEquipId " + m_SkillEquipId);
				}
			}
			if(m_SkillUnequipId != null)
			{
				if(!SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetHasLibraryKey(m_SkillUnequipId))
				{
					Debug.LogError("Effect: " + m_Id + " has invalid m_SkillUnequipId " + m_SkillUnequipId);
				}
			}

			return returnIsValid;
		}

		public void Init()
		{
			// Looks up a condition by m_ConditionId, or by the effect's own id when no condition
			// id is set. For an effect with id "x" and no condition id, a condition named "x" is
			// added if the library has one.
			string colorId = ( m_ConditionId != null ) ? m_ConditionId : m_Id;
			ConditionDefinition conditionDefinition = SingletonMonoBehaviour<Library<string, ConditionDefinition>>.Instance.GetLibraryElement(colorId);
			if(conditionDefinition != null)
			{
				// Nothing stops a repeat, so calling Init twice adds the same condition twice.
				m_AllConditions.Add(conditionDefinition);
			}
		}

		public EffectDefinition GetContent()
		{
			return this;
		}

		/// <summary>
		/// Two effects are equal when their ids match; no other field is compared. A null argument
		/// throws NullReferenceException.
		/// </summary>
		public bool Equals(EffectDefinition effectDefinition)
		{
			return m_Id == effectDefinition.m_Id;
		}

		/// <summary>
		/// Returns the largest value + range sum over the pairs listed below, and never less than
		/// 0. For example, stress damage 3 with range 2 gives 5, and health damage 4 with range 0
		/// gives 4, so the result is 5. A move of -2 gives -2 and never beats the starting 0. Pairs
		/// not listed, such as token invert, dot copy, buff remove or affinity, do not count.
		/// </summary>
		public float GetMaxAmount()
		{
			float returnMaxAmount = 0;

			CheckMaxAmount(m_Move, m_MoveRange);
			CheckMaxAmount(m_StressDamage, m_StressDamageRange);
			CheckMaxAmount(m_StressDamageUpTo, m_StressDamageUpToRange);
			CheckMaxAmount(m_StressDamageDownFromMax, m_StressDamageDownFromMaxRange);
			CheckMaxAmount(m_StressHeal, m_StressHealRange);
			CheckMaxAmount(m_StressHealDownTo, m_StressHealDownToRange);
			CheckMaxAmount(m_StressHealDownFromMax, m_StressHealDownFromMaxRange);
			CheckMaxAmount(m_TokenAddAmount, m_TokenAddAmountRange);
			CheckMaxAmount(m_TokenRemoveAmount, m_TokenRemoveAmountRange);
			CheckMaxAmount(m_TokenConvertAmount, m_TokenConvertAmountRange);
			CheckMaxAmount(m_TokenStealAmount, m_TokenStealAmountRange);
			CheckMaxAmount(m_TokenCopyAmount, m_TokenCopyAmountRange);
			CheckMaxAmount(m_AddTurn, m_AddTurnRange);
			CheckMaxAmount(m_RemoveTurn, m_RemoveTurnRange);
			CheckMaxAmount(m_HealthDamageAmount, m_HealthDamageAmountRange);
			CheckMaxAmount(m_HealthDamagePercent, m_HealthDamagePercentRange);
			CheckMaxAmount(m_HealthDamageDownToPercent, m_HealthDamageDownToPercentRange);
			CheckMaxAmount(m_HealthHealAmount, m_HealthHealAmountRange);
			CheckMaxAmount(m_HealthHealPercent, m_HealthHealPercentRange);
			CheckMaxAmount(m_HealthHealUpToPercent, m_HealthHealUpToPercentRange);

			CheckMaxAmount(m_QuirkAddAmount, m_QuirkAddAmountRange);
			CheckMaxAmount(m_QuirkRemoveAmount, m_QuirkRemoveAmountRange);
			CheckMaxAmount(m_DotAddAmount, m_DotAddAmountRange);
			CheckMaxAmount(m_DotRemoveAmount, m_DotRemoveAmountRange);
			CheckMaxAmount(m_DotStealAmount, m_DotStealAmountRange);

			return returnMaxAmount;

			// Int pairs are widened to float here, so int and float fields can be compared on the
			// same scale.
			void CheckMaxAmount(float amount, float amountRange)
			{
				float i = amount + amountRange;
				if(i > returnMaxAmount)
				{
					returnMaxAmount = i;
				}
			}
		}

		/// <summary>
		/// Gathers the tokens this effect could place on a target: by add id or tag, the convert
		/// target, the steal and copy tags, and the inverses of the invert ids. It returns null,
		/// not an empty list, when nothing is found. A token that matches more than one source
		/// appears more than once.
		/// </summary>
		public IReadOnlyList<TokenDefinition> GetPotentialAddedTokens()
		{
			List<TokenDefinition> returnPotentialTokens = null;

			AddById(m_TokenAddId, isInvert: false);
			AddByTag(m_TokenAddTag);

			AddById(m_TokenConvertToId, isInvert: false);

			AddByTags(m_TokenStealTags);
			AddByTags(m_TokenCopyTags);

			// For invert ids, the token's InvertToken is added instead of the token itself. That
			// value is added without a null check, which is why callers check each entry for null.
			AddByIds(m_TokenInvertIds, isInvert: true);

			return returnPotentialTokens;

			// The list is created only when the first token is added, so the method allocates
			// nothing when no token is found.
			void Add(TokenDefinition tokenDefinition)
			{
				if(returnPotentialTokens == null)
				{
					returnPotentialTokens = new List<TokenDefinition>();
				}
				returnPotentialTokens.Add(tokenDefinition);
			}

			void AddById(string tokenId, bool isInvert)
			{
				if(tokenId != null)
				{
					TokenDefinition tokenDefinition = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(tokenId);
					if(tokenDefinition != null)
					{
						Add(isInvert ? tokenDefinition.InvertToken : tokenDefinition);
					}
				}
			}

			void AddByIds(IReadOnlyList<string> tokenIds, bool isInvert)
			{
				foreach(string tokenId in tokenIds)
				{
					AddById(tokenId, isInvert);
				}
			}

			void AddByTag(string tokenTag)
			{
				if(tokenTag != null)
				{
					// Every token in the library whose Tags contain this tag is added, so one tag
					// can add many tokens.
					IReadOnlyList<TokenDefinition> tokenDefinitions = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElements(tokenDefinition => tokenDefinition.Tags.Contains(tokenTag));
					foreach(TokenDefinition tokenDefinition in tokenDefinitions)
					{
						Add(tokenDefinition);
					}
				}
			}

			void AddByTags(IReadOnlyList<string> tokenTags)
			{
				// The steal and copy tag lists default to null rather than to an empty list, so a
				// null list is treated as "no tags".
				if(tokenTags != null)
				{
					foreach(string tokenTag in tokenTags)
					{
						AddByTag(tokenTag);
					}
				}
			}
		}

		/// <summary>
		/// Appends to the caller's list without clearing it, so the caller decides whether to start
		/// with an empty list. It adds the skill block of each potential token, each listed buff,
		/// the added dot and each listed quirk, skipping any block that is null. Duplicates are
		/// kept.
		/// </summary>
		public void GetSkillBlocksThatCanBeAdded(List<SkillBlockDefinition> destinationSkillBlocksThatCanBeAdded)
		{
			IReadOnlyList<TokenDefinition> tokenDefinitionsThatCanAdded = GetPotentialAddedTokens();
			if(tokenDefinitionsThatCanAdded != null)
			{
				foreach(TokenDefinition tokenDefinition in tokenDefinitionsThatCanAdded)
				{
					if(tokenDefinition != null)
					{
						SkillBlockDefinition skillBlockDefinition = tokenDefinition.SkillBlockDefinition;
						if(skillBlockDefinition != null)
						{
							destinationSkillBlocksThatCanBeAdded.Add(skillBlockDefinition);
						}
					}
				}
			}

			// Buffs come from m_Buffs only. The buff remove fields are not used here.
			foreach(BuffDefinition buffDefinition in m_Buffs)
			{
				SkillBlockDefinition skillBlockDefinition = buffDefinition.SkillBlockDefinition;
				if(skillBlockDefinition != null)
				{
					destinationSkillBlocksThatCanBeAdded.Add(skillBlockDefinition);
				}
			}

			// The dot is looked up by m_DotAddId whenever that id is set, even if the add amount
			// is zero.
			if(m_DotAddId != null)
			{
				DotDefinition dotDefinition = SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElement(m_DotAddId);
				if(dotDefinition != null)
				{
					SkillBlockDefinition skillBlockDefinition = dotDefinition.SkillBlockDefinition;
					if(skillBlockDefinition != null)
					{
						destinationSkillBlocksThatCanBeAdded.Add(skillBlockDefinition);
					}
				}
			}

			foreach(QuirkDefinition quirkDefinition in m_Quirks)
			{
				SkillBlockDefinition skillBlockDefinition = quirkDefinition.SkillBlockDefinition;
				if(skillBlockDefinition != null)
				{
					destinationSkillBlocksThatCanBeAdded.Add(skillBlockDefinition);
				}
			}
		}

		public IReadOnlyList<ConditionDefinition> AllConditions => m_AllConditions;
		public IReadOnlyList<ConditionDefinition> AnyConditions => m_AnyConditions;
		public IReadOnlyList<BuffDefinition> Buffs => m_Buffs;
		public IReadOnlyList<QuirkDefinition> Quirks => m_Quirks;
		public IReadOnlyDictionary<RunValueType, float> RunValues => m_RunValues;

		/// <summary>
		/// Uses != 0 rather than &gt; 0, so a negative move, a nonzero move range or shuffle all
		/// count as a move.
		/// </summary>
		public bool HasMove => m_Move != 0 || m_MoveRange != 0 || m_Shuffle == true;
		public bool HasStressDamage => m_StressDamage > 0 || m_StressDamageRange > 0 || m_StressDamageUpTo > 0 || m_StressDamageUpToRange > 0 || m_StressDamageDownFromMax > 0 || m_StressDamageDownFromMaxRange > 0;
		public bool HasStressHeal => m_StressHeal > 0 || m_StressHealRange > 0 || m_StressHealDownTo > 0 || m_StressHealDownToRange > 0 || m_StressHealDownFromMax > 0 || m_StressHealDownFromMaxRange > 0;
		/// <summary>
		/// Both parts are required: a positive amount or range, and an id or tag saying which token
		/// to add. An amount with no id or tag does not count.
		/// </summary>
		public bool HasTokenAdd => (m_TokenAddAmount > 0 || m_TokenAddAmountRange > 0) && (m_TokenAddId != null || m_TokenAddTag != null);
		public bool HasAddTurn => m_AddTurn > 0 || m_AddTurnRange > 0;
		public bool HasRemoveTurn => m_RemoveTurn > 0 || m_RemoveTurnRange > 0;
		public bool HasHealthDamage => m_HealthDamageAmount > 0 || m_HealthDamageAmountRange > 0 || m_HealthDamagePercent > 0 || m_HealthDamagePercentRange > 0 || m_HealthDamageDownToPercent > 0 || m_HealthDamageDownToPercentRange > 0;
		public bool HasHealthHeal => m_HealthHealAmount > 0 || m_HealthHealAmountRange > 0 || m_HealthHealPercent > 0 || m_HealthHealPercentRange > 0 || m_HealthHealUpToPercent > 0 || m_HealthHealUpToPercentRange > 0;
		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this reads as (amount or range &gt; 0) &amp;&amp;
		/// tag set, or else any listed quirk. For example, amount 1 with a null tag and one listed
		/// quirk gives true, while amount 1 with a null tag and no quirks gives false.
		/// </summary>
		public bool HasQuirkAdd => ( m_QuirkAddAmount > 0 || m_QuirkAddAmountRange > 0 ) && m_QuirkAddTag != null || m_Quirks.Count > 0;
		public bool HasDotAdd => ( m_DotAddAmount > 0 || m_DotAddAmountRange > 0 ) && m_DotAddId != null;
		public bool HasAffinityLeaningChange => m_AffinityLeaningChange != 0 || m_AffinityLeaningChangeRange != 0;

		/// <summary>
		/// Static and shared by all effects, so an attribute type with no branch below is reported
		/// only once per process, whatever effect meets it first.
		/// </summary>
		private static bool s_SkillAttributeIsErrorValid = true;

		/// <summary>
		/// Rebuilds the map from scratch on every call. Each SkillAttributeType whose fields are
		/// set gets one entry. The entry holds the tags gathered for that type, or null when the
		/// type gathers no tags or none were found.
		/// </summary>
		public void SetSkillAttributes()
		{
			m_SkillAttributeTagsPerType = new Dictionary<SkillAttributeType, List<string>>();

			// Types are visited by index from 0 up to COUNT. Each index is visited once, so the
			// Add call below does not meet a duplicate key.
			for(int i = 0; i < SkillAttributeType.COUNT; i++)
			{
				bool skillAttributeSet = false;

				SkillAttributeType skillAttributeType = CustomEnum<SkillAttributeType>.Cast(i);

				if(skillAttributeType == SkillAttributeType.HEALTH_DAMAGE)
				{
					skillAttributeSet |= m_HealthDamageAmount > 0 || m_HealthDamageAmountRange > 0;
					skillAttributeSet |= m_HealthDamagePercent > 0 || m_HealthDamagePercentRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.HEALTH_HEAL)
				{
					skillAttributeSet |= m_HealthHealAmount > 0 || m_HealthHealAmountRange > 0;
					skillAttributeSet |= m_HealthHealPercent > 0 || m_HealthHealPercentRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.STRESS_DAMAGE)
				{
					skillAttributeSet |= m_StressDamage > 0 || m_StressDamageRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.STRESS_HEAL)
				{
					skillAttributeSet |= m_StressHeal > 0 || m_StressHealRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.MOVE)
				{
					// MOVE here checks m_Move, m_Shuffle and a sort type other than the COUNT
					// default; m_MoveRange is not part of this test.
					skillAttributeSet |= m_Move != 0;
					skillAttributeSet |= m_Shuffle;
					skillAttributeSet |= m_SortType != ActorSortType.COUNT;
				}
				else if(skillAttributeType == SkillAttributeType.TOKEN_ADD)
				{
					skillAttributeSet |= HasTokenAdd;
				}
				else if(skillAttributeType == SkillAttributeType.TOKEN_REMOVE)
				{
					skillAttributeSet |= m_TokenRemoveAmount > 0 || m_TokenRemoveAmountRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.TOKEN_CONVERT)
				{
					skillAttributeSet |= m_TokenConvertAmount > 0 || m_TokenConvertAmountRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.TOKEN_STEAL)
				{
					skillAttributeSet |= m_TokenStealAmount > 0 || m_TokenStealAmountRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.TOKEN_COPY)
				{
					skillAttributeSet |= m_TokenCopyAmount > 0 || m_TokenCopyAmountRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.TOKEN_INVERT)
				{
					skillAttributeSet |= m_TokenInvertAmount > 0 || m_TokenInvertAmountRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.DOT_ADD)
				{
					skillAttributeSet |= HasDotAdd;
				}
				else if(skillAttributeType == SkillAttributeType.DOT_REMOVE)
				{
					skillAttributeSet |= m_DotRemoveAmount > 0 || m_DotRemoveAmountRange > 0;
					skillAttributeSet |= m_DotRemoveAllTags.Count > 0;
					skillAttributeSet |= m_DotRemoveAllTypes.Count > 0;
				}
				else if(skillAttributeType == SkillAttributeType.DOT_STEAL)
				{
					skillAttributeSet |= m_DotStealAmount > 0 || m_DotStealAmountRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.DOT_COPY)
				{
					skillAttributeSet |= m_DotCopyAmount > 0 || m_DotCopyAmountRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.BUFF_ADD)
				{
					skillAttributeSet |= ( m_Buffs.Count > 0 );
				}
				else if(skillAttributeType == SkillAttributeType.BUFF_REMOVE)
				{
					skillAttributeSet |= m_BuffRemoveAmount > 0 || m_BuffRemoveAmountRange > 0;
					skillAttributeSet |= m_BuffRemoveAllTags.Count > 0;
				}
				else if(skillAttributeType == SkillAttributeType.QUIRK_ADD)
				{
					skillAttributeSet |= ( HasQuirkAdd );
				}
				else if(skillAttributeType == SkillAttributeType.QUIRK_REMOVE)
				{
					skillAttributeSet |= m_QuirkRemoveAmount > 0 || m_QuirkRemoveAmountRange > 0;
				}
				else if(skillAttributeType == SkillAttributeType.AFFINITY_POSITIVE)
				{
					skillAttributeSet |= ( m_AffinityLeaningChange > 0 || m_AffinityLeaningChangeRange > 0 );
				}
				else if(skillAttributeType == SkillAttributeType.AFFINITY_NEGATIVE)
				{
					// A negative leaning change or range marks the negative type. Values of
					// opposite sign can set both affinity types at once.
					skillAttributeSet |= ( m_AffinityLeaningChange < 0 || m_AffinityLeaningChangeRange < 0 );
				}
				else if(skillAttributeType == SkillAttributeType.BARK)
				{
					skillAttributeSet |= m_BarkId != null;
				}
				else if(skillAttributeType == SkillAttributeType.CAPTURE)
				{
					skillAttributeSet |= m_Capture;
				}
				else if(skillAttributeType == SkillAttributeType.RELEASE)
				{
					skillAttributeSet |= m_Release;
				}
				else if(skillAttributeType == SkillAttributeType.KILL)
				{
					skillAttributeSet |= m_IsKill;
				}
				else if(s_SkillAttributeIsErrorValid)
				{
					// Any type reaching this branch gets no entry in the map, because
					// skillAttributeSet stays false.
					Debug.LogErrorFormat("Effect: No logic for SkillAttributeType:{0}", skillAttributeType.ToString());
					s_SkillAttributeIsErrorValid = false;
				}

				// Only some types collect tags in the branches below. The rest, such as health
				// damage or kill, store a null list.
				if(skillAttributeSet)
				{
					List<string> skillAttributeTypeTags = null;

					// Buff and quirk adds copy the tags that each listed definition reports for
					// the same attribute type.
					if(skillAttributeType == SkillAttributeType.BUFF_ADD)
					{
						foreach(BuffDefinition buff in m_Buffs)
						{
							AddSkillAttributeTags(buff.GetSkillAttributeTags(SkillAttributeType.BUFF_ADD));
						}
					}
					else if(skillAttributeType == SkillAttributeType.BUFF_REMOVE)
					{
						AddSkillAttributeTags(m_BuffRemoveAllTags);
						AddSkillAttributeTag(m_BuffRemoveTag);
					}
					else if(skillAttributeType == SkillAttributeType.QUIRK_ADD)
					{
						foreach(QuirkDefinition quirkDefinition in m_Quirks)
						{
							AddSkillAttributeTags(quirkDefinition.GetSkillAttributeTags(SkillAttributeType.QUIRK_ADD));
						}
					}
					else if(skillAttributeType == SkillAttributeType.QUIRK_REMOVE)
					{
						AddSkillAttributeTag(m_QuirkRemoveId);
						AddSkillAttributeTag(m_QuirkRemoveTag);
					}
					else if(skillAttributeType == SkillAttributeType.TOKEN_ADD)
					{
						// Token add takes the tags reported by the token named by m_TokenAddId, if
						// the lookup finds one, and then adds m_TokenAddTag as a tag as well.
						TokenDefinition tokenDefinition = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(m_TokenAddId);
						if(tokenDefinition != null)
						{
							AddSkillAttributeTags(tokenDefinition.GetSkillAttributeTags(SkillAttributeType.TOKEN_ADD));
						}
						AddSkillAttributeTag(m_TokenAddTag);
					}
					else if(skillAttributeType == SkillAttributeType.TOKEN_REMOVE)
					{
						AddSkillAttributeTag(m_TokenRemoveId);
						AddSkillAttributeTag(m_TokenRemoveTag);
					}
					else if(skillAttributeType == SkillAttributeType.DOT_ADD)
					{
						DotDefinition dotDefinition = SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElement(m_DotAddId);
						if(dotDefinition != null)
						{
							AddSkillAttributeTags(dotDefinition.GetSkillAttributeTags(SkillAttributeType.DOT_ADD));
						}
					}
					else if(skillAttributeType == SkillAttributeType.DOT_REMOVE)
					{
						AddSkillAttributeTag(m_DotRemoveId);
						AddSkillAttributeTags(m_DotRemoveAllTags);
						AddSkillAttributeTags(m_DotRemoveAllTypes);
					}

					// The local functions that follow are declared after this statement but can
					// still be called above it. They fill skillAttributeTypeTags, which is
					// captured by reference before this Add.
					m_SkillAttributeTagsPerType.Add(skillAttributeType, skillAttributeTypeTags);

					void AddSkillAttributeTags(IReadOnlyList<string> skillAttributeTags)
					{
						foreach(string skillAttributeTag in skillAttributeTags)
						{
							AddSkillAttributeTag(skillAttributeTag);
						}
					}

					// Null tags are skipped, and the list is created only when the first tag is
					// added, so a type with no tags keeps a null value in the map.
					void AddSkillAttributeTag(string skillAttributeTag)
					{
						if(skillAttributeTag != null)
						{
							if(skillAttributeTypeTags == null)
							{
								skillAttributeTypeTags = new List<string>();
							}
							skillAttributeTypeTags.Add(skillAttributeTag);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the map itself, not a copy. It is null until SetSkillAttributes has run.
		/// </summary>
		public IReadOnlyDictionary<SkillAttributeType, List<string>> GetSkillAttributeTagsPerType()
		{
			return m_SkillAttributeTagsPerType;
		}

		/// <summary>
		/// Builds one stat sub-type name per skill attribute reported for this effect, using the
		/// attribute's GetName. PostInit runs it after SetSkillAttributes.
		/// </summary>
		private void SetChanceMultiplierStatSubTypes()
		{
			m_ChanceMultiplierStatSubTypes = new List<string>();

			IEnumerable<SkillAttributeType> skillAttributes = this.GetSkillAttributes();

			foreach(SkillAttributeType skillAttribute in skillAttributes)
			{
				string skillAttributeStatType = skillAttribute.GetName();
				// DOT_ADD is included only when m_DotAddId resolves to a dot in the library. Every
				// other attribute is included without a check.
				if(skillAttribute == SkillAttributeType.DOT_ADD)
				{
					DotDefinition dotDefinition = SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElement(m_DotAddId);
					if(dotDefinition != null)
					{
						m_ChanceMultiplierStatSubTypes.Add(skillAttributeStatType);
					}
				}
				else
				{
					m_ChanceMultiplierStatSubTypes.Add(skillAttributeStatType);
				}
			}
		}

		/// <summary>
		/// True if any of the effect's skill attribute types appears in the target class's
		/// apply-on-kill list, or if any type has m_CanApplyOnKill set. A null target skips the
		/// class check. It reads the tag map, so PostInit must have run.
		/// </summary>
		public bool GetCanApplyOnKill(ActorDataClass targetActorClass)
		{
			bool returnCanApplyOnKill = false;

			if(!returnCanApplyOnKill && targetActorClass != null)
			{
				// This loop has no break, so it visits every key even after a match. The result is
				// the same as with a break.
				foreach(SkillAttributeType skillAttributeType in m_SkillAttributeTagsPerType.Keys)
				{
					if(targetActorClass.m_ApplyOnKillEffectSkillAttributeTypes.Contains(skillAttributeType))
					{
						returnCanApplyOnKill = true;
					}
				}
			}

			// Runs only when the target class allowed nothing, and it stops at the first type that
			// allows apply on kill.
			if(!returnCanApplyOnKill)
			{
				foreach(SkillAttributeType skillAttributeType in m_SkillAttributeTagsPerType.Keys)
				{
					if(skillAttributeType.m_CanApplyOnKill)
					{
						returnCanApplyOnKill = true;
						break;
					}
				}
			}

			return returnCanApplyOnKill;
		}

		/// <summary>
		/// True as soon as one attribute type allows crits for the side being hit: friendly targets
		/// check m_CanAllFriendlyEffectsCrit, others check m_CanAllNonFriendlyEffectsCrit. Returns
		/// false when the map is empty.
		/// </summary>
		public bool GetCanCritFromSkillAttributes(bool isFriendly)
		{
			bool canCrit = false;

			foreach(SkillAttributeType skillAttributeType in m_SkillAttributeTagsPerType.Keys)
			{
				bool isCritSkillAttributeType = isFriendly ?
					skillAttributeType.m_CanAllFriendlyEffectsCrit
					: skillAttributeType.m_CanAllNonFriendlyEffectsCrit;

				if(isCritSkillAttributeType)
				{
					canCrit = true;
					break;
				}
			}

			return canCrit;
		}

		// Chance Multipliers
		public IReadOnlyList<string> ChanceMultiplierStatSubTypes => m_ChanceMultiplierStatSubTypes;

		// Chance
		public readonly float m_Chance = 1;
		public readonly bool m_ChancePerRoundSuffix = false;
		public readonly bool m_IsAlwaysApply = false;
		public readonly bool m_IgnoreResist = false;

		// Chance/Crit	
		public readonly float m_CritChance = 0;
		/// <summary>
		/// Validate rejects a positive m_CritChance paired with a multiplier of zero or less.
		/// </summary>
		public readonly float m_CritMultiplier = 0;

		// Move
		public readonly ActorSortType m_SortType = ActorSortType.COUNT;
		/// <summary>
		/// Each move, stress, token, turn, health, quirk, dot and buff amount below is paired with
		/// a Range field, and the code tests the two together. GetMaxAmount adds value and range to
		/// find the largest possible amount for the pairs it lists.
		/// </summary>
		public readonly int m_Priority = 0;
		public readonly int m_Move = 0;
		public readonly int m_MoveRange = 0;
		public readonly bool m_Shuffle = false;
		public readonly bool m_UpdateLockedTeamPosition = false;

		// Stress
		public readonly float m_StressDamage = 0;
		/// <summary>
		/// Validate rejects a negative m_StressDamage or m_StressHeal but does not check the range
		/// fields.
		/// </summary>
		public readonly float m_StressDamageRange = 0;
		public readonly float m_StressDamageUpTo = 0;
		public readonly float m_StressDamageUpToRange = 0;
		public readonly float m_StressDamageDownFromMax = 0;
		public readonly float m_StressDamageDownFromMaxRange = 0;

		public readonly float m_StressHeal = 0;
		public readonly float m_StressHealRange = 0;
		public readonly float m_StressHealDownTo = 0;
		public readonly float m_StressHealDownToRange = 0;
		public readonly float m_StressHealDownFromMax = 0;
		public readonly float m_StressHealDownFromMaxRange = 0;

		// Lock Team Position
		public readonly bool m_IsLockedTeamPosition = false;

		// Token Add
		public readonly string m_TokenAddId = null;
		public readonly string m_TokenAddTag = null;
		/// <summary>
		/// HasTokenAdd needs this amount or the range to be positive, together with an id or tag
		/// above.
		/// </summary>
		public readonly int m_TokenAddAmount = 0;
		public readonly int m_TokenAddAmountRange = 0;

		// Token Remove
		public readonly string m_TokenRemoveId = null;
		public readonly string m_TokenRemoveTag = null;
		public readonly int m_TokenRemoveAmount = 0;
		public readonly int m_TokenRemoveAmountRange = 0;
		public readonly bool m_TokenRemoveRandom = false;

		// Token Convert
		public readonly IReadOnlyList<string> m_TokenConvertFromTokenIds = new List<string>();
		/// <summary>
		/// Unlike the convert-from token ids, these dot tags are not checked against a library in
		/// this class.
		/// </summary>
		public readonly IReadOnlyList<string> m_TokenConvertFromDotTags = new List<string>();
		/// <summary>
		/// GetPotentialAddedTokens includes the token named here as a possible added token.
		/// </summary>
		public readonly string m_TokenConvertToId = null;
		public readonly int m_TokenConvertAmount = 0;
		public readonly int m_TokenConvertAmountRange = 0;

		// Token Steal
		public readonly IReadOnlyList<string> m_TokenStealTags = null;
		/// <summary>
		/// The steal and copy tag lists default to null, and GetPotentialAddedTokens treats null as
		/// no tags.
		/// </summary>
		public readonly int m_TokenStealAmount = 0;
		public readonly int m_TokenStealAmountRange = 0;

		// Token Copy
		public readonly IReadOnlyList<string> m_TokenCopyTags = null;
		public readonly int m_TokenCopyAmount = 0;
		public readonly int m_TokenCopyAmountRange = 0;

		// Token Invert
		public readonly IReadOnlyList<string> m_TokenInvertIds = new List<string>();
		public readonly int m_TokenInvertAmount = 0;
		public readonly int m_TokenInvertAmountRange = 0;

		// Add Turn
		public readonly int m_AddTurn = 0;
		public readonly int m_AddTurnRange = 0;
		public readonly bool m_IsAddTurnEndRound = false;
		public readonly bool m_IsAddTurnValidOnExtraTurn = false;

		// Remove Turn
		public readonly int m_RemoveTurn = 0;
		public readonly int m_RemoveTurnRange = 0;

		// Health Damage
		public readonly float m_HealthDamageAmount = 0;
		public readonly float m_HealthDamageAmountRange = 0;
		public readonly float m_HealthDamagePercent = 0;
		public readonly float m_HealthDamagePercentRange = 0;
		public readonly float m_HealthDamageDownToPercent = 0;
		public readonly float m_HealthDamageDownToPercentRange = 0;

		// Health Heal
		public readonly float m_HealthHealAmount = 0;
		public readonly float m_HealthHealAmountRange = 0;
		public readonly float m_HealthHealPercent = 0;
		public readonly float m_HealthHealPercentRange = 0;
		public readonly float m_HealthHealUpToPercent = 0;
		public readonly float m_HealthHealUpToPercentRange = 0;

		// Buff Add
		private readonly List<BuffDefinition> m_Buffs = new List<BuffDefinition>();

		// Buff Remove
		public readonly List<string> m_BuffRemoveAllTags = new List<string>();
		/// <summary>
		/// Validate requires this tag, and each tag in m_BuffRemoveAllTags, to belong to at least
		/// one buff in the buff library.
		/// </summary>
		public readonly string m_BuffRemoveTag = null;
		public readonly int m_BuffRemoveAmount = 0;
		public readonly int m_BuffRemoveAmountRange = 0;
		public readonly bool m_BuffRemoveRandom = false;

		// Quirk Add
		private readonly List<QuirkDefinition> m_Quirks = new List<QuirkDefinition>();
		/// <summary>
		/// HasQuirkAdd counts this tag only when the quirk add amount or range is positive.
		/// </summary>
		public readonly string m_QuirkAddTag = null;
		public readonly string m_QuirkAddRarity = null;
		public readonly int m_QuirkAddAmount = 0;
		public readonly int m_QuirkAddAmountRange = 0;
		public readonly bool m_QuirkRemoveRandom = false;

		// Quirk Remove
		public readonly string m_QuirkRemoveId = null;
		public readonly string m_QuirkRemoveTag = null;
		public readonly int m_QuirkRemoveAmount = 0;
		public readonly int m_QuirkRemoveAmountRange = 0;
		public readonly bool m_QuirkRemoveIsLocked = false;

		// Dot Add
		public readonly string m_DotAddId = null;
		/// <summary>
		/// HasDotAdd needs m_DotAddId set and a positive amount or range. The DOT_ADD sub-type also
		/// needs the id to resolve.
		/// </summary>
		public readonly int m_DotAddAmount = 0;
		public readonly int m_DotAddAmountRange = 0;

		// Dot Remove
		public readonly string m_DotRemoveId = null;
		public readonly int m_DotRemoveAmount = 0;
		public readonly int m_DotRemoveAmountRange = 0;
		public readonly bool m_DotRemoveRandom = false;
		/// <summary>
		/// A non-empty list in either of these marks DOT_REMOVE, even when the remove amounts are
		/// zero, and its entries are stored as that attribute's tags.
		/// </summary>
		public readonly IReadOnlyList<string> m_DotRemoveAllTags = new List<string>();
		public readonly IReadOnlyList<string> m_DotRemoveAllTypes = new List<string>();

		// Dot Apply Damage
		public readonly float m_DotApplyAllEffectMultiplier = 0;

		// Dot Steal
		public readonly IReadOnlyList<string> m_DotStealTags = null;
		public readonly int m_DotStealAmount = 0;
		public readonly int m_DotStealAmountRange = 0;

		// Dot Copy
		public readonly IReadOnlyList<string> m_DotCopyTags = null;
		public readonly int m_DotCopyAmount = 0;
		public readonly int m_DotCopyAmountRange = 0;

		// Kill
		public readonly bool m_IsKill = false;

		// Revive
		public readonly bool m_IgnoreDeathClass = false;

		// Change Actor Class
		public readonly string m_ChangeClassActorId = null;

		// Summon
		public readonly string m_SummonClassActorId = null;
		/// <summary>
		/// The summon class id above must name a known actor class, or Validate fails.
		/// </summary>
		public readonly SummonLocationType m_SummonLocationType = SummonLocationType.BACK;
		public readonly bool m_SummonIfRoom = false;
		public readonly bool m_SummonIsWave = false;

		// Run Values
		public readonly bool m_RunValuesIsSetTo = false;
		/// <summary>
		/// Filled by the constructor's default case. Each key is a RunValueType and each value is
		/// the float from the second cell of its row.
		/// </summary>
		private Dictionary<RunValueType, float> m_RunValues = new Dictionary<RunValueType, float>();

		// Loot
		public readonly IReadOnlyList<string> m_LootIds = new List<string>();
		public readonly LootReason m_LootReasonOverride = null;
		public readonly string m_LootReasonId = null;

		// Affinity
		public readonly int m_AffinityLeaningChange = 0;
		public readonly int m_AffinityLeaningChangeRange = 0;

		// Bark
		public readonly string m_BarkId = null;
		public readonly BarkDisplayType m_BarkDisplayType = BarkDisplayType.NEUTRAL;

		// Misc
		public readonly bool m_ClearSkillCooldowns = false;
		public readonly bool m_IsVisible = true;

		// Scouting
		public readonly int m_ScoutNumberOfRows = 0;
		public readonly float m_ScoutRevealChance = 0;
		public readonly IReadOnlyList<NodeType> m_ScoutNodeTypes = new List<NodeType>();
		public int m_ScoutNumberOfNodeTypes = 0;
		public readonly IReadOnlyList<RouteType> m_ScoutRouteTypes = new List<RouteType>();
		public int m_ScoutNumberOfRouteTypes = 0;

		// Capture/Release
		public readonly bool m_Capture;
		public readonly bool m_Release;

		// Arena Modiier
		public readonly string m_ArenaModifierStartId = null;
		public readonly string m_ArenaModifierStopId = null;

		// Coach
		public readonly string m_StageCoachUpgradeRemoveId = null;

		// Skills
		public readonly string m_SkillEquipId = null;
		public readonly string m_SkillUnequipId = null;

		// Condition
		private readonly string m_ConditionId = null;
		/// <summary>
		/// Filled only from the "any_conditions" key.
		/// </summary>
		private List<ConditionDefinition> m_AnyConditions = new List<ConditionDefinition>();
		/// <summary>
		/// Filled from the "all_conditions" key and by Init. When m_ConditionId is set, Validate
		/// needs this list to be non-empty.
		/// </summary>
		private List<ConditionDefinition> m_AllConditions = new List<ConditionDefinition>();

		// ISkillAttributeContainer
		public readonly bool m_ShowValue;
		public readonly bool m_IsCombo;
		public readonly bool m_IsSourceOnly;
		/// <summary>
		/// Null until SetSkillAttributes runs. Keys are the attribute types this effect has, and
		/// values may be null lists.
		/// </summary>
		private Dictionary<SkillAttributeType, List<string>> m_SkillAttributeTagsPerType;

		// Chance Multipliers
		private List<string> m_ChanceMultiplierStatSubTypes = null;
	}
}
