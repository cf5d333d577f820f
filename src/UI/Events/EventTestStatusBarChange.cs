/*
 * Raises an event carrying an actor GUID plus health and stress change amounts through
 * EventManager. Instances are created only by Trigger, with arguments in field order.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventTestStatusBarChange : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly float m_HealthChange;
        public readonly float m_StressChange;

        private EventTestStatusBarChange(uint actorGuid,
            float healthChange,
            float stressChange)
        {
            m_ActorGuid = actorGuid;
            m_HealthChange = healthChange;
            m_StressChange = stressChange;
        }

        public static void Trigger(uint actorGuid,
            float healthChange,
            float stressChange)
        {
            EventManager.TriggerEvent(
                new EventTestStatusBarChange(actorGuid, healthChange, stressChange));
        }
    }
}
