/*
 * Event whose readonly fields hold an applied act out's performer and target actor guids and its
 * source definition; instances are built only inside the class and dispatched through EventManager
 * by Trigger.
 */
using Assets.Code.Events;
using Assets.Code.Source;
using Assets.Code.Utils;

namespace Assets.Code.ActOut.Events
{
    // Used when ever an act out is calculated by the AffinitySystem
    public class EventActOutApplied : EventBase
    {
        public readonly uint m_PerformerActorGuid;
        public readonly uint m_TargetActorGuid;
        public readonly SourceDefinition<ActOutDefinition> m_SourceActOut;

        public static void Trigger(uint performerActorGuid, uint targetActorGuid, SourceDefinition<ActOutDefinition> sourceActOut)
        {
            EventManager.TriggerEvent(new EventActOutApplied(performerActorGuid, targetActorGuid, sourceActOut));
        }

        /// <summary>
        /// Private, so the static Trigger is the only way to create and raise one.
        /// </summary>
        private EventActOutApplied(uint performerActorGuid, uint targetActorGuid, SourceDefinition<ActOutDefinition> sourceActOut)
        {
            m_PerformerActorGuid = performerActorGuid;
            m_TargetActorGuid = targetActorGuid;
            m_SourceActOut = sourceActOut;
        }
    }
}
