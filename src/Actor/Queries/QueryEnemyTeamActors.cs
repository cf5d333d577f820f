/*
 * Dispatches a query for enemy actor guids and team size. The guid list starts empty, and
 * m_TeamSize stays 0 when no handler fills it.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Actor.Queries
{
    public class QueryEnemyTeamActors : QueryBase
    {
        public List<uint> m_EnemyActorGuids;
        public int m_TeamSize;

        private QueryEnemyTeamActors()
        {
            m_EnemyActorGuids = new List<uint>();
        }

        public static QueryEnemyTeamActors Trigger()
        {
            var instance = new QueryEnemyTeamActors();
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
