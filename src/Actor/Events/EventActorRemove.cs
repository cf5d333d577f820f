/*
 * Event carrying an actor guid and a flag saying whether that actor should be destroyed. Trigger
 * is the only way to build it, and it hands the event to EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorRemove : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly bool m_ShouldDestroy;

        private EventActorRemove(uint actorGuid, bool shouldDestroy)
        {
            m_ActorGuid = actorGuid;
            m_ShouldDestroy = shouldDestroy;
        }

        public static void Trigger(uint actorGuid, bool shouldDestroy)
        {
            EventManager.TriggerEvent(new EventActorRemove(actorGuid, shouldDestroy));
        }
    }
}
