/*
 * Event carrying the number of the round that is starting, dispatched through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleStartRound : EventBase
	{
		public readonly int m_Round;

		private EventBattleStartRound(int round)
		{
			m_Round = round;
		}

		public static void Trigger(int round)
		{
			EventManager.TriggerEvent(new EventBattleStartRound(round));
		}
	}
}
