/*
 * Event carrying an actor guid, a source type and a survive-damage amount. Its private constructor
 * means it is created only through Trigger, which hands it to EventManager.TriggerEvent.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Actor.Events
{
    public class EventActorSurviveDeathsDoor : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly SourceType m_SourceType;
        public readonly float m_SurviveDamage;
        
        private EventActorSurviveDeathsDoor(uint actorGuid, SourceType sourceType, float surviveDamage)
        {
            m_ActorGuid = actorGuid;
            m_SourceType = sourceType;
            m_SurviveDamage = surviveDamage;
        }

        public static void Trigger(uint actorGuid, SourceType sourceType, float surviveDamage)
        {
            EventManager.TriggerEvent(new EventActorSurviveDeathsDoor(actorGuid, sourceType, surviveDamage));
        }
    }
}
