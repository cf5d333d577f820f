/*
 * Dispatches a query for friendly actor guids plus two size counts. The guid list starts empty,
 * and both counts stay 0 unless a handler writes them.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Actor.Queries
{
    public class QueryFriendlyTeamActors : QueryBase
    {
        public List<uint> m_FriendlyActorGuids;
        public int m_TeamActorSize;
        public int m_TeamSize;

        private QueryFriendlyTeamActors()
        {
            m_FriendlyActorGuids = new List<uint>();
        }

        public static QueryFriendlyTeamActors Trigger()
        {
            var instance = new QueryFriendlyTeamActors();
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
