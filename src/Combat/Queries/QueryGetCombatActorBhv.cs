/*
 * Looks up the combat behaviour for an actor guid. Trigger sends the request through EventManager
 * and returns it so the caller can read what a listener set.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Queries
{
    public class QueryGetCombatActorBhv : QueryBase
    {
        public uint ActorGuid { get; private set; }
        public CombatActorBhv CombatActorBhv { get; set; }

        private QueryGetCombatActorBhv(uint actorGuid)
        {
            ActorGuid = actorGuid;
            // Starts null, so the caller must handle a guid that no listener resolved.
            CombatActorBhv = null;
        }

        public static QueryGetCombatActorBhv Trigger(uint actorGuid)
        {
            QueryGetCombatActorBhv request = new QueryGetCombatActorBhv(actorGuid);
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
