/*
 * Dispatches through EventManager that an actor's rest item was blocked, with the blocking
 * source's type and an optional id. The id defaults to null, so listeners must handle it being
 * absent.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Inn.Events
{
	public class EventRestItemBlocked : EventActorBase
	{
		public string m_sourceId;
		public SourceType m_SourceType;

		private EventRestItemBlocked(uint actorGuid, SourceType sourceType, string sourceId) :
			base(actorGuid)
		{
			this.m_SourceType = sourceType;
			this.m_sourceId = sourceId;
		}

		public static void Trigger(uint actorGuid, SourceType sourceType, string sourceId = null)
		{
			EventManager.TriggerEvent<EventRestItemBlocked>(
				new EventRestItemBlocked(actorGuid, sourceType, sourceId));
		}
	}
}
