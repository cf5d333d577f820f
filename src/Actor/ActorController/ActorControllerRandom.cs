/*
 * Plays an actor automatically by picking a random valid skill and, unless that skill is flagged
 * for input, a random target for it. A turn is skipped when no valid skill-target entry exists.
 * Skill and target picks both draw from the ACTOR_CONTROLLER random stream. Target selection reads
 * the performer's currently selected skill rather than the skill this class last returned.
 */
using Assets.Code.Utils;
using Assets.Code.Game;
using Assets.Code.Combat;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Actor.ActorController
{
    public class ActorControllerRandom : ActorControllerBase
    {
        public ActorControllerRandom(BattleTeams battleTeams) : base(ActorControllerType.RANDOM, battleTeams) { }

        /// <summary>
        /// True only when the performer's selected skill id is non-null, resolves in the skill
        /// library, and has m_IsAlwaysInput set; otherwise false.
        /// </summary>
        public override bool GetIsInputValid()
        {
            bool ret = false;
            string selectedSkill = m_PerformerActor.GetSelectedSkillId();
            if (selectedSkill != null)
            {
                var skill = Library.Library<string, ActorDataSkill>.Instance.GetLibraryElement(selectedSkill);
                if (skill != null)
                    ret |= skill.m_IsAlwaysInput;
            }
            return ret;
        }

        protected override bool CalculateIsSkip()
        {
            return GetValidSkillTargetEntries().IsEmpty();
        }

        protected override string SelectSkilIId()
        {
            string skillId = null;

            IReadOnlyList<SkillTargetEntry> skillTargetEntries = GetValidSkillTargetEntries();
            if (skillTargetEntries.Count > 0)
            {
                // Picks one entry from the valid list; the null check covers a null result from
                // GetRandomValue.
                SkillTargetEntry skillTargetEntry = skillTargetEntries.GetRandomValue(RandomIdentifier.ACTOR_CONTROLLER);
                if (skillTargetEntry != null)
                    skillId = skillTargetEntry.m_SkillId;
            }
            return skillId;
        }

        protected override uint SelectTargetGuid()
        {
            uint targetGuid = 0;
            // While input is valid, no target is picked here and 0 is returned.
            if (GetIsInputValid() == false)
            {
                string selectedSkillId = m_PerformerActor.GetSelectedSkillId();
                if (selectedSkillId != null)
                {
                    // Scans every stored entry, not just the valid ones; if several entries share
                    // the selected id, the last one with targets sets the result.
                    foreach (SkillTargetEntry skillTargetEntry in m_SkillTargetEntries)
                    {
                        if (skillTargetEntry.m_SkillId == selectedSkillId)
                        {
                            if (skillTargetEntry.m_ValidTargetActorGuids.Count > 0)
                                targetGuid = skillTargetEntry.m_ValidTargetActorGuids.GetRandomValue(RandomIdentifier.ACTOR_CONTROLLER);
                        }
                    }
                }
            }
            return targetGuid;
        }
    }
}
