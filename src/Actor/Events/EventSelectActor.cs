/*
 * Event carrying an actor guid and a flag saying whether user input caused it. Trigger is the only
 * way to build one, and it forwards the event to EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventSelectActor : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly bool m_IsUserInput;
        
        private EventSelectActor(uint actorGuid, bool isUserInput)
        {
            m_ActorGuid = actorGuid;
            m_IsUserInput = isUserInput;
        }
        
        public static void Trigger(uint actorGuid, bool isUserInput)
        {
            EventManager.TriggerEvent(new EventSelectActor(actorGuid, isUserInput));
        }
    }
}
