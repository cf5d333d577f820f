/*
 * Dispatches a query for overstressed actor guids and returns it. The list is created empty, so it
 * stays valid even when no handler adds entries.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Actor.Queries
{
    public class QueryOverstressedActors : QueryBase
    {
        public List<uint> m_OverstressedActorGuids;

        private QueryOverstressedActors()
        {
            m_OverstressedActorGuids = new List<uint>();
        }

        public static QueryOverstressedActors Trigger()
        {
            var instance = new QueryOverstressedActors();
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
