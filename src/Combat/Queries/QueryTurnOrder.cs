/*
 * Requests the current turn order: the first and last actor guids of the current turn and the
 * remaining order. Trigger sends it through EventManager and returns it for reading.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Combat.Queries
{
    public class QueryTurnOrder : QueryBase
    {
        public uint m_CurrentFirstTurnActorGuid;
        public uint m_CurrentLastTurnActorGuid;
        public List<uint> m_RemainingTurnOrder;

        /// <summary>
        /// The constructor always overwrites this initializer with the argument, whose own default
        /// is true.
        /// </summary>
        public bool m_ShowStartRoundTurns = true;

        private QueryTurnOrder(bool showStartRoundTurns)
        {
            m_RemainingTurnOrder = new List<uint>();

            m_ShowStartRoundTurns = showStartRoundTurns;
        }

        public static QueryTurnOrder Trigger(bool showStartRoundTurns = true)
        {
            QueryTurnOrder request = new QueryTurnOrder(showStartRoundTurns);
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
