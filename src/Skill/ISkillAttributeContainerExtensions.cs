/*
 * Query helpers over ISkillAttributeContainer, all reading the one map returned by
 * GetSkillAttributeTagsPerType. The map's keys are the attribute types present and each value is
 * that type's tag list. HasSkillAttributeTags builds on the other two helpers to test presence
 * plus tag overlap.
 */
using System.Collections.Generic;
using Assets.Code.Utils;

namespace Assets.Code.Skill
{
    public static class ISkillAttributeContainerExtensions
    {
        //////////
        public static IEnumerable<SkillAttributeType> GetSkillAttributes(this ISkillAttributeContainer skillAttributeContainer)
        {
            return skillAttributeContainer.GetSkillAttributeTagsPerType().Keys;
        }

        //////////
        public static IReadOnlyList<string> GetSkillAttributeTags(this ISkillAttributeContainer skillAttributeContainer, SkillAttributeType skillAttributeType)
        {
            return skillAttributeContainer.GetSkillAttributeTagsPerType().TryGetValue(skillAttributeType);
        }

        //////////
        public static bool HasSkillAttribute(this ISkillAttributeContainer skillAttributeContainer, SkillAttributeType skillAttributeType)
        {
            return skillAttributeContainer.GetSkillAttributeTagsPerType().ContainsKey(skillAttributeType);
        }

        //////////
        public static bool HasSkillAttributeTags(this ISkillAttributeContainer skillAttributeContainer, SkillAttributeType skillAttributeType, IReadOnlyList<string> skillAttributeTags)
        {
            // The result is false when the type is absent. It is true when the type is present and
            // the filter is null or empty. Otherwise it is true only if the container's tag list
            // shares at least one tag with the filter, and a null list there gives false. Example:
            // for a container {move: [a, b]}, filter [b, c] gives true, filter [c] gives false and
            // filter [] gives true.
            bool hasSkillAttributeTags = false;
            if(skillAttributeContainer.HasSkillAttribute(skillAttributeType))
            {
                if(skillAttributeTags != null && skillAttributeTags.Count > 0)
                {
                    IReadOnlyList<string> skillAttributeContainerSkillAttributeTags = skillAttributeContainer.GetSkillAttributeTags(skillAttributeType);
                    if(skillAttributeContainerSkillAttributeTags != null)
                    {
                        hasSkillAttributeTags = skillAttributeContainerSkillAttributeTags.ContainsAny(skillAttributeTags);
                    }
                }
                else
                {
                    hasSkillAttributeTags = true;
                }
            }
            return hasSkillAttributeTags;
        }
    }
}
