/*
 * Dispatches an event with no data through EventManager. The constructor is private, so only
 * Trigger creates one.
 */
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
	public class EventGameResultsShown : EventBase
	{
		private EventGameResultsShown()
		{
		}

		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventGameResultsShown());
		}
	}
}
