/*
 * Raises an event carrying one actor GUID through EventManager. The private constructor leaves
 * Trigger as the only entry point.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventHeroRibbonSelect : EventBase
    {
        public readonly uint m_ActorGuid;

        private EventHeroRibbonSelect(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventHeroRibbonSelect(actorGuid));
        }
    }
}
