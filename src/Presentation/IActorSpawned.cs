/*
 * Callback receiving a spawned actor together with the Transform it spawned at.
 */
using Assets.Code.Actor;

using UnityEngine;

namespace Assets.Code.Presentation
{
    public interface IActorSpawned
    {
        void OnSpawned(ActorBhv actorBhv, Transform spawnTransform);
    }
}
