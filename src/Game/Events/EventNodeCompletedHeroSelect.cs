/*
 * Dispatches an event with no data through the fully qualified EventManager. Only Trigger creates
 * it.
 */
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
	public class EventNodeCompletedHeroSelect : EventBase
	{
		private EventNodeCompletedHeroSelect()
		{
		}

		public static void Trigger()
		{
			Assets.Code.Events.EventManager.TriggerEvent(new EventNodeCompletedHeroSelect());
		}
	}
}
