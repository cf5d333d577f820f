using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Map.Events
{
    /// <summary>
    /// Reveals the number of path choices available to the player after reaching an intersection.
    /// </summary>
    public class EventIntersectionCalculatedChoices : EventBase
    {
        public readonly int m_pathCount;

        private EventIntersectionCalculatedChoices(int pathCount)
        {
            m_pathCount = pathCount;
        }

        public static void Trigger(int pathCount)
        {
            EventManager.TriggerEvent(new EventIntersectionCalculatedChoices(pathCount));
        }
    }
}
