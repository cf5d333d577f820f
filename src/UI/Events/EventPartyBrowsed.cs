/*
 * Raises an event carrying one actor GUID through EventManager. Instances come only from Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventPartyBrowsed : EventBase
    {
        public readonly uint m_ActorGuid;

        private EventPartyBrowsed(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventPartyBrowsed(actorGuid));
        }
    }
}
