/*
 * Event that carries scouting parameters: a number of rows, a reveal chance, and the node and
 * route types that are always revealed. Trigger builds it and dispatches it through
 * EventManager.TriggerEvent.
 */
using System.Collections.Generic;
using Assets.Code.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Route;

namespace Assets.Code.Map.Events
{
    public class EventTriggerScout : EventBase
    {
        public readonly int m_NumberOfRows;
        public readonly float m_RevealChance;
        public readonly IReadOnlyList<NodeType> m_AlwaysRevealedNodeTypes;
        public readonly IReadOnlyList<RouteType> m_AlwaysRevealedRouteTypes;

        private EventTriggerScout(
            int numberOfRows,
            float revealChance,
            IReadOnlyList<NodeType> alwaysRevealedNodeTypes,
            IReadOnlyList<RouteType> alwaysRevealedRouteTypes)
        {
            m_NumberOfRows = numberOfRows;
            m_RevealChance = revealChance;
            // The lists are kept by reference, so later changes made by the caller show through in
            // any handler that holds the event.
            m_AlwaysRevealedNodeTypes = alwaysRevealedNodeTypes;
            m_AlwaysRevealedRouteTypes = alwaysRevealedRouteTypes;
        }

        /// <summary>
        /// The nodeRevealChance argument is stored as m_RevealChance.
        /// </summary>
        public static void Trigger(int numberOfRows, float nodeRevealChance, IReadOnlyList<NodeType> nodeTypes, IReadOnlyList<RouteType> routeTypes)
        {
            EventManager.TriggerEvent(new EventTriggerScout(numberOfRows, nodeRevealChance, nodeTypes, routeTypes));
        }
    }
}
