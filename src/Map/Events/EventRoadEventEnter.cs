/*
 * Reports that a road event is being entered. The event carries the given RoadEventBhv and its
 * category; each Trigger call builds a new event for EventManager.
 */
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Map.RoadEvents;

namespace Assets.Code.Map.Events
{
    public class EventRoadEventEnter : EventBase
    {

        public readonly RoadEventBhv m_roadEvent;
        /// <summary>
        /// The category is passed in separately and is not read from m_roadEvent.
        /// </summary>
        public readonly RoadEventCategory m_category;

        private EventRoadEventEnter(RoadEventBhv roadEvent, RoadEventCategory category)
        {
            m_roadEvent = roadEvent;
            m_category = category;
        }

        public static void Trigger(RoadEventBhv roadEvent, RoadEventCategory category)
        {
            EventManager.TriggerEvent(new EventRoadEventEnter(roadEvent, category));
        }
    }
}
