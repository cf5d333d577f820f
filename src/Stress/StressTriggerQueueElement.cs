/*
 * An immutable record of a stress amount to apply to an actor, identified by its GUID, together
 * with the source type it came from.
 */
using Assets.Code.Source;
using Assets.Code.Utils;

namespace Assets.Code.Stress
{
    public class StressTriggerQueueElement
    {
        // ------------------------------------------------------------------------------
        // Compound Members
        // ------------------------------------------------------------------------------

        public readonly uint m_ActorGuid;
        public readonly float m_Stress;
        public readonly SourceType m_SourceType;

        // ------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------

        public StressTriggerQueueElement(uint actorGuid, float stress, SourceType sourceType)
        {
            m_ActorGuid = actorGuid;
            m_Stress = stress;
            m_SourceType = sourceType;
        }
    }
}
