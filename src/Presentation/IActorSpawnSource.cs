/*
 * Source of actors: GetActors returns a collection of them, and spawn callbacks taking an ActorBhv
 * are added and removed by delegate.
 */
using System.Collections.Generic;

using Assets.Code.Actor;
using Assets.Code.Utils;

namespace Assets.Code.Presentation
{
    public interface IActorSpawnSource
    {
        ICollection<ActorBhv> GetActors();
        void RegisterSpawnHandler(LightweightListener<ActorBhv> handler);
        void UnregisterSpawnHandler(LightweightListener<ActorBhv> handler);
    }
}
