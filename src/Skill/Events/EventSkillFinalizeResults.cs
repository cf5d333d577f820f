/*
 * Event raised with a finished skill calculation, so listeners can read the performer, the
 * targets, the per-actor outcomes and any riposte. Most public members read straight through to
 * the wrapped SkillResult, so they reflect that object at the time of reading. The private
 * constructor means the event can only be built and dispatched through Trigger.
 */
using System.Collections.Generic;
using Assets.Code.Combat;
using Assets.Code.Events;
#nullable enable

namespace Assets.Code.Skill.Events
{
	public class EventSkillFinalizeResults : EventBase
	{
        public IReadOnlyList<SkillCalculation.ActorResult> m_ActorResults { get { return m_SkillResult.ActorResults; } }
        public uint m_PerformerGuid { get { return m_SkillResult.m_PerformerActorGuid; } }
        public string m_SkillId { get { return m_SkillResult.m_SkillId; } }
        public IReadOnlyList<uint> m_TargetGuids { get { return m_SkillResult.m_TargetActorGuids; } }
        public IReadOnlyList<uint> PreCalculatedPostPerformerMoveActorGuids { get { return m_SkillResult.PreCalculatedPostPerformerMoveActorGuids; } }
        /// <summary>
        /// Calls GetKilledCompleteTeamIndexes on the result every time it is read.
        /// </summary>
        public IReadOnlyList<int> KilledCompleteTeamIndexes { get { return m_SkillResult.GetKilledCompleteTeamIndexes(); } }

        /// <summary>
        /// Set by the constructor to the first actor result flagged as a riposte, and left null if
        /// there is none. The public setter lets listeners replace it.
        /// </summary>
        public SkillCalculation.ActorResult? RiposteResult { get; set; }

		private SkillCalculation.SkillResult m_SkillResult;
		public readonly int m_PerformerTeamIndex;
		public readonly BattleTurnType m_BattleTurnType;

		private EventSkillFinalizeResults(SkillCalculation.SkillResult skillResult, int performerTeamIndex, BattleTurnType battleTurnType)
        {
			m_SkillResult = skillResult;
			m_PerformerTeamIndex = performerTeamIndex;
			m_BattleTurnType = battleTurnType;

			// The early return stops at the first riposte, so any later riposte results are
			// ignored by this property.
			foreach (SkillCalculation.ActorResult actorResult in m_ActorResults)
            {
                if (actorResult.IsRiposte)
                {
                    RiposteResult = actorResult;
                    return;
                }
            }
        }

        public static void Trigger(SkillCalculation.SkillResult skillResult, int performerTeamIndex, BattleTurnType battleTurnType)
        {
            EventManager.TriggerEvent(new EventSkillFinalizeResults(skillResult, performerTeamIndex, battleTurnType));
        }
	}
}
