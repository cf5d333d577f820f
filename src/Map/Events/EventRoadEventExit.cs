/*
 * Reports leaving a road event. Trigger wraps the given RoadEventBhv in a new event with a
 * read-only field and sends it through EventManager.
 */
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Map.RoadEvents;

namespace Assets.Code.Map.Events
{
    public class EventRoadEventExit : EventBase
    {

        public readonly RoadEventBhv m_roadEvent;

        private EventRoadEventExit(RoadEventBhv roadEvent)
        {
            m_roadEvent = roadEvent;
        }

        public static void Trigger(RoadEventBhv roadEvent)
        {
            EventManager.TriggerEvent(new EventRoadEventExit(roadEvent));
        }
    }
}
