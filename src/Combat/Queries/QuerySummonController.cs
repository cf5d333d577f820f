/*
 * Asks for summon-controller facts about one team index. The static entry point here is named
 * Query; it sends the request through EventManager so listeners can set the two flags.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Queries
{
    public class QuerySummonController : QueryBase
    {
        public readonly int m_TeamIndex;
        /// <summary>
        /// Both flags default to false when no listener answers.
        /// </summary>
        public bool m_HasWaveQueue;
        public bool m_ShowWaveProgress;

        private QuerySummonController(int teamIndex)
        {
            m_TeamIndex = teamIndex;
        }

        public static QuerySummonController Query(int teamIndex)
        {
            QuerySummonController request = new QuerySummonController(teamIndex);
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
