/*
 * Event reporting that an actor status type became active or inactive on an actor, with the source
 * type of the change. The constructor is private, so Trigger is the only way to build one, and it
 * passes the event to EventManager.TriggerEvent. All four values are required and readonly.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Actor.Events
{
    public class EventActorStatusChanged : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly ActorStatusType m_ActorStatusType;
        public readonly bool m_IsActive;
        public readonly SourceType m_SourceType;
        
        private EventActorStatusChanged(uint actorGuid, ActorStatusType actorStatusType, bool isActive, SourceType sourceType)
        {
            m_ActorGuid = actorGuid;
            m_ActorStatusType = actorStatusType;
            m_IsActive = isActive;
            m_SourceType = sourceType;
        }

        public static void Trigger(uint actorGuid, ActorStatusType actorStatusType, bool isActive, SourceType sourceType)
        {
            EventManager.TriggerEvent(new EventActorStatusChanged(actorGuid, actorStatusType, isActive, sourceType));
        }
    }
}
