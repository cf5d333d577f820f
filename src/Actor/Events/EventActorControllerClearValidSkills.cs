/*
 * Event carrying only a performer actor's guid. Trigger is the sole way to create it, because the
 * constructor is private, and Trigger hands it to EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorControllerClearValidSkills : EventBase
    {
        public readonly uint m_PerformerActorGuid;

        private EventActorControllerClearValidSkills(uint performerActorGuid)
        {
            m_PerformerActorGuid = performerActorGuid;
        }

        public static void Trigger(uint performerActorGuid)
        {
            EventManager.TriggerEvent(new EventActorControllerClearValidSkills(performerActorGuid));
        }
    }
}
