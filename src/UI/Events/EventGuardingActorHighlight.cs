/*
 * Raises an event that names two actors by GUID through EventManager. Trigger takes them in the
 * same order as the fields, guarding actor first and guarded actor second.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventGuardingActorHighlight : EventBase
    {
        public readonly uint m_guardingActorGuid;
        public readonly uint m_guardedActorGuid;

        private EventGuardingActorHighlight(uint guardingActorGuid,
            uint guardedActorGuid)
        {
            m_guardingActorGuid = guardingActorGuid;
            m_guardedActorGuid = guardedActorGuid;
        }

        public static void Trigger(uint guardingActorGuid, uint guardedActorGuid)
        {
            EventManager.TriggerEvent(
                new EventGuardingActorHighlight(guardingActorGuid, guardedActorGuid));
        }
    }
}
