/*
 * Dispatches a single flag through EventManager, true when fast travel is starting. Only Trigger
 * creates the event.
 */
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
	public class EventFastTravelChanged : EventBase
	{
		public readonly bool m_starting;
		private EventFastTravelChanged(bool starting)
		{
			m_starting = starting;
		}

		public static void Trigger(bool starting)
		{
			EventManager.TriggerEvent(new EventFastTravelChanged(starting));
		}
	}
}
