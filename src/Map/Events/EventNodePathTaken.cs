/*
 * Reports that the path to a node was taken. The real node type stays private, and listeners can
 * only read it through VisibleNodeType.
 */
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Map.Generation;

namespace Assets.Code.Map.Events
{
    public class EventNodePathTaken : EventBase
    {
        private readonly NodeType m_nodeType;
        private readonly bool m_wasRevealed;

        private EventNodePathTaken(NodeType nodeType, bool wasRevealed)
        {
            m_nodeType = nodeType;
            m_wasRevealed = wasRevealed;
        }

        public static void Trigger(NodeType nodeType, bool wasRevealed)
        {
            EventManager.TriggerEvent(new EventNodePathTaken(nodeType, wasRevealed));
        }

        /// <summary>
        /// Hides the type unless it was revealed: when wasRevealed is false this returns
        /// NodeType.UNKNOWN, whatever type is stored.
        /// </summary>
        public NodeType VisibleNodeType
        {
            get
            {
                return m_wasRevealed ? m_nodeType : NodeType.UNKNOWN;
            }
        }
    }
}
