/*
 * Story alignments; COUNT is 3, the number of alignments before it.
 */
namespace Assets.Code.Story
{
    public enum StoryAlignmentType
    {
        NEUTURAL,
        HARMONIOUS,
        DISHARMONIOUS,
        COUNT
    }
}
