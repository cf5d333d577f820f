/*
 * Library that turns each CSV text into a DataNodeReplacements through the factory delegate passed
 * to the base, and accepts elements with no rules.
 */
using Assets.Code.Data;

namespace Assets.Code.Map.Generation.Node
{
    public class LibraryDataNodeReplacements : LibraryDataContainerCsv<DataNodeReplacements>
    {
        public LibraryDataNodeReplacements() : base
            (
                delegate( string parseId, string csvText )
                {
                    return new DataNodeReplacements( parseId, csvText );
                }
            )
        {
        }

        protected override bool GetIsEmptyElementsValid()
        {
            return true;
        }
    }
}
