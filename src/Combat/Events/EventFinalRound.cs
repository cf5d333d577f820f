/*
 * Event with no payload that signals the final round, dispatched only through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventFinalRound : EventBase
	{
		private EventFinalRound()
		{
		}

		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventFinalRound());
		}
	}
}
