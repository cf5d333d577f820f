/*
 * Library of ActorDataPath entries, each built from its id and CSV text by the lambda passed to
 * the base class.
 */
using Assets.Code.Data;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Actor
{
    public class LibraryActorDataPath : LibraryDataContainerCsv<ActorDataPath>
    {
        public LibraryActorDataPath()
            : base(new CreateActorDataLambda((parseId, csvText) =>
            {
                return new ActorDataPath(parseId, csvText);
            }))
        {
        }
    }
}
