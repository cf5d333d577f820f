/*
 * Announces through EventManager which actor the rest phase now focuses on, by its guid; only
 * Trigger creates it.
 */
using Assets.Code.Events;

namespace Assets.Code.Inn.Events
{
	public class EventRestCurrentActorChanged : EventBase
	{
		public readonly uint m_CurrentActorGuid;

		private EventRestCurrentActorChanged(uint currentActorGuid)
		{
			this.m_CurrentActorGuid = currentActorGuid;
		}

		public static void Trigger(uint currentActorGuid)
		{
			EventManager.TriggerEvent<EventRestCurrentActorChanged>(
				new EventRestCurrentActorChanged(currentActorGuid));
		}
	}
}
