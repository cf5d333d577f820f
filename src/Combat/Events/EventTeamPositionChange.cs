/*
 * Event reporting an actor's move within its team from a previous position to a new one. It also
 * carries the source type and the guid of the source actor. Only Trigger constructs it and
 * dispatches it through the event manager.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Combat.Events
{
	public class EventTeamPositionChange : EventBase
	{
		public readonly uint m_ActorGuid;

		public readonly int m_TeamIndex;

		public readonly int m_PreviousTeamPosition;

		public readonly int m_NewTeamPosition;

		/// <summary>
		/// Flag passed through unchanged from the caller; this class does not act on it.
		/// </summary>
		public readonly bool m_IsMoveEffectsValid;

		public readonly SourceType m_SourceType;

		public readonly uint m_SourceActorGuid;

		private EventTeamPositionChange(uint actorGuid, int teamIndex, int previousTeamPosition, int newTeamPosition, bool isMoveEffectsValid, SourceType sourceType, uint sourceActorGuid)
		{
			m_ActorGuid = actorGuid;
			m_TeamIndex = teamIndex;
			m_PreviousTeamPosition = previousTeamPosition;
			m_NewTeamPosition = newTeamPosition;
			m_IsMoveEffectsValid = isMoveEffectsValid;
			m_SourceType = sourceType;
			m_SourceActorGuid = sourceActorGuid;
		}

		public static void Trigger(uint actorGuid, int teamIndex, int previousTeamPosition, int newTeamPosition, bool isMoveEffectsValid, SourceType sourceType, uint sourceActorGuid)
		{
			EventManager.TriggerEvent(new EventTeamPositionChange(actorGuid, teamIndex, previousTeamPosition, newTeamPosition, isMoveEffectsValid, sourceType, sourceActorGuid));
		}
	}
}
