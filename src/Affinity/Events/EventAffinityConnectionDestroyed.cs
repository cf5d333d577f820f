/*
 * Wraps the destruction of an affinity connection as an event carrying its actor GUIDs and
 * relationship id, raised through EventManager by the static Trigger.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Affinity.Events
{
    public class EventAffinityConnectionDestroyed : EventBase
    {
        public readonly IReadOnlyList<uint> m_ActorGuids;
        public readonly string m_AffinityRelationshipId;

        /// <summary>
        /// Private, so instances only come from Trigger; the list reference is stored as given.
        /// </summary>
        EventAffinityConnectionDestroyed(IReadOnlyList<uint> actorGuids, string affinityRelationshipId)
        {
            m_ActorGuids = actorGuids;
            m_AffinityRelationshipId = affinityRelationshipId;
        }

        public static void Trigger(IReadOnlyList<uint> actorGuids, string affinityRelationshipId)
        {
            EventManager.TriggerEvent(new EventAffinityConnectionDestroyed(actorGuids, affinityRelationshipId));
        }

    }
}
