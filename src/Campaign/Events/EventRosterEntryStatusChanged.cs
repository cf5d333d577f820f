/*
 * Event payload for an actor's roster entry changing from one status to another. It records the
 * source actor on each side and the duration counts held under the old status. The constructor is
 * private, so the only way to raise the event is through Trigger, which builds it and passes it to
 * EventManager.TriggerEvent. All fields are readonly and set once in the constructor.
 */
using Assets.Code.Duration;
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Campaign.Events
{
	public class EventRosterEntryStatusChanged : EventBase
	{
        public readonly uint m_ActorGuid;
        public readonly RosterStatusType m_FromRosterStatus;
        public readonly uint m_FromSourceActorGuid;
        /// <summary>
        /// Duration counts keyed by duration type for the status being left.
        /// </summary>
        public readonly IReadOnlyDictionary<DurationType, int> m_FromRosterStatusDurationCount;
        public readonly RosterStatusType m_ToRosterStatus;
        public readonly uint m_ToSourceActorGuid;

        private EventRosterEntryStatusChanged(uint actorGuid, RosterStatusType fromRosterStatus, uint fromSourceActorGuid, IReadOnlyDictionary<DurationType, int> fromRosterStatusDruationCount, RosterStatusType toRosterStatus, uint toSourceActorGuid)
        {
            m_ActorGuid = actorGuid;
            m_FromRosterStatus = fromRosterStatus;
            m_FromSourceActorGuid = fromSourceActorGuid;
            m_FromRosterStatusDurationCount = fromRosterStatusDruationCount;
            m_ToRosterStatus = toRosterStatus;
            m_ToSourceActorGuid = toSourceActorGuid;
        }

		public static void Trigger(uint actorGuid, RosterStatusType fromRosterStatus, uint fromSourceActorGuid, IReadOnlyDictionary<DurationType, int> fromRosterStatusDruationCount, RosterStatusType toRosterStatus, uint toSourceActorGuid)
		{
			EventManager.TriggerEvent(new EventRosterEntryStatusChanged(actorGuid, fromRosterStatus, fromSourceActorGuid, fromRosterStatusDruationCount, toRosterStatus, toSourceActorGuid));
		}
	}
}
