/*
 * Event raised when a quirk is added to an actor. It records the quirk id and its source type,
 * source id and source actor guid. The constructor is private, so the event is created and
 * broadcast only through Trigger.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Quirk.Events
{
	public class EventQuirkAdded : EventActorBase
	{
		public readonly string m_QuirkId;
		public readonly SourceType m_SourceType;
		public readonly string m_SourceId;
		public readonly uint m_SourceActorGuid;

		private EventQuirkAdded(uint actorGuid, string quirkId, SourceType sourceType, string sourceId, uint sourceActorGuid) : base(actorGuid)
		{
			m_QuirkId = quirkId;
			m_SourceType = sourceType;
			m_SourceId = sourceId;
			m_SourceActorGuid = sourceActorGuid;
		}

		public static void Trigger(uint actorGuid, string quirkId, SourceType sourceType, string sourceId, uint sourceActorGuid)
		{
			// Builds the event and hands it straight to EventManager for dispatch.
			EventManager.TriggerEvent(new EventQuirkAdded(actorGuid, quirkId, sourceType, sourceId, sourceActorGuid));
		}
	}
}
