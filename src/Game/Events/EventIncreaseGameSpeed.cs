/*
 * Dispatches an event with no data through EventManager. Its constructor is private, so only
 * Trigger creates one.
 */
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
	public class EventIncreaseGameSpeed : EventBase
	{
		private EventIncreaseGameSpeed()
		{
		}

		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventIncreaseGameSpeed());
		}
	}
}
