/*
 * Event reporting health damage dealt to an actor. It carries the actor guid and team index, the
 * amount, crit and riposte flags, the full damage calculation, the source type, and a flag saying
 * whether it has already been displayed. Trigger is the only way to build it and forwards it to
 * EventManager.TriggerEvent. Two computed properties expose death's-door and kill results from the
 * calculation.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Actor.Events
{
    public class EventActorHealthDamage : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly int m_TeamIndex;
        public readonly float m_HealthDamage;
        public readonly bool m_IsCrit;
        public readonly bool m_IsRiposte;
        /// <summary>
        /// The two properties at the bottom of the class check this for null, so listeners should
        /// read outcomes through them rather than through this field directly.
        /// </summary>
        public readonly ActorHealthDamageCalculation m_HealthDamageCalculation;
        public readonly SourceType m_SourceType;
        public readonly bool m_HasDisplayed;

        private EventActorHealthDamage(
            uint actorGuid, 
            int teamIndex,
            float healthDamage, 
            bool isCrit, 
            bool isRiposte,
            ActorHealthDamageCalculation healthDamageCalculation, 
            SourceType sourceType,
            bool hasDisplayed)
        {
            m_ActorGuid = actorGuid;
            m_TeamIndex = teamIndex;
            m_HealthDamage = healthDamage;
            m_IsCrit = isCrit;
            m_IsRiposte = isRiposte;
            m_HealthDamageCalculation = healthDamageCalculation;
            m_SourceType = sourceType;
            m_HasDisplayed = hasDisplayed;
        }

        public static void Trigger(
            uint actorGuid, 
            int teamIndex,
            float healthDamage, 
            bool isCrit, 
            bool isRiposte,
            ActorHealthDamageCalculation healthDamageCalculation,
            SourceType sourceType,
            bool hasDisplayed)
        {
            EventManager.TriggerEvent(new EventActorHealthDamage(
                actorGuid, 
                teamIndex,
                healthDamage, 
                isCrit, 
                isRiposte,
                healthDamageCalculation, 
                sourceType, 
                hasDisplayed));
        }

        /// <summary>
        /// Returns false when no calculation was supplied, so a null calculation reads as "not
        /// entering death's door" instead of throwing.
        /// </summary>
        public bool IsEnteringDeathsDoor => m_HealthDamageCalculation != null && m_HealthDamageCalculation.m_IsEnteringDeathsDoor;
        /// <summary>
        /// Uses the same null guard: with no calculation the damage never counts as a kill, even if
        /// m_HealthDamage is large.
        /// </summary>
        public bool IsKill => m_HealthDamageCalculation != null && m_HealthDamageCalculation.m_IsKill;
    }
}
