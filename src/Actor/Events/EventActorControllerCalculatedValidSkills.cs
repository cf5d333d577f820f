/*
 * Event carrying a performer actor's guid and a flag saying whether input is valid. Its
 * constructor is private, so Trigger is the only way to build it, and Trigger passes it to
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;


namespace Assets.Code.Actor.Events
{
    public class EventActorControllerCalculatedValidSkills : EventBase
    {
        public readonly uint m_PerformerActorGuid;
        public readonly bool m_IsInputValid;
        
        private EventActorControllerCalculatedValidSkills(uint performerActorGuid, bool isInputValid)
        {
            m_PerformerActorGuid = performerActorGuid;
            m_IsInputValid = isInputValid;
        }

        public static void Trigger(uint performerActorGuid, bool isInputValid)
        {
            EventManager.TriggerEvent(new EventActorControllerCalculatedValidSkills(performerActorGuid, isInputValid));
        }
    }
}
