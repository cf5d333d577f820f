/*
 * Asks through EventManager for one actor's team index and rank. Trigger dispatches the query and
 * returns it, and both ints stay 0 unless a handler sets them.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Queries
{
    public class QueryActorTeamInfo : QueryBase
    {
        public readonly uint m_ActorGuid;
        public int m_TeamIndex;
        public int m_Rank;

        private QueryActorTeamInfo(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static QueryActorTeamInfo Trigger(uint actorGuid)
        {
            var instance = new QueryActorTeamInfo(actorGuid);
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
