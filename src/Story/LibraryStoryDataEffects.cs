/*
 * A library of StoryDataEffects, each created from a parse id and CSV text by the factory lambda
 * passed to the base class.
 */
using Assets.Code.Utils;

namespace Assets.Code.Story
{
    public class LibraryStoryDataEffects : Data.LibraryDataContainerCsv<StoryDataEffects>
    {
        // ------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------

        public LibraryStoryDataEffects()
            : base((parseId, csvText) => new StoryDataEffects(parseId, csvText))
        {
        }
    }
}
