/*
 * Event with no payload that signals a failed retreat, dispatched only through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleRetreatFailed : EventBase
	{
		private EventBattleRetreatFailed()
		{
		}

		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventBattleRetreatFailed());
		}
	}
}
