/*
 * Declares a serializable selection over ActorArtSize, whose constructor only hands the chosen
 * value to the SelectionEnum base.
 */
using System;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Actor
{
    [Serializable]
    public class SelectionActorArtSize : SelectionEnum<ActorArtSize>
    {
        public SelectionActorArtSize(ActorArtSize actorArtSize) : base(actorArtSize)
        {
        }
    }
}
