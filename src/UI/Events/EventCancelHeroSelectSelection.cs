/*
 * Publishes a data-free event through EventManager; a private constructor leaves Trigger as the
 * only creator.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
	public class EventCancelHeroSelectSelection : EventBase
	{
		private EventCancelHeroSelectSelection()
		{
		}

		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventCancelHeroSelectSelection());
		}
	}
}
