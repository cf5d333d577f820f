/*
 * Event describing an actor moving from one class id to another. It also carries the actor's team
 * index, whether visuals should update, and the source type and id of the change. The constructor
 * is private, so Trigger is the only way to build one, and Trigger passes the new instance
 * straight to EventManager.TriggerEvent. Every field is readonly, so listeners see the values
 * exactly as they were when the event was triggered.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Actor.Events
{
    internal class EventActorChangeClass : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly int  m_ActorTeamIndex = -1;
        public readonly string m_PreviousActorClassId;
        public readonly string m_NewActorClassId;
        public readonly bool m_UpdateVisuals;
        public readonly SourceType m_SourceType;
        public readonly string m_SourceId;
        
        private EventActorChangeClass(
            uint actorGuid,
            int actorTeamIndex,
            string previousActorClassId,
            string newActorClassId,
            bool updateVisuals,
            SourceType sourceType,
            string sourceId)
        {
            m_ActorGuid = actorGuid;
            m_ActorTeamIndex = actorTeamIndex;
            m_PreviousActorClassId = previousActorClassId;
            m_NewActorClassId = newActorClassId;
            m_UpdateVisuals = updateVisuals;
            m_SourceType = sourceType;
            m_SourceId = sourceId;
        }

        /// <summary>
        /// sourceId is the only optional parameter and defaults to null, so callers that omit it
        /// produce an event whose m_SourceId is null.
        /// </summary>
        public static void Trigger(
            uint actorGuid,
            int actorTeamIndex,
            string previousActorClassId,
            string newActorClassId,
            bool updateVisuals,
            SourceType sourceType,
            string sourceId = null)
        {
            EventManager.TriggerEvent(new EventActorChangeClass(
                actorGuid, 
                actorTeamIndex,
                previousActorClassId, 
                newActorClassId,
                updateVisuals,
                sourceType,
                sourceId));
        }
    }
}
