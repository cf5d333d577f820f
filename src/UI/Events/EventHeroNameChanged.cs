/*
 * Raises an event carrying one actor GUID through EventManager. Instances are created only by
 * Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventHeroNameChanged : EventBase
    {
        public readonly uint m_ActorGuid;

        private EventHeroNameChanged(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventHeroNameChanged(actorGuid));
        }
    }
}
