/*
 * Event reporting a resist between a performer actor and a target actor. It carries the resist id,
 * an always-resist flag, and a flag saying whether pop text should be shown. The constructor is
 * private, so Trigger is the only entry point, and Trigger forwards the event to
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorResist : EventBase
    {
        public readonly uint m_PerformerActorGuid;
        public readonly uint m_TargetActorGuid;
        public readonly string m_ResistId;
        public readonly bool m_IsAlwaysResist;
        public readonly bool m_IsPopTextValid;
        
        private EventActorResist(
            uint performerActorGuid, 
            uint targetActorGuid, 
            string resistId, 
            bool isAlwaysResist,
            bool isPopTextValid)
        {
            m_PerformerActorGuid = performerActorGuid;
            m_TargetActorGuid = targetActorGuid;
            m_ResistId = resistId;
            m_IsAlwaysResist = isAlwaysResist;
            m_IsPopTextValid = isPopTextValid;
        }

        /// <summary>
        /// All five values are required and keep their argument order, performer first and then
        /// target. Swapping the two guids would still compile, because both are uint.
        /// </summary>
        public static void Trigger(
            uint performerActorGuid,
            uint targetActorGuid,
            string resistId, 
            bool isAlwaysResist,
            bool isPopTextValid)
        {
            EventManager.TriggerEvent(new EventActorResist(performerActorGuid, targetActorGuid, resistId, isAlwaysResist, isPopTextValid));
        }
    }
}
