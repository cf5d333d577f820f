/*
 * Event raised when a quirk is removed from an actor, carrying the same source data as the add
 * event under the field name m_Source. Instances are created only inside Trigger, which dispatches
 * them through EventManager.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Buff;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Quirk.Events
{
	public class EventQuirkRemoved : EventActorBase
	{
		public readonly string m_QuirkId;
		public readonly SourceType m_Source;
		public readonly string m_SourceId;
		public readonly uint m_SourceActorGuid;

		private EventQuirkRemoved(uint actorGuid, string quirkId, SourceType source, string sourceId, uint sourceActorGuid) : base(actorGuid)
		{
			m_QuirkId = quirkId;
			m_Source = source;
			m_SourceId = sourceId;
			m_SourceActorGuid = sourceActorGuid;
		}

		public static void Trigger(uint actorGuid, string quirkId, SourceType source, string sourceId, uint sourceActorGuid)
		{
			// Creates the event and dispatches it through EventManager.
			EventManager.TriggerEvent(new EventQuirkRemoved(actorGuid, quirkId, source, sourceId, sourceActorGuid));
		}
	}
}
