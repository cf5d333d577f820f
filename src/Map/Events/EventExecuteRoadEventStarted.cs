/*
 * Reports that a road event has started executing. Trigger packs the category and the id into a
 * new event with read-only fields and sends it through EventManager.
 */
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Map.RoadEvents;

namespace Assets.Code.Map.Events
{
    public class EventExecuteRoadEventStarted : EventBase
    {
        public readonly string m_RoadEventId;
        public readonly RoadEventCategory m_RoadEventCategory;

        /// <summary>
        /// The category comes first and the id second, the same order as the completed event's
        /// Trigger.
        /// </summary>
        private EventExecuteRoadEventStarted(RoadEventCategory roadEventCategory, string roadEventId)
        {
            m_RoadEventId = roadEventId;
            m_RoadEventCategory = roadEventCategory;
        }

        public static void Trigger(RoadEventCategory roadEventCategory, string roadEventId)
        {
            EventManager.TriggerEvent(new EventExecuteRoadEventStarted(roadEventCategory, roadEventId));
        }


    }
}
