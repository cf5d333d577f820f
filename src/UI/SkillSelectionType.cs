/*
 * Skill selection modes; COUNT is 3, the number of modes before it.
 */
namespace Assets.Code.UI
{
    public enum SkillSelectionType
    {
        EQUIPPED_COMBAT,
        ALL_COMBAT,
        UPGRADE_COMBAT_SKILLS,
        COUNT
    }
}
