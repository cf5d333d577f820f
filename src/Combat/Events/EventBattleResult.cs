/*
 * Event carrying the battle result value, created and dispatched only through the static Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleResult : EventBase
	{
		public readonly BattleResult m_BattleResult;

		private EventBattleResult(BattleResult battleResult)
		{
			m_BattleResult = battleResult;
		}

		public static void Trigger(BattleResult result)
		{
			EventManager.TriggerEvent(new EventBattleResult(result));
		}
	}
}
