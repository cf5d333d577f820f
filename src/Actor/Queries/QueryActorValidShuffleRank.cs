/*
 * Dispatches a query for the team position an actor may shuffle to. m_ShuffleTargetTeamPosition
 * stays 0 unless a handler of the event writes it.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Actor.Queries
{
    public class QueryActorValidShuffleRank : QueryBase
    {
        public readonly uint m_ActorGuid;
        public int m_ShuffleTargetTeamPosition;

        private QueryActorValidShuffleRank(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static QueryActorValidShuffleRank Trigger(uint actorGuid)
        {
            var instance = new QueryActorValidShuffleRank(actorGuid);
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
