/*
 * Fills a skill button's data context with art and state: its icon, background, hotkey digit,
 * cooldown text, equipped order and modifier flags.
 */
using Assets.Code.Actor;
using Assets.Code.Skill;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Data.Utils
{
    public static class SkillDataContextUtil
    {
        public static void PopulateArtDataContextFromResourceSkill(DataContextBhv dataContextBhv, ResourceSkillBase skillResource)
        {
            if (skillResource != null)
            {
                dataContextBhv.SetSpriteValue("skill_icon", skillResource.m_SkillSprite);
                // This only ever sets positive_modified to true, so calling it after the actor
                // method, which resets the flag to false, forces it on.
                if(skillResource.ForcePositiveModifier)
                {
                    dataContextBhv.SetBoolValue("positive_modified", true);
                }
            }
        }

        public static void PopulateActorDataContextFromActorDataSkill(DataContextBhv dataContextBhv, int skillButtonIndex, ActorInstance actor, ResourceActor actorResource, ActorDataSkill actorDataSkill)
        {
            if (actorResource.m_SkillIconBG != null)
            {
                dataContextBhv.SetSpriteValue("skill_bg", actorResource.m_SkillIconBG);
            }

            if(skillButtonIndex < 10)
            {
                // Indices 0 to 8 map to digits 1 to 9 and index 9 maps to 0; index 10 and above
                // get no hotkey key set.
                int value = (skillButtonIndex + 1) % 10;
                dataContextBhv.SetStringValue("skill_hotkey", value.ToString());
            }
            // Both flags are cleared first so values left from an earlier fill of the same context
            // do not persist when no modifier tag is found.
            dataContextBhv.SetBoolValue("positive_modified", false);
            dataContextBhv.SetBoolValue("negative_modified", false);
            if (actor != null && actorDataSkill != null)
            {
                int remainingCooldown = actor.GetRemainingSkillCooldown(actorDataSkill);
                // A cooldown of zero or less shows as an empty string rather than 0.
                dataContextBhv.SetStringValue("skill_cooldown", remainingCooldown > 0 ? remainingCooldown.ToString() : string.Empty);

                SkillInstance skillInstance = actor.GetCombatSkillInstance(actorDataSkill.Id);
                if (skillInstance != null)
                {
                    if (skillInstance.GetIsEquipped())
                    {
                        dataContextBhv.SetIntValue("order_number", skillInstance.GetEquippedOrder());
                    }

                    IReadOnlyList<string> modifierTags = skillInstance.GetIsSkillModifierSourceTags();
                    if(modifierTags != null)
                    {
                        // If both tags are present, only positive_modified is set.
                        if(ListUtils.Contains(modifierTags, "positive"))
                        {
                            dataContextBhv.SetBoolValue("positive_modified", true);
                        }
                        else if(ListUtils.Contains(modifierTags, "negative"))
                        {
                            dataContextBhv.SetBoolValue("negative_modified", true);
                        }
                    }
                }
            }
        }
    }
}
