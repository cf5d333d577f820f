/*
 * Custom enum of skill phases with three named instances. Each records whether combat inventory
 * skills and token skills are included; only TURN includes them, and both flags are false for
 * START_ROUND and END_ROUND.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Actor
{
    public class SkillType : CustomEnum<SkillType>
    {
        public readonly bool m_IncludeCombatInventorySkills;
        public readonly bool m_IncludeTokenSkills;

        [StaticInitializer]
        public static readonly SkillType TURN = new SkillType("turn", true, true);
        public static readonly SkillType START_ROUND = new SkillType("start_round", false, false);
        public static readonly SkillType END_ROUND = new SkillType("end_round", false, false);

        private SkillType(string name, bool includeCombatInventorySkills, bool includeTokenSkills) : base(name)
        {
            m_IncludeCombatInventorySkills = includeCombatInventorySkills;
            m_IncludeTokenSkills = includeTokenSkills;
        }

        /// <summary>
        /// Read through GetInstanceCount from the CustomEnum base.
        /// </summary>
        public static int COUNT { get { return GetInstanceCount(); } }
    }
}
