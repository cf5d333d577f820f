/*
 * Event carrying only an actor guid. It is created solely through Trigger, which passes it to
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorStatsRefreshed : EventBase
    {
        public readonly uint m_ActorGuid;
        
        private EventActorStatsRefreshed(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventActorStatsRefreshed(actorGuid));
        }
    }
}
