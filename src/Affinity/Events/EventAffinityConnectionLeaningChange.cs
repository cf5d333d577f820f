/*
 * Wraps a change in an affinity connection's leaning as an event and sends it through
 * EventManager. Listeners get the connection, the amount of the change, the leaning before it, a
 * reset relationship id, and what caused it.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Affinity.Events
{
    public class EventAffinityConnectionLeaningChange : EventBase
    {
        public readonly AffinityConnection m_Connection;
        public readonly int m_LeaningChange;
        public readonly string m_ResetRelationshipId;
        /// <summary>
        /// Nullable, so a change can carry no source actor; m_SourceType is set either way.
        /// </summary>
        public readonly uint? m_SouceActorGuid;
        public readonly SourceType m_SourceType;
        public readonly int m_PreviousLeaning;

        EventAffinityConnectionLeaningChange(AffinityConnection connection, int leaningChange, int previousLeaning, string resetRelationshipId, uint? sourceActorGuid, SourceType sourceType)
        {
            m_Connection = connection;
            m_LeaningChange = leaningChange;
            m_ResetRelationshipId = resetRelationshipId;
            m_SouceActorGuid = sourceActorGuid;
            m_SourceType = sourceType;
            m_PreviousLeaning = previousLeaning;
        }
        /// <summary>
        /// Only way to raise the event. The previous leaning is the third argument, before the
        /// reset id, which differs from the field order.
        /// </summary>
        public static void Trigger(AffinityConnection connection, int leaningChange, int prevousLeaning, string resetRelationshipId, uint? sourceActorGuid, SourceType sourceType)
        {
            EventManager.TriggerEvent(new EventAffinityConnectionLeaningChange(connection, leaningChange, prevousLeaning, resetRelationshipId, sourceActorGuid, sourceType));
        }

    }
}
