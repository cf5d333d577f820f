/*
 * Bundles a boss definition, a score and the party's actor guids into one event and dispatches it
 * through EventManager. The constructor is private, so Trigger is the only entry point, and the
 * fields hold exactly the arguments it was given.
 */
using Assets.Code.Boss;
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Game.Events
{
	public class EventGameOver : EventBase
	{
		public readonly BossDefinition m_boss;
		public readonly ScoreInstance m_score;
		public readonly IReadOnlyList<uint> m_partyActorGuids;

		private EventGameOver(BossDefinition boss, ScoreInstance score, IReadOnlyList<uint> partyActorGuids)
		{
			m_boss = boss;
			m_score = score;
			m_partyActorGuids = partyActorGuids;
		}

		public static void Trigger(BossDefinition boss, ScoreInstance score, IReadOnlyList<uint> partyActorGuids)
		{
			EventManager.TriggerEvent(new EventGameOver(boss, score, partyActorGuids));
		}
	}
}
