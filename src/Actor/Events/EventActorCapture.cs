/*
 * Event holding the guid of a captured actor and the guid of the actor that did the capture. The
 * constructor is private, so the event can only be built through Trigger, which passes it to
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    internal class EventActorCapture : EventBase
    {
        public readonly uint m_CapturedActorGuid;
        public readonly uint m_PerformerActorGuid;

        private EventActorCapture(uint capturedActorGuid, uint performerActorGuid)
        {
            m_CapturedActorGuid = capturedActorGuid;
            m_PerformerActorGuid = performerActorGuid;
        }

        public static void Trigger(uint capturedActorGuid, uint performerActorGuid)
        {
            EventManager.TriggerEvent(new EventActorCapture(capturedActorGuid, performerActorGuid));
        }
    }
}
