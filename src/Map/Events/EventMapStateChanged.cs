/*
 * Broadcasts a new MapMgrBhv.MapState. Trigger wraps the state in a new event whose property has a
 * private setter, so only the constructor assigns it.
 */
using Assets.Code.Events;
using Assets.Code.Map.Generation.Row;
using UnityEngine;

namespace Assets.Code.Map.Events
{
    public class EventMapStateChanged : EventBase
    {
        public MapMgrBhv.MapState MapState { get; private set; }

        private EventMapStateChanged(MapMgrBhv.MapState mapState)
        {
            MapState = mapState;
        }

        public static void Trigger(MapMgrBhv.MapState mapState)
        {
            EventManager.TriggerEvent(new EventMapStateChanged(mapState));
        }
    }
}
