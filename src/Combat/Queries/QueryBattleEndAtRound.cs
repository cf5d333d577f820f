/*
 * Sends an empty request through EventManager so a listener can write the battle's ending round
 * into m_Round.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Queries
{
    public class QueryBattleEndAtRound : QueryBase
    {
        /// <summary>
        /// Stays 0 unless a listener writes to it.
        /// </summary>
        public int m_Round;

        public QueryBattleEndAtRound()
        {
            
        }

        public static QueryBattleEndAtRound Trigger()
        {
            QueryBattleEndAtRound request = new QueryBattleEndAtRound();
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
