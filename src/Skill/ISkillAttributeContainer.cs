/*
 * Sets up skill attributes and returns read-only lists of tag strings keyed by SkillAttributeType.
 */
using System.Collections.Generic;

namespace Assets.Code.Skill
{
    public interface ISkillAttributeContainer
    {
        void SetSkillAttributes();

        IReadOnlyDictionary<SkillAttributeType, List<string>> GetSkillAttributeTagsPerType();
    }

}
