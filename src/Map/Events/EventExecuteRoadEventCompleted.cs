/*
 * Reports that a road event has finished executing. The event carries the category, the string id
 * and whether the game mode changed; each Trigger call builds a new event with read-only fields
 * for EventManager.
 */
using Assets.Code.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.RoadEvents;
using UnityEngine;

namespace Assets.Code.Map.Events
{
    public class EventExecuteRoadEventCompleted : EventBase
    {

        public readonly RoadEventCategory m_RoadEventCategory;
        /// <summary>
        /// The id is stored as given, with no null or empty check.
        /// </summary>
        public readonly string m_RoadEventId;
        public readonly bool m_DidChangeGameMode;

        private EventExecuteRoadEventCompleted(RoadEventCategory roadEventCategory, string roadEventId, bool didChangeGameMode)
        {
            m_RoadEventCategory = roadEventCategory;
            m_RoadEventId = roadEventId;
            m_DidChangeGameMode = didChangeGameMode;
        }

        public static void Trigger(RoadEventCategory roadEventCategory, string roadEventId, bool didChangeGameMode)
        {
            EventManager.TriggerEvent(new EventExecuteRoadEventCompleted(roadEventCategory, roadEventId, didChangeGameMode));
        }


    }
}
