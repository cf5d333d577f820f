/*
 * Runs an automated skill test that steps each valid skill through three attacks in turn, first a
 * forced crit, then a forced miss, then an unmodified one. Per-skill progress lives in
 * m_SkillCoverage and persists across turns. SelectSkilIId advances that progress and sets the
 * modifier read by NextAutomatedTurnIsCrit and NextAutomatedTurnIsMiss. The run is marked done
 * once the last tracked skill completes or no valid skill is left, and a turn is skipped once
 * every valid skill is COMPLETED.
 */
using System.Collections.Generic;
using Assets.Code.Utils;
using Assets.Code.Combat;
using Assets.Code.Actor.Queries;
using Assets.Code.Game;
using UnityEngine;
using RedExternal;

namespace Assets.Code.Actor.ActorController
{
    public class ActorControllerSequentialSkillTest : ActorControllerBase
    {
        private const string RANDOM_CONTAINER_IDENTIFIER = "combat_controller_random";

        /// <summary>
        /// Keyed by skill id; a missing key means the skill has not been picked yet. Entries are
        /// never removed here.
        /// </summary>
        private Dictionary<string, SkillProgress> m_SkillCoverage = new Dictionary<string, SkillProgress>();

        /// <summary>
        /// Set when the test has nothing left to run and never cleared in this class; reported by
        /// IsReadyToCompleteAutomatedTurn.
        /// </summary>
        private bool m_automatedTurnComplete;
        /// <summary>
        /// Modifier for the attack just chosen by SelectSkilIId.
        /// </summary>
        private NextAttackModifier m_nextAttackModifier;

        public ActorControllerSequentialSkillTest(BattleTeams battleTeams) : base(ActorControllerType.SEQUENTIAL_SKILL_TEST, battleTeams) { }

        public override bool GetIsInputValid()
        {
            // Only performers on team index 0 take input; a null performer gives false.
            return m_PerformerActor != null && m_PerformerActor.TeamIndex == 0;
        }

        protected override bool CalculateIsSkip()
        {
            IReadOnlyList<SkillTargetEntry> skillTargetEntries = GetValidSkillTargetEntries();

            // No valid entries at all ends the run as well as skipping the turn.
            if (skillTargetEntries.IsEmpty())
            {
                m_automatedTurnComplete = true;
                return true;
            }

            // Any skill not yet tracked or still mid-sequence keeps the turn; only an
            // all-COMPLETED list skips it.
            foreach (SkillTargetEntry skillTargetEntry in skillTargetEntries)
            {
                if (m_SkillCoverage.ContainsKey(skillTargetEntry.m_SkillId) == true)
                {
                    if (m_SkillCoverage[skillTargetEntry.m_SkillId] != SkillProgress.COMPLETED)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        protected override string SelectSkilIId()
        {
            string skillId = null;

            IReadOnlyList<SkillTargetEntry> skillTargetEntries = GetValidSkillTargetEntries();
            if (skillTargetEntries.Count > 0)
            {
                // Advances the first valid skill that is not COMPLETED by one step; the break
                // after each branch limits every call to one skill.
                foreach (SkillTargetEntry skillTargetEntry in skillTargetEntries)
                {
                    if (m_SkillCoverage.ContainsKey(skillTargetEntry.m_SkillId) == true)
                    {
                        if (m_SkillCoverage[skillTargetEntry.m_SkillId] == SkillProgress.COMPLETED)
                            continue;

                        skillId = skillTargetEntry.m_SkillId;
                        // Progress goes HIT_TESTED, CRIT_TESTED, COMPLETED, with modifiers CRIT on
                        // first pick, MISS on second, NONE on third; skill A thus yields CRIT,
                        // MISS, NONE over three calls before the next skill starts.
                        switch (m_SkillCoverage[skillTargetEntry.m_SkillId])
                        {
                            case SkillProgress.HIT_TESTED:
                                m_SkillCoverage[skillTargetEntry.m_SkillId] = SkillProgress.CRIT_TESTED;
                                m_nextAttackModifier = NextAttackModifier.MISS;
                                break;

                            case SkillProgress.CRIT_TESTED:
                                m_SkillCoverage[skillTargetEntry.m_SkillId] = SkillProgress.COMPLETED;
                                m_nextAttackModifier = NextAttackModifier.NONE;
                                // Counts tracked skills, not completed ones; with valid skills A
                                // and B, finishing A gives 1 < 2, and finishing B gives 2 >= 2,
                                // ending the run.
                                if (m_SkillCoverage.Count >= skillTargetEntries.Count)
                                    m_automatedTurnComplete = true;
                                break;
                        }
                        break;
                    }
                    else
                    {
                        m_SkillCoverage.Add(skillTargetEntry.m_SkillId, SkillProgress.HIT_TESTED);
                        m_nextAttackModifier = NextAttackModifier.CRIT;
                        skillId = skillTargetEntry.m_SkillId;
                        break;
                    }
                }
            }
            else
            {
                // With no valid entries the run ends and null is returned.
                m_automatedTurnComplete = true;
            }

            if (skillId != null)
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUTOMATED_TEST_TAG, "SELECTED ATTACK: " + skillId);
            else
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUTOMATED_TEST_TAG, "SELECTED ATTACK: NULL");

            return skillId;
        }

        protected override uint SelectTargetGuid()
        {
            uint targetGuid = 0;
            string selectedSkillId = m_PerformerActor.GetSelectedSkillId();
            if (selectedSkillId != null)
            {
                foreach (SkillTargetEntry skillTargetEntry in GetValidSkillTargetEntries())
                {
                    if (skillTargetEntry.m_SkillId == selectedSkillId)
                    {
                        if (skillTargetEntry.m_ValidTargetActorGuids.Count > 0)
                        {
                            // Keeps only GUIDs whose actor transform query returns a transform;
                            // others are logged and dropped, and 0 is returned if none remain.
                            List<uint> validTargetGuids = new List<uint>();
                            foreach (uint guid in skillTargetEntry.m_ValidTargetActorGuids)
                            {
                                if (QueryActorTransform.Trigger(guid, null).Transform != null)
                                {
                                    validTargetGuids.Add(guid);
                                }
                                else
                                {
                                    Debug.Log(string.Format("Bad GUID {0} found", guid));
                                }
                            }

                            if (validTargetGuids.Count > 0)
                            {
                                // Uses the AUTOMATED_TEST random stream, separate from the
                                // ACTOR_CONTROLLER stream the other controllers use.
                                targetGuid = validTargetGuids.GetRandomValue(RandomIdentifier.AUTOMATED_TEST);
                            }
                        }
                    }
                }
            }
            return targetGuid;
        }

        public override bool IsReadyToCompleteAutomatedTurn()
        {
            return m_automatedTurnComplete;
        }

        public override bool NextAutomatedTurnIsCrit()
        {
            return m_nextAttackModifier == NextAttackModifier.CRIT;
        }

        public override bool NextAutomatedTurnIsMiss()
        {
            return m_nextAttackModifier == NextAttackModifier.MISS;
        }

        private enum NextAttackModifier { NONE, CRIT, MISS }
        private enum SkillProgress { HIT_TESTED, CRIT_TESTED, COMPLETED }
    }
}
