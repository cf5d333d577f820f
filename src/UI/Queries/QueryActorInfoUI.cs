/*
 * Question objects sent through EventManager. Each static entry point builds a query and triggers
 * it so handlers can write an answer into it. It then reads that answer as soon as TriggerEvent
 * returns.
 */
using Assets.Code.Events;
using Assets.Code.UI;
using System.Collections.Generic;

namespace Assets.Code.UI.Queries
{
    public class QueryActorInfoUi : QueryBase
    {
        ActorInfoUiBhv m_FoundActorInfoUi;
        public readonly uint m_ActorGuid;

        QueryActorInfoUi(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public void SetFoundActorInfo(ActorInfoUiBhv actorInfoUi)
        {
            m_FoundActorInfoUi = actorInfoUi;
        }

        public static bool TryGet(uint actorGuid, out ActorInfoUiBhv actorInfoUi)
        {
            var query = new QueryActorInfoUi(actorGuid);
            EventManager.TriggerEvent(query);
            actorInfoUi = query.m_FoundActorInfoUi;
            // False when no handler supplied an ActorInfoUiBhv for the guid; actorInfoUi is then
            // null.
            return null != actorInfoUi;
        }
    }

    // New query
    public class QueryCurrentActors : QueryBase
    {
        public List<uint> m_CurrentActorGuids;

        private QueryCurrentActors()
        {
            // Starts empty, so callers get an empty list rather than null when no handler adds
            // guids.
            m_CurrentActorGuids = new List<uint>();
        }

        public static QueryCurrentActors Trigger()
        {
            QueryCurrentActors query = new QueryCurrentActors();
            EventManager.TriggerEvent(query);
            return query;
        }
    }
}
