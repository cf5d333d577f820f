/*
 * Event announcing a battle retreat, flagged for whether it happens in a dungeon, and sent through
 * Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleRetreat : EventBase
	{
		public readonly bool m_isDungeon;

		private EventBattleRetreat(bool isDungeon)
		{
			m_isDungeon = isDungeon;
		}

		public static void Trigger(bool isDungeon)
		{
			EventManager.TriggerEvent(new EventBattleRetreat(isDungeon));
		}
	}
}
