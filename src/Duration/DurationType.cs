/*
 * Defines the fixed set of duration kinds as CustomEnum instances. Each kind carries a display
 * type, an amount range, whether it is cleaned up at combat end and which owners it is valid for.
 * COUNT reports how many instances the base enum holds.
 */
using UnityEngine;

using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Duration
{
	//-------------------------------------------------------------------------------------------------
	public class DurationType : CustomEnum<DurationType>
	{
		/// <summary>
		/// None hides the duration in description text. Inn, Embark, Battle and Turn each select
		/// their own localization key.
		/// </summary>
		public readonly DurationDisplayType m_DurationDisplayType;

		/// <summary>
		/// The amount bounds vary by kind. For example, INFINITE allows 0 to 0, SKILL_CALCULATE
		/// allows 1 to 1, and int.MaxValue leaves the top open.
		/// </summary>
		public readonly int m_MinAmount;

		public readonly int m_MaxAmount;

		/// <summary>
		/// False only for the inn, embark and infinite kinds.
		/// </summary>
		public readonly bool m_CleanupAtCombatEnd;

		/// <summary>
		/// SKILL_COOLDOWN is the only kind that is not valid for actors.
		/// </summary>
		public readonly bool m_IsValidForActor;

		/// <summary>
		/// Only ROUND_END and INFINITE are valid for arena modifiers.
		/// </summary>
		public readonly bool m_IsValidForArenaModifier;

		/// <summary>
		/// True for COMBAT_END, the inn and embark kinds, and NODE.
		/// </summary>
		public readonly bool m_IsValidForItem;

        public static int COUNT
        {
            // The count is read from the base enum's instance registry.
            get { return DurationType.GetInstanceCount(); }
        }

		//-------------------------------------------------------------------------------------------------
		private DurationType(string name, DurationDisplayType durationDisplayType, int minAmount, int maxAmount, bool cleanupAtCombatEnd, bool isValidForActor, bool isValidForArenaModifier, bool isValidForItem)
			: base(name)
		{
			m_DurationDisplayType = durationDisplayType;
			m_MinAmount = minAmount;
			m_MaxAmount = maxAmount;
			m_CleanupAtCombatEnd = cleanupAtCombatEnd;
			m_IsValidForActor = isValidForActor;
			m_IsValidForArenaModifier = isValidForArenaModifier;
			m_IsValidForItem = isValidForItem;
		}

		//-------------------------------------------------------------------------------------------------
        [StaticInitializer]
		public static readonly DurationType PERFORMER_TURN_START = new DurationType("performer_turn_start", DurationDisplayType.Turn, 1, int.MaxValue, true, true, false, false);

		public static readonly DurationType PERFORMER_TURN_END = new DurationType("performer_turn_end", DurationDisplayType.Turn, 1, int.MaxValue, true, true, false, false);

		public static readonly DurationType EVERY_TURN_START = new DurationType("every_turn_start", DurationDisplayType.Turn, 1, int.MaxValue, true, true, false, false);

		public static readonly DurationType EVERY_TURN_END = new DurationType("every_turn_end", DurationDisplayType.Turn, 1, int.MaxValue, true, true, false, false);

		public static readonly DurationType ROUND_START = new DurationType("round_start", DurationDisplayType.Turn, 1, int.MaxValue, true, true, false, false);

		/// <summary>
		/// DurationDescription special-cases this kind, showing its remaining count as rounds
		/// instead of turns.
		/// </summary>
		public static readonly DurationType ROUND_END = new DurationType("round_end", DurationDisplayType.Turn, 1, int.MaxValue, true, true, true, false);

		public static readonly DurationType COMBAT_END = new DurationType("combat_end", DurationDisplayType.Battle, 1, int.MaxValue, true, true, false, true);

		public static readonly DurationType INN_START = new DurationType("inn_start", DurationDisplayType.Inn, 1, int.MaxValue, false, true, false, true);

		public static readonly DurationType INN_END = new DurationType("inn_end", DurationDisplayType.Inn, 1, int.MaxValue, false, true, false, true);

		public static readonly DurationType EMBARK_START = new DurationType("embark_start", DurationDisplayType.Embark, 1, int.MaxValue, false, true, false, true);

		public static readonly DurationType EMBARK_END = new DurationType("embark_end", DurationDisplayType.Embark, 1, int.MaxValue, false, true, false, true);

		/// <summary>
		/// Uses the None display type with a 0 to 0 range, so its duration is never shown in text.
		/// </summary>
		public static readonly DurationType INFINITE = new DurationType("infinite", DurationDisplayType.None, 0, 0, false, true, true, false);

		public static readonly DurationType SKILL_CALCULATE = new DurationType("skill_calculate", DurationDisplayType.None, 1, 1, true, true, false, false);

		public static readonly DurationType SKILL_COOLDOWN = new DurationType("skill_cooldown", DurationDisplayType.None, 0, int.MaxValue, true, false, false, false);

		public static readonly DurationType TOKEN_CALCULATE_DAMAGE = new DurationType("token_calculate_damage", DurationDisplayType.None, 1, 1, true, true, false, false);

		public static readonly DurationType NODE = new DurationType("node", DurationDisplayType.None, 1, int.MaxValue, true, true, false, true);
	}
}
