/*
 * Reports that a road indicator is hovered, along with the NodeType it shows. Trigger builds a new
 * event on each call for EventManager.
 */
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Map.Generation;

namespace Assets.Code.Map.Events
{
    public class EventRoadIndicatorHover : EventBase
    {
        public readonly NodeType m_nodeType;

        private EventRoadIndicatorHover(NodeType nodeType)
        {
            m_nodeType = nodeType;
        }

        public static void Trigger(NodeType nodeType)
        {
            EventManager.TriggerEvent(new EventRoadIndicatorHover(nodeType));
        }
    }
}
