/*
 * Library of ActorDataActOut entries, each built by the CSV base from a parse id and text.
 */
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.ActOut
{
    public class LibraryActorDataActOut : LibraryDataContainerCsv<ActorDataActOut>
    {
        public LibraryActorDataActOut() : base(
            (parseId, csvText) => new ActorDataActOut(parseId, csvText)
        )
        {}
    }
}
