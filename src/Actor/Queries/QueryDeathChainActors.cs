/*
 * Query listing the guids of actors in the death chain named by m_DeathChainId. Trigger dispatches
 * it and returns it, and the list starts empty so callers never see null.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Actor.Queries
{
    public class QueryDeathChainActors : QueryBase
    {
        public readonly string m_DeathChainId;
        public List<uint> m_DeathChainActorGuids;
        private QueryDeathChainActors(string deathChainId)
        {
            m_DeathChainId = deathChainId;
            m_DeathChainActorGuids = new List<uint>();
        }

        public static QueryDeathChainActors Trigger(string deathChainId)
        {
            var instance = new QueryDeathChainActors(deathChainId);
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
