/*
 * Reports which intersection option was chosen for a node in a row. Trigger builds a new event
 * holding both indices and sends it to EventManager.
 */
using UnityEngine;
using Assets.Code.Events;

namespace Assets.Code.Map.Events
{
    public class EventRoadIntersectionOptionSelected : EventBase
    {
        /// <summary>
        /// The -1 initializers never survive: the private constructor is the only way to create
        /// this event, and it assigns both fields.
        /// </summary>
        public readonly int m_NodeIndexInRow = -1;
        public readonly int m_IntersectionOptionIndex = -1;
        
        private EventRoadIntersectionOptionSelected(int nodeIndexInRow, int intersectionOptionIndex)
        {
            m_NodeIndexInRow = nodeIndexInRow;
            m_IntersectionOptionIndex = intersectionOptionIndex;
        }

        public static void Trigger(int nodeIndexInRow, int intersectionOptionIndex)
        {
            EventManager.TriggerEvent(new EventRoadIntersectionOptionSelected(nodeIndexInRow, intersectionOptionIndex));
        }
    }
}
