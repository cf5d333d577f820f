/*
 * Dispatches through EventManager that the rest item with the given id was applied to an actor;
 * the base event holds the actor guid.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;

namespace Assets.Code.Inn.Events
{
	public class EventRestItemApplied : EventActorBase
	{
		public readonly string m_RestItemId;

		private EventRestItemApplied(uint actorGuid, string restItemId) :
			base(actorGuid)
		{
			this.m_RestItemId = restItemId;
		}

		public static void Trigger(uint actorGuid, string restItemId)
		{
			EventManager.TriggerEvent<EventRestItemApplied>(
				new EventRestItemApplied(actorGuid, restItemId));
		}
	}
}
