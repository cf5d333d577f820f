/*
 * Event describing a battle state transition together with the current actor's guid, team index
 * and turn type. Trigger is its only creator and dispatches it through the event manager.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleStateChanged : EventBase
	{
		public readonly uint m_CurrentActorActorGuid;

		public readonly int m_CurrentActorTeamIndex;

		public readonly BattleTurnType m_CurrentTurnType;

		/// <summary>
		/// These INACTIVE initializers never reach listeners, because the only constructor
		/// overwrites both states.
		/// </summary>
		public readonly BattleState m_FromBattleState = BattleState.INACTIVE;

		public readonly BattleState m_ToBattleState = BattleState.INACTIVE;

		private EventBattleStateChanged(BattleState fromBattleState, BattleState toBattleState, uint currentActorActorGuid, int currentActorTeamIndex, BattleTurnType currentTurnType)
		{
			m_FromBattleState = fromBattleState;
			m_ToBattleState = toBattleState;
			m_CurrentActorActorGuid = currentActorActorGuid;
			m_CurrentActorTeamIndex = currentActorTeamIndex;
			m_CurrentTurnType = currentTurnType;
		}

		public static void Trigger(BattleState fromBattleState, BattleState toBattleState, uint currentActorActorGuid, int currentActorTeamIndex, BattleTurnType currentTurnType)
		{
			EventManager.TriggerEvent(new EventBattleStateChanged(fromBattleState, toBattleState, currentActorActorGuid, currentActorTeamIndex, currentTurnType));
		}
	}
}
