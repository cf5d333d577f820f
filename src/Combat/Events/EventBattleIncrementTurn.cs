/*
 * Event carrying the current turn and the total turn count. Its properties can be set only inside
 * the class, so their values come solely from Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleIncrementTurn : EventBase
	{
		public int CurrentTurn { get; private set; }

		public int TotalTurns { get; private set; }

		private EventBattleIncrementTurn(int currentTurn, int totalTurns)
		{
			CurrentTurn = currentTurn;
			TotalTurns = totalTurns;
		}

		public static void Trigger(int currentTurn, int totalTurns)
		{
			EventManager.TriggerEvent(new EventBattleIncrementTurn(currentTurn, totalTurns));
		}
	}
}
