/*
 * Immutable event announcing that an actor completed a run goal, with its score and the source
 * that caused it.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Run.Events
{
	public class EventRunGoalCompleted : EventBase
	{
		private EventRunGoalCompleted(uint actorGuid, string runGoalId, int score, SourceType sourceType, string sourceId)
		{
			m_ActorGuid = actorGuid;
			m_RunGoalId = runGoalId;
			m_Score = score;
			m_SourceType = sourceType;
			m_SourceId = sourceId;
		}

		/// <summary>
		/// Constructs and dispatches in one call; the private constructor leaves no other way to
		/// create it.
		/// </summary>
		public static void Trigger(uint actorGuid, string runGoalId, int score, SourceType sourceType, string sourceId)
		{
			EventManager.TriggerEvent(new EventRunGoalCompleted(actorGuid, runGoalId, score, sourceType, sourceId));
		}

		public readonly uint m_ActorGuid;
		public readonly string m_RunGoalId;
		public readonly int m_Score;
		public readonly SourceType m_SourceType;
		public readonly string m_SourceId;
	}
}
