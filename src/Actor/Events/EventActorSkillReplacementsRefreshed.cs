/*
 * Event carrying only an actor guid. The constructor is private, so it is raised solely through
 * Trigger into EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorSkillReplacementsRefreshed : EventBase
    {
        public readonly uint m_ActorGuid;

        private EventActorSkillReplacementsRefreshed(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventActorSkillReplacementsRefreshed(actorGuid));
        }
    }
}
