/*
 * Event carrying only a captor actor's guid. The constructor is private, so it is raised only
 * through Trigger into EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorRelease : EventBase
    {
        public readonly uint m_CaptorActorGuid;
        
        private EventActorRelease(uint captorActorGuid)
        {
            m_CaptorActorGuid = captorActorGuid;
        }

        public static void Trigger(uint captorActorGuid)
        {
            EventManager.TriggerEvent(new EventActorRelease(captorActorGuid));
        }
    }
}
