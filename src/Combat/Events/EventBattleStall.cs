/*
 * Event with no payload that signals a battle stall, dispatched only through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleStall : EventBase
	{
		private EventBattleStall()
		{
		}

		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventBattleStall());
		}
	}
}
