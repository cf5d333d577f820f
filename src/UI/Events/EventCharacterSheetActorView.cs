/*
 * Publishes an event through EventManager that carries one actor GUID, set once from the Trigger
 * argument.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
	public class EventCharacterSheetActorView : EventBase
	{
		public uint m_actorGuid;

		private EventCharacterSheetActorView(uint actorGuid)
		{
			m_actorGuid = actorGuid;
		}

		public static void Trigger(uint actorGuid)
		{
			EventManager.TriggerEvent(new EventCharacterSheetActorView(actorGuid));
		}
	}
}
