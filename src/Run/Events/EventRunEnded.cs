/*
 * Carries the outcome of a finished run, with its end type, boss, score and a biome count, as an
 * immutable event.
 */
using Assets.Code.Boss;
using Assets.Code.Events;
using Assets.Code.Game;

namespace Assets.Code.Run.Events
{
	public class EventRunEnded : EventBase
	{
		private EventRunEnded(RunEndType runEndType, BossDefinition bossDefinition, ScoreInstance score, int biomeTypicalCount)
		{
			m_RunEndType = runEndType;
			m_BossDefinition = bossDefinition;
			m_Score = score;
			m_BiomeTypicalCount = biomeTypicalCount;
		}

		/// <summary>
		/// The only way to create the event, since the constructor is private; it builds the
		/// instance and dispatches it at once through EventManager.
		/// </summary>
		public static void Trigger(RunEndType runEndType, BossDefinition bossDefinition, ScoreInstance gameScore, int biomeTypicalCount)
		{
			EventManager.TriggerEvent(new EventRunEnded(runEndType, bossDefinition, gameScore, biomeTypicalCount));
		}
		
		public readonly RunEndType m_RunEndType;
		public readonly BossDefinition m_BossDefinition;
		public readonly ScoreInstance m_Score;
		public readonly int m_BiomeTypicalCount;
	}
}
