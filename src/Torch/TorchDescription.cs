/*
 * Builds localized tooltip text for torch levels. GetDescription puts the level's tag names before
 * a colon, then the visible external buffs, the visible effects with their condition text, and the
 * run stats, each section on a new line only if it is nonempty. GetTorchManagerTagDescription
 * instead gathers the buff, effect and stat sections of every level in a TorchManager that carries
 * a given tag. The tag, buff and effect builders return an empty string when the level has no such
 * data.
 */
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Effect;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Utils;
using System.Collections.Generic;
using System.Text;

namespace Assets.Code.Torch
{
    public static class TorchDescription
    {
        /// <summary>
        /// Each tag becomes the key "torch_level_tag_" plus the tag, and the localized names are
        /// joined with ", "; tags [a, b] give "&lt;name of a&gt;, &lt;name of b&gt;".
        /// </summary>
        private static string GetTorchLevelTagText(TorchLevelDefinition torchLevelDef)
        {
            if (torchLevelDef.m_Tags == null || torchLevelDef.m_Tags.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (string tag in torchLevelDef.m_Tags)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                string toolTipText = "torch_level_tag_" + tag;
                sb.Append(Localization.Instance.GetString(toolTipText));
            }

            // DEBUG
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
            {
                // With the tooltip debug pref on, the level id is appended in parentheses.
                sb.Append(" (" + torchLevelDef.m_Id + ")");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only buffs marked visible are listed, one per line; the newline goes before every entry
        /// but the first, so there is no trailing line break.
        /// </summary>
        private static string GetTorchLevelBuffText(TorchLevelDefinition torchLevelDef)
        {
            if (torchLevelDef.ActorDataExternalBuffs == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (var buffDef in torchLevelDef.ActorDataExternalBuffs.GetBuffs())
            {
                if (buffDef.m_IsVisible == false) { continue; }

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                string desc = BuffDescription.GetDescription(buffDef, false);
                sb.Append(desc);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lists the visible effects of each effect group under a per-group header, then the
        /// visible effects of each trigger, each on its own line.
        /// </summary>
        private static string GetTorchLevelEffectText(TorchLevelDefinition torchLevelDef)
        {
            ActorDataEffects actorDataEffects = torchLevelDef.ActorDataSkillEffects;
            if (actorDataEffects == null)
            {
                return string.Empty;
            }

            // Allow for Collection level description overrides
            string overRideText = Localization.Instance.TryGetString("torch_level_" + torchLevelDef.m_Id + "_override", false);
            // A nonempty localized string under "torch_level_<id>_override" replaces the whole
            // generated effect text.
            if(string.IsNullOrEmpty(overRideText) == false)
            {
                return overRideText;
            }

            StringBuilder sb = new StringBuilder();
            // Holds the condition list printed last, so a run of effects whose conditions it
            // already contains shows the condition text only once; it carries over between effect
            // groups.
            IReadOnlyList<Condition.ConditionDefinition> currentConditions = null;
            foreach (EffectGroup<Actor.ActorDataEffectType> effectGroup in actorDataEffects.EffectGroups)
            {
                // The header is written just before the group's first visible effect, so a group
                // with only hidden effects adds no header.
                bool addedTitle = false;
                // Effectgroup ActorDataEffectType
                if (effectGroup.SourceEffects != null)
                {
                    foreach (var effect in effectGroup.SourceEffects)
                    {
                        if (effect.Definition.m_IsVisible == false) { continue; }

                        if (addedTitle == false)
                        {
                            addedTitle = true;

                            if (sb.Length > 0)
                            {
                                sb.AppendLine();
                            }

                            // The null-conditional means a group with a null effect type looks up
                            // the bare key "effect_tooltip_skill_effect_".
                            string headerText = "effect_tooltip_skill_effect_" + effectGroup.m_EffectType?.ToString();
                            string headerDescription = Localization.Instance.GetString(headerText);
                            sb.Append(headerDescription);
                        }

                        string desc = EffectDescription.GetDescription(effect.Definition, false);
                        // Add conditions if applicable
                        if (effect.Definition.AnyConditions.Count > 0)
                        {
                            // Example: an effect with any-conditions [x, y] prints them and
                            // becomes tracked; a next effect with [x] prints none; one with [z]
                            // prints its own and replaces the tracked list.
                            if ((currentConditions == null) || (currentConditions.ContainsAll(effect.Definition.AnyConditions) == false))
                            {
                                currentConditions = effect.Definition.AnyConditions;
                                desc = Condition.ConditionDescription.GetAnyConditionStrings(effect.Definition.AnyConditions, false, desc);
                            }
                        }
                        if (effect.Definition.AllConditions.Count > 0)
                        {
                            if ((currentConditions == null) || (currentConditions.ContainsAll(effect.Definition.AllConditions) == false))
                            {
                                // When an effect has both any and all conditions, the all list is
                                // tracked last and decides the next comparison.
                                currentConditions = effect.Definition.AllConditions;
                                desc = Condition.ConditionDescription.GetAllConditionStrings(effect.Definition.AllConditions, false, desc);
                            }
                        }

                        sb.Append(desc);
                    }
                }
            }

            // ActorEffectTriggers
            if (actorDataEffects.ActorEffectTriggers != null)
            {
                // Reset so the first trigger effect shows its conditions even if they match the
                // last effect group.
                currentConditions = null;
                foreach (var actorEffectTrigger in actorDataEffects.ActorEffectTriggers)
                {
                    foreach (var effect in actorEffectTrigger.SourceEffects)
                    {
                        if (effect.Definition.m_IsVisible == false) { continue; }

                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                        }

                        string desc = EffectDescription.GetDescription(effect.Definition, false);
                        // Add conditions if applicable
                        if (effect.Definition.AnyConditions.Count > 0)
                        {
                            if ((currentConditions == null) || (currentConditions.ContainsAll(effect.Definition.AnyConditions) == false))
                            {
                                currentConditions = effect.Definition.AnyConditions;
                                desc = Condition.ConditionDescription.GetAnyConditionStrings(effect.Definition.AnyConditions, false, desc);
                            }
                        }
                        if (effect.Definition.AllConditions.Count > 0)
                        {
                            if ((currentConditions == null) || (currentConditions.ContainsAll(effect.Definition.AllConditions) == false))
                            {
                                currentConditions = effect.Definition.AllConditions;
                                desc = Condition.ConditionDescription.GetAllConditionStrings(effect.Definition.AllConditions, false, desc);
                            }
                        }

                        sb.Append(desc);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Offers every RunStatType instance to BuffDescription.ProcessStat, which appends to sb;
        /// the stats object is passed even when no RunDataStats was linked.
        /// </summary>
        private static string GetTorchLevelRunDataStatsText(TorchLevelDefinition torchLevelDef)
        {
            RunDataStats runDataStats = torchLevelDef.RunDataStats;

            StringBuilder sb = new StringBuilder();
            foreach (var item in CustomEnum<RunStatType>.GetInstances())
            {
                BuffDescription.ProcessStat(item, runDataStats, sb, "", "");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The result always starts with the tag text and a colon; a level with no tags and no data
        /// gives just ":".
        /// </summary>
        public static string GetDescription(TorchLevelDefinition torchLevelDef)
        {
            string tagText = GetTorchLevelTagText(torchLevelDef);
            string buffText = GetTorchLevelBuffText(torchLevelDef);
            string effectText = GetTorchLevelEffectText(torchLevelDef);
            string runDataStatText = GetTorchLevelRunDataStatsText(torchLevelDef);
            StringBuilder sb = new StringBuilder();
            sb.Append(tagText);
            sb.Append(":");
            if (buffText.Length > 0)
            {
                sb.Append("\n" + buffText);
            }
            if (effectText.Length > 0)
            {
                sb.Append("\n" + effectText);
            }
            if (runDataStatText.Length > 0)
            {
                sb.Append("\n" + runDataStatText);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Has no tag text or colon; sections from all matching levels are joined by newlines, and
        /// the result is empty when no level carries the tag.
        /// </summary>
        public static string GetTorchManagerTagDescription(string tag, TorchManager torchMgr)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < torchMgr.GetTorchLevelCount(); i++)
            {
                TorchLevelDefinition torchLevelDef = torchMgr.GetTorchLevelDefinition(i);
                if (torchLevelDef.m_Tags.Contains(tag) == false)
                {
                    continue;
                }

                string buffText = GetTorchLevelBuffText(torchLevelDef);
                string effectText = GetTorchLevelEffectText(torchLevelDef);
                string runDataStatText = GetTorchLevelRunDataStatsText(torchLevelDef);

                if (buffText.Length > 0)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(buffText);
                }
                if (effectText.Length > 0)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(effectText);
                }
                if (runDataStatText.Length > 0)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(runDataStatText);
                }
            }
            return sb.ToString();
        }
    }
}
