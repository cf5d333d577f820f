/*
 * Defines the four turn kinds as fixed instances of a custom enum. Each instance carries the skill
 * type it triggers and three flags. Round start and round end are extra turns that neither update
 * cooldowns nor allow turn token consumption. A normal turn and an added turn differ only in the
 * extra flag.
 */
using Assets.Code.Actor;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Combat
{
    /// <summary>
    /// Kinds of turns in a round. Extra turns (round start and end skills, added turns) do not
    /// tick performer durations or count as turns.
    /// </summary>
    public class BattleTurnType : CustomEnum<BattleTurnType>
    {
        public readonly SkillType m_SkillType;
        public readonly bool m_IsExtra;
        public readonly bool m_IsCooldownUpdating;
        public readonly bool m_IsTurnTokenConsumeValid;

        [StaticInitializer]
        public static readonly BattleTurnType START_ROUND = new BattleTurnType("start_round", SkillType.START_ROUND, true, false, false);
        public static readonly BattleTurnType TURN = new BattleTurnType("turn", SkillType.TURN, false, true, true);
        /// <summary>
        /// EXTRA_TURN triggers the same skill type as TURN and still updates cooldowns and allows
        /// token consumption; only m_IsExtra separates the two.
        /// </summary>
        public static readonly BattleTurnType EXTRA_TURN = new BattleTurnType("extra_turn", SkillType.TURN, true, true, true);
        public static readonly BattleTurnType END_ROUND = new BattleTurnType("end_round", SkillType.END_ROUND, true, false, false);

        private BattleTurnType(string name, SkillType skillType, bool isExtra, bool isCooldownUpdating, bool isTurnTokenConsumeValid) : base(name)
        {
            m_SkillType = skillType;
            m_IsExtra = isExtra;
            m_IsCooldownUpdating = isCooldownUpdating;
            m_IsTurnTokenConsumeValid = isTurnTokenConsumeValid;
        }

        /// <summary>
        /// COUNT is read from the base's instance count rather than fixed, so it follows the
        /// instances declared above.
        /// </summary>
        public static int COUNT { get { return GetInstanceCount(); } }
    }
}
