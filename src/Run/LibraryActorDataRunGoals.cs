/*
 * Library of ActorDataRunGoals, each built from CSV text by the (parseId, csvText) constructor.
 */
using Assets.Code.Data;

namespace Assets.Code.Run
{
    public class LibraryActorDataRunGoals : LibraryDataContainerCsv<ActorDataRunGoals>
    {
        public LibraryActorDataRunGoals() : base((parseId, csvText) => new ActorDataRunGoals(parseId, csvText))
        {
        }
    }
}
