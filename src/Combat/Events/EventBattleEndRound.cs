/*
 * Event carrying the number of the round that has ended, dispatched through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleEndRound : EventBase
	{
		public readonly int m_Round;

		private EventBattleEndRound(int round)
		{
			m_Round = round;
		}

		public static void Trigger(int round)
		{
			EventManager.TriggerEvent(new EventBattleEndRound(round));
		}
	}
}
