/*
 * Event pairing a common effect asset with the set of actor guids it affects. Listeners ask about
 * one guid at a time through DoesAffectGuid, because the set itself is private.
 */
using System.Collections.Generic;
using Assets.Code.Combat.Signals;
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventCommonActorEffect : EventBase
    {
        public readonly CommonEffectAsset m_CommonEffectAsset;
        private HashSet<uint> m_AffectedActorGuids;
        
        private EventCommonActorEffect(CommonEffectAsset commomAsset, IEnumerable<uint> actorGuids)
        {
            m_CommonEffectAsset = commomAsset;
            // The guids are copied into a new set when the event is built. Duplicates collapse,
            // later changes to the caller's sequence are not seen, and a null sequence makes the
            // HashSet constructor throw.
            m_AffectedActorGuids = new HashSet<uint>(actorGuids);
        }
        
        public static void Trigger(CommonEffectAsset commomAsset, IEnumerable<uint> actorGuids)
        {
            EventManager.TriggerEvent(new EventCommonActorEffect(commomAsset, actorGuids));
        }

        /// <summary>
        /// Hash lookup against the copied set. It returns false for any guid that was not passed to
        /// Trigger.
        /// </summary>
        public bool DoesAffectGuid(uint guid)
        {
            return m_AffectedActorGuids.Contains(guid);
        }
    }
}
