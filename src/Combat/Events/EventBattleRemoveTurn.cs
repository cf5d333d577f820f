/*
 * Event asking for a number of turns to be removed from one actor. Trigger is the only way to
 * create and dispatch it.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleRemoveTurn : EventBase
	{
		public readonly uint m_ActorGuid;

		public readonly int m_AmountOfTurnsToRemove;

		private EventBattleRemoveTurn(uint actorGuid, int amountOfTurnsToRemove)
		{
			m_ActorGuid = actorGuid;
			m_AmountOfTurnsToRemove = amountOfTurnsToRemove;
		}

		public static void Trigger(uint actorGuid, int amountOfTurnsToRemove)
		{
			EventManager.TriggerEvent(new EventBattleRemoveTurn(actorGuid, amountOfTurnsToRemove));
		}
	}
}
