/*
 * Records a skill that was replaced, its index, and the sourced replacement definition responsible
 * for it. The parameterless constructor leaves the index at -1 and the references unset.
 */
using Assets.Code.Source;
#nullable enable

namespace Assets.Code.Skill
{
    public class SkillReplacementInstance
    {
        public readonly SkillInstance m_ReplacedSkill;
        /// <summary>
        /// -1 is the value kept when the parameterless constructor is used.
        /// </summary>
        public readonly int m_ReplacedSkillIndex = -1;
        public readonly SourceDefinition<SkillReplacementDefinition> m_SourceDefinition;

        public SkillReplacementInstance() { }
        public SkillReplacementInstance(SkillInstance replacedSkill, int replacedSkillIndex, SourceDefinition<SkillReplacementDefinition> sourceDefinition) : this()
        {
            m_ReplacedSkill = replacedSkill;
            m_ReplacedSkillIndex = replacedSkillIndex;
            m_SourceDefinition = sourceDefinition;
        }
    }
}
