/*
 * Score visibility modes; COUNT is 3, the number of modes before it.
 */
namespace Assets.Code.Score
{
    public enum ScoreDisplayType
    {
        VISIBLE,
        VISIBLE_IF_GREATER_THEN_ZERO,
        INVISIBLE,
        COUNT
    }
}
