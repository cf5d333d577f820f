/*
 * A library of DataStoryChoiceReplacements containers, each built from a parse id and CSV text by
 * the factory lambda passed to the base class.
 */
using Assets.Code.Data;

namespace Assets.Code.Story
{
    public class LibraryDataStoryChoiceReplacements : LibraryDataContainerCsv<DataStoryChoiceReplacements>
    {
        // ------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------

        public LibraryDataStoryChoiceReplacements()
            : base((parseId, csvText) => new DataStoryChoiceReplacements(parseId, csvText))
        {
        }

        /// <summary>
        /// Returning true lets the library count as valid even when it has no elements.
        /// </summary>
        protected override bool GetIsEmptyElementsValid()
        {
            return true;
        }
    }
}
