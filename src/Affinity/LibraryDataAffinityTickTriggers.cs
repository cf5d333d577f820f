/*
 * Gives the base container library a factory that builds a DataAffinityTickTriggers from a parse
 * id and CSV text.
 */
using Assets.Code.Data;

namespace Assets.Code.Affinity
{
    public class LibraryDataAffinityTickTriggers : LibraryDataContainerCsv <DataAffinityTickTriggers>
    {
        public LibraryDataAffinityTickTriggers() : base((parseId, csvText) => new DataAffinityTickTriggers(parseId, csvText))
        {
        }
    }
}
