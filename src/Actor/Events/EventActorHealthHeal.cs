/*
 * Event reporting a heal on an actor, with its team index, heal amount, health change, crit flag,
 * source type and an already-displayed flag. The constructor is private, so Trigger is the only
 * way to build one, and Trigger passes it to EventManager.TriggerEvent.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Actor.Events
{
    public class EventActorHealthHeal : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly int m_TeamIndex;
        /// <summary>
        /// Stored separately from m_HealthChange and never derived from it. Callers must supply
        /// both values, and nothing here forces them to agree.
        /// </summary>
        public readonly float m_HealthHeal;
        public readonly float m_HealthChange;
        public readonly bool m_IsCrit;
        public readonly SourceType m_SourceType;
        public readonly bool m_HasDisplayed;
        
        private EventActorHealthHeal(
            uint actorGuid, 
            int teamIndex,
            float healthHeal,
            float healthChange,
            bool isCrit,
            SourceType sourceType,
            bool hasDisplayed)
        {
            m_ActorGuid = actorGuid;
            m_TeamIndex = teamIndex;
            m_HealthHeal = healthHeal;
            m_HealthChange = healthChange;
            m_IsCrit = isCrit;
            m_SourceType = sourceType;
            m_HasDisplayed = hasDisplayed;
        }

        public static void Trigger(
            uint actorGuid,
            int teamIndex,
            float healthHeal,
            float healthChange,
            bool isCrit,
            SourceType sourceType,
            bool hasDisplayed)
        {
            EventManager.TriggerEvent(new EventActorHealthHeal(
                actorGuid, 
                teamIndex,
                healthHeal, 
                healthChange,
                isCrit,
                sourceType,
                hasDisplayed));
        }
    }
}
