/*
 * Query for the team position an actor should move to under a given ActorSortType. Trigger
 * dispatches it and returns it, with m_SortTargetTeamPosition as a handler left it.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Actor.Queries
{
    public class QueryActorValidSortTeamPosition : QueryBase
    {
        public readonly uint m_ActorGuid;

        public int m_SortTargetTeamPosition;

        /// <summary>
        /// The COUNT initializer is always replaced, because the only constructor assigns the sort
        /// type passed in.
        /// </summary>
        public readonly ActorSortType m_ActorSortType = ActorSortType.COUNT;

        private QueryActorValidSortTeamPosition(uint actorGuid, ActorSortType actorSortType)
        {
            m_ActorGuid = actorGuid;
            m_ActorSortType = actorSortType;
        }

        public static QueryActorValidSortTeamPosition Trigger(uint actorGuid, ActorSortType actorSortType)
        {
            var instance = new QueryActorValidSortTeamPosition(actorGuid, actorSortType);
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
