/*
 * Event asking for turns to be added for one actor, with flags for end of round and for validity
 * on an extra turn. Because the constructor is private, Trigger is the only way to create and
 * dispatch it.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleAddTurn : EventBase
	{
		public readonly uint m_ActorGuid;

		public readonly int m_AmountOfTurnsToAdd;

		public readonly bool m_IsEndRound;

		public readonly bool m_IsValidOnExtraTurn;

		private EventBattleAddTurn(uint actorGuid, int amountOfTurnsToAdd, bool isEndRound, bool isValidOnExtraTurn)
		{
			m_ActorGuid = actorGuid;
			m_AmountOfTurnsToAdd = amountOfTurnsToAdd;
			m_IsEndRound = isEndRound;
			m_IsValidOnExtraTurn = isValidOnExtraTurn;
		}

		public static void Trigger(uint actorGuid, int amountOfTurnsToAdd, bool isEndRound, bool isValidOnExtraTurn)
		{
			EventManager.TriggerEvent(new EventBattleAddTurn(actorGuid, amountOfTurnsToAdd, isEndRound, isValidOnExtraTurn));
		}
	}
}
