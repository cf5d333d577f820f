/*
 * Event carrying only an actor guid. It is raised solely through Trigger into
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventInspectActor : EventBase
    {
        public readonly uint m_ActorGuid;
        
        private EventInspectActor(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventInspectActor(actorGuid));
        }
    }
}
