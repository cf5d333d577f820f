/*
 * Plays an actor automatically by choosing the least-used valid skill and a random target for it,
 * so every valid skill gets exercised. Usage counts persist in m_SkillUsageCounts for the
 * controller's lifetime. Turns are skipped when no valid entry exists, and input is never reported
 * as valid.
 */
using Assets.Code.Utils;
using Assets.Code.Game;
using Assets.Code.Combat;
using System.Collections.Generic;

namespace Assets.Code.Actor.ActorController
{
    public class ActorControllerTest : ActorControllerBase
    {
        private const string RANDOM_CONTAINER_IDENTIFIER = "combat_controller_random";

        /// <summary>
        /// Times each skill id has been chosen; a skill enters at 0 when first seen and is
        /// incremented when selected.
        /// </summary>
        Dictionary<string, uint> m_SkillUsageCounts = new Dictionary<string, uint>();

        public ActorControllerTest(BattleTeams battleTeams) : base(ActorControllerType.TEST, battleTeams) { }

        public override bool GetIsInputValid()
        {
            return false;
        }

        protected override bool CalculateIsSkip()
        {
            return GetValidSkillTargetEntries().IsEmpty();
        }

        protected override string SelectSkilIId()
        {
            string skillId = null;

            IReadOnlyList<SkillTargetEntry> entries = GetValidSkillTargetEntries();
            // Lowest count found so far; the strict comparison below means ties go to the earlier
            // entry.
            uint maxUsages = uint.MaxValue;

            if (entries.Count > 0)
            {
                // An unseen skill wins at once and ends the scan; otherwise the lowest count wins,
                // e.g. counts A=2, B=1, C=1 pick B.
                foreach (SkillTargetEntry entry in entries)
                {
                    string entrySkillId = entry.m_SkillId;

                    if (m_SkillUsageCounts.ContainsKey(entrySkillId))
                    {
                        if (m_SkillUsageCounts[entrySkillId] < maxUsages)
                        {
                            skillId = entrySkillId;
                            maxUsages = m_SkillUsageCounts[entrySkillId];
                        }
                    }
                    else
                    {
                        m_SkillUsageCounts.Add(entrySkillId, 0);
                        skillId = entrySkillId;
                        maxUsages = 0;
                        break;
                    }
                }

                // Bumps the winner, so with A and B valid the picks run A, B, A, B.
                m_SkillUsageCounts[skillId]++;
            }

            return skillId;
        }

        protected override uint SelectTargetGuid()
        {
            uint targetGuid = 0;
            string selectedSkillId = m_PerformerActor.GetSelectedSkillId();
            if (selectedSkillId != null)
            {
                // Scans every stored entry, not just valid ones; the last matching entry with
                // targets sets the result.
                foreach (SkillTargetEntry skillTargetEntry in m_SkillTargetEntries)
                {
                    if (skillTargetEntry.m_SkillId == selectedSkillId)
                    {
                        if (skillTargetEntry.m_ValidTargetActorGuids.Count > 0)
                            targetGuid = skillTargetEntry.m_ValidTargetActorGuids.GetRandomValue(RandomIdentifier.ACTOR_CONTROLLER);
                    }
                }
            }
            return targetGuid;
        }            
    }
}
