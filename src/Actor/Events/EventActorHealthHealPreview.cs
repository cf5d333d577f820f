/*
 * Event giving the minimum and maximum of a previewed heal on an actor. Callers pass a base and a
 * range, and the constructor turns these into the two bounds before Trigger forwards the event to
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorHealthHealPreview : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly float m_HealthHealMin;
        public readonly float m_HealthHealMax;

        private EventActorHealthHealPreview(uint actorGuid, float healBase, float healRange)
        {
            m_ActorGuid = actorGuid;
            m_HealthHealMin = healBase;
            // The maximum is base plus range. For example, healBase 4 and healRange 3 give min 4
            // and max 7. The minimum stays at or below the maximum only when healRange is not
            // negative.
            m_HealthHealMax = healBase + healRange;
        }

        public static void Trigger(uint actorGuid, float healBase, float healRange)
        {
            EventManager.TriggerEvent(new EventActorHealthHealPreview(actorGuid, healBase, healRange));
        }
    }
}
