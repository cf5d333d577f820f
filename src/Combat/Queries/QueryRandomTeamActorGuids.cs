/*
 * Requests one random friendly and one random enemy actor guid relative to a source actor. Trigger
 * sends the request through EventManager and returns it for reading.
 */
using Assets.Code.Actor;
using Assets.Code.Events;

namespace Assets.Code.Combat.Queries
{
    public class QueryRandomTeamActorGuids : QueryBase
    {
        public readonly uint m_SourceActorGuid;

        /// <summary>
        /// Both guids stay 0 unless a listener writes them.
        /// </summary>
        public uint m_RandomFriendlyTeamActorGuid;
        public uint m_RandomEnemyTeamActorGuid;

        private QueryRandomTeamActorGuids(uint sourceActorGuid)
        {
            m_SourceActorGuid = sourceActorGuid;
        }

        public static QueryRandomTeamActorGuids Trigger(
            uint sourceActorGuid)
        {
            QueryRandomTeamActorGuids request = new QueryRandomTeamActorGuids(
                sourceActorGuid);
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
