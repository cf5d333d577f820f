/*
 * Story states, declared in order from INACTIVE to END.
 */
namespace Assets.Code.Story
{
    public enum StoryState
    {
        INACTIVE,
        START,
        CHOOSE,
        ALIGNMENT,
        EFFECT,
        SHOW_RESULT,
        APPLY_RESULT,
        APPLY_COST,
        END
    }
}
