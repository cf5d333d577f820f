/*
 * Event that reports a spawned vehicle's control and its spawn position. The properties have
 * private setters, so only Trigger, inside the class, fills them through an object initializer
 * before dispatching through EventManager.TriggerEvent.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.Map.Events
{
    public class EventSpawnedVehicle : EventBase
    {
        public IVehicleControl SpawnedVehicle { get; private set; }
        public Vector3 SpawnPosition { get; private set; }

        public static void Trigger(IVehicleControl spawnedVehicle, Vector3 spawnPosition)
        {
            EventManager.TriggerEvent(
                new EventSpawnedVehicle
                {
                    SpawnedVehicle = spawnedVehicle,
                    SpawnPosition = spawnPosition
                });
        }
    }
}
