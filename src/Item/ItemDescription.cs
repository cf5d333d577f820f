/*
 * Builds the rich-text tooltip strings for items and trinket sets from localized strings and item
 * definition data. GetDescription is the main entry point: it calls GetTitleAndType, which calls
 * GetTitle and GetTypeColorString. It then appends sections to one StringBuilder in a fixed order:
 * type and tags, quote, targets, conditions, skill info, buffs, the four effect lists, stats,
 * blockers, flavor, node replacements, duration and hints. Its local functions close over that
 * builder, so each section's text depends on what earlier sections already wrote. Most sections
 * start with a newline only when the builder is non-empty, which keeps the first line free of a
 * leading break.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Locale;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Node;
using Assets.Code.Math;
using Assets.Code.Quirk;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Trinket;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Item
{
    public static class ItemDescription
    {
        /// <summary>
        /// Each prefix below opens rich-text tags that these suffixes close in reverse order.
        /// Strings built from them are passed through GetSubstitutedText before they are shown.
        /// </summary>
        const string COLOR_SUFFIX = "</color>";
        const string FONT_SUFFIX = "</font>";
        const string SIZE_SUFFIX = "</size>";

        /// <summary>
        /// Opens three tags (size, font, color), so a title needs COLOR_SUFFIX, FONT_SUFFIX and
        /// SIZE_SUFFIX appended in that order.
        /// </summary>
        const string TITLE_PREFIX = "<size=120%><font=\"NDDunkelD-Bold SDF\"><color=#{item_nameline}>";
        const string TYPE_PREFIX = "<color=#{item_typeline}>";
        const string DESC_PREFIX = "<color=#{item_effectline}>";
        /// <summary>
        /// Opens both a size and a color tag, so users append COLOR_SUFFIX and then SIZE_SUFFIX.
        /// </summary>
        const string DISCARD_PREFIX = "<size=80%><color=#{item_discardline}>";
        /// <summary>
        /// Only a color tag is opened here. GetTrinketSetDescription closes it with a single
        /// COLOR_SUFFIX after all set bonus lines.
        /// </summary>
        const string TRINKET_SET_PREFIX = "<color=#{set_bonus}>";

        /// <summary>
        /// Extension overload that forwards the definition's id, so both overloads resolve the same
        /// localization key.
        /// </summary>
        public static string GetTitle(this ItemDefinition itemDef, int qty = 0)
        {
            return GetTitle(itemDef.m_id, qty);
        }

        /// <summary>
        /// Looks up "item_name_" plus the id. A qty of 0 or 1 keeps the singular key, and any qty
        /// above 1 switches to the pluralization key for that count.
        /// </summary>
        public static string GetTitle(string itemId, int qty = 0)
        {
            string key = "item_name_" + itemId;

            if (qty > 1)
            {
                key = LocalizationUtil.GetPluralizationKey(key, qty);
            }

            string result = Localization.Instance.GetString(key);

            return result;
        }

        /// <summary>
        /// Localized label for the item's combined type and subtype id, under the "item_type_" key
        /// prefix.
        /// </summary>
        static string GetTypeString(ItemDefinition itemDef)
        {
            string typeString = Localization.Instance.GetString("item_type_" + itemDef.GetTypeAndSubTypeId());

            return typeString;
        }

        /// <summary>
        /// Uses TryGetString, so an item with no description entry can yield an empty or missing
        /// value. Callers test with IsNullOrEmpty before appending.
        /// </summary>
        static string GetFlavorText(ItemDefinition itemDef)
        {
            string flavorText = Localization.Instance.TryGetString("item_description_" + itemDef.m_id, false);

            return flavorText;
        }

        /// <summary>
        /// Optional quote line, fetched the same way as the flavor text so that a missing key is
        /// tolerated.
        /// </summary>
        static string GetQuoteText(ItemDefinition itemDef)
        {
            string quoteText = Localization.Instance.TryGetString("item_quote_" + itemDef.m_id, false);

            return quoteText;
        }

        static string GetDiscardText()
        {
            string discardText = Localization.Instance.GetString("item_discard");

            return discardText;
        }

        /// <summary>
        /// Returns a color opening tag string for the type, or for the type and subtype when a
        /// subtype is given. Both values are inserted through their string forms. The result can be
        /// null or empty when no key exists, and the caller then leaves the counter uncolored.
        /// </summary>
        public static string GetTypeColorString(ItemType m_type, ItemSubType m_subType = null)
        {
            string result = null;

            if (m_subType == null)
            {
                result = Localization.Instance.TryGetString(string.Format("item_type_{0}_color_string", m_type), false);
            }
            else
            {
                result = Localization.Instance.TryGetString(string.Format("item_type_{0}_{1}_color_string", m_type, m_subType), false);
            }

            return result;
        }

        /// <summary>
        /// Builds the bold title line, a line break, the type label and, for stackable items, a
        /// quantity counter. GetDescription calls it unless hideTitle is set.
        /// </summary>
        public static string GetTitleAndType(ItemDefinition itemDef, int qty = 0)
        {
            StringBuilder tooltipSb = new StringBuilder();

            // The three suffixes close the TITLE_PREFIX tags in reverse order (color, font, size).
            string title = TITLE_PREFIX + GetTitle(itemDef, qty) + COLOR_SUFFIX + FONT_SUFFIX + SIZE_SUFFIX;
            title = Localization.Instance.GetSubstitutedText(title);

            tooltipSb.Append(title);

            if (tooltipSb.Length > 0)
            {
                tooltipSb.AppendLine();
            }

            string typeString = GetTypeString(itemDef);

            tooltipSb.Append(typeString);

            // The counter depends on the run's calculated max quantity, so this needs a RunBhv
            // singleton instance to exist.
            RunBhv runBhv = SingletonMonoBehaviour<RunBhv>.Instance;
            int maxQty = runBhv.GetItemCalculatedMaxQty(itemDef);

            // A counter is shown only when the item can stack above one. For a max of 1 the type
            // line stands alone.
            if (maxQty > 1)
            {
                // A negative qty means "show full": with qty -1 and maxQty 3, the label is
                // formatted as (3, 3). The default qty of 0 shows (0, 3).
                if (qty < 0)
                {
                    qty = maxQty;
                }

                string maxItemsLabel = string.Format(Localization.Instance.GetString("item_counter_with_max_label"), qty, maxQty);

                string typeColorString = GetTypeColorString(itemDef.m_type, itemDef.SubType);

                // The counter is wrapped in a color only when the type or subtype has a color
                // string. Otherwise it keeps the surrounding style.
                if (!string.IsNullOrEmpty(typeColorString))
                {
                    maxItemsLabel = typeColorString + maxItemsLabel + COLOR_SUFFIX;
                }

                tooltipSb.Append(" " + maxItemsLabel);
            }

            // Substitution runs a second time over the whole builder because the counter and its
            // color string were added after the title was substituted.
            return Localization.Instance.GetSubstitutedText(tooltipSb.ToString());
        }

        /// <summary>
        /// Convenience overload that reads the definition, quantity and duration from a live item
        /// instance. It leaves showBlockedItems and showItemTag at true and itemName at null.
        /// </summary>
        public static string GetDescription(IReadOnlyItemInstance item, bool showCost, bool showDiscard, bool hideTitle = false)
        {
            ItemDefinition itemDef = item.GetItemDefinition();

            return GetDescription(itemDef, item.GetQty(), item.GetDurationAmount(), showCost, showDiscard, hideTitle);
        }

        /// <summary>
        /// Assembles the full tooltip text. showCost is not read in this method. showBlockedItems
        /// and showItemTag turn off the blocker and tag sections. itemName adds a heading only when
        /// it differs from the item's singular title. durationAmount of 0 or less omits the
        /// duration line.
        /// </summary>
        public static string GetDescription(ItemDefinition itemDef, int qty, int durationAmount, bool showCost, bool showDiscard, bool hideTitle = false, bool showBlockedItems = true, bool showItemTag = true, string itemName = null)
        {
            StringBuilder sb = new StringBuilder();

            // Writes one colored line per visible effect, skipping text that is already in the
            // builder, and then appends any special strings for the list. A null list is ignored.
            void ProcessEffectsList(List<SourceDefinition<EffectDefinition>> effects)
            {
                if (effects == null)
                {
                    return;
                }

                // The special strings are computed before the food sort, from the list as passed
                // in.
                string specialEffectsCompiledDescription = EffectDescription.GetSpecialStringsFromEffects(effects);

                const string foodTag = "food";

                // Food items get their effects reordered so that health-max effects lead the
                // tooltip.
                bool isFood = ListUtils.Contains(itemDef.m_tags, foodTag);

                if (isFood)
                {
                    // Comparator: an effect scores -1 if any of its buffs has a nonzero add or
                    // multiply value for HEALTH_MAX, and 1 otherwise. Ascending order puts -1
                    // first. List.Sort is not stable, so effects with equal scores may change
                    // relative order.
                    effects.Sort(delegate(SourceDefinition<EffectDefinition> efr, SourceDefinition<EffectDefinition> efs)
                    {
                        int efrVal = 1;
                        int efsVal = 1;

                        // get efr
                        {
                            if (efr.Definition.Buffs != null)
                            {
                                foreach (BuffDefinition buffDefinition in efr.Definition.Buffs)
                                {
                                    if (buffDefinition.ActorDataStats != null)
                                    {
                                        float add = buffDefinition.ActorDataStats.StatContainer.GetStatAddValue(ActorStatType.HEALTH_MAX);
                                        float mult = buffDefinition.ActorDataStats.StatContainer.GetStatMultiplyValue(ActorStatType.HEALTH_MAX);

                                        // A buff with a nonzero add or multiply value is enough to
                                        // mark the whole effect, so the loop stops at the first
                                        // match.
                                        if (add != 0 || mult != 0)
                                        {
                                            efrVal = -1;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // get efs
                        {
                            if (efs.Definition.Buffs != null)
                            {
                                foreach (BuffDefinition buffDefinition in efs.Definition.Buffs)
                                {
                                    if (buffDefinition.ActorDataStats != null)
                                    {
                                        float add = buffDefinition.ActorDataStats.StatContainer.GetStatAddValue(ActorStatType.HEALTH_MAX);
                                        float mult = buffDefinition.ActorDataStats.StatContainer.GetStatMultiplyValue(ActorStatType.HEALTH_MAX);

                                        if (add != 0 || mult != 0)
                                        {
                                            efsVal = -1;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Example: efr raises max health (-1) and efs does not (1). CompareTo
                        // returns -1, so efr sorts before efs.
                        return efrVal.CompareTo(efsVal);
                    });
                }

                foreach (SourceDefinition<EffectDefinition> effect in effects)
                {
                    // Effects flagged invisible add neither text nor a line break.
                    if (!effect.Definition.m_IsVisible)
                    {
                        continue;
                    }

                    string effectDescription = EffectDescription.GetDescription(effect.Definition);
                    string conditionsCompiledDescription = string.Empty;
                    
                    const int baseTargetCount = 4;

                    // An effect that changes affinity leaning gets the all-hero-pairs label only
                    // when the item targets exactly baseTargetCount heroes.
                    if (effect.Definition.m_AffinityLeaningChange != 0 && itemDef.GetNumberOfTargets() == baseTargetCount)
                    {
                        effectDescription += Localization.Instance.GetString("all_hero_pairs_label");
                    }

                    // When any and all conditions both exist, their strings are concatenated. Each
                    // call receives the effect text, so the combined string carries the effect
                    // wording.
                    if (effect.Definition.AnyConditions.Count > 0)
                    {
                        conditionsCompiledDescription += ConditionDescription.GetAnyConditionStrings(effect.Definition.AnyConditions, false, effectDescription);
                    }

                    if (effect.Definition.AllConditions.Count > 0)
                    {
                        conditionsCompiledDescription += ConditionDescription.GetAllConditionStrings(effect.Definition.AllConditions, false, effectDescription);
                    }

                    // With no conditions, the plain effect text is used.
                    if (string.IsNullOrEmpty(conditionsCompiledDescription))
                    {
                        conditionsCompiledDescription = effectDescription;
                    }

                    // The substring test against everything written so far drops duplicates. Two
                    // effects with the same text produce one line, and so does text already
                    // present in an earlier section.
                    if (!sb.ToString().Contains(conditionsCompiledDescription))
                    {
                        conditionsCompiledDescription = Localization.Instance.GetSubstitutedText(DESC_PREFIX + conditionsCompiledDescription + COLOR_SUFFIX);

                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                        }

                        sb.Append(conditionsCompiledDescription);
                    }
                }

                if (!string.IsNullOrEmpty(specialEffectsCompiledDescription))
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(specialEffectsCompiledDescription);
                }
            }

            // Describes effects subject to an apply limit. Duplicate definitions are counted, and
            // a percentage chance is shown per distinct effect. Special strings are written first.
            void ProcessLimitedEffectsList(List<SourceDefinition<EffectDefinition>> effectsList)
            {
                string specialEffectsCompiledDescription = EffectDescription.GetSpecialStringsFromEffects(effectsList);

                // special case -> let's process these special effects first and only go to the main part by going early
                if (!string.IsNullOrEmpty(specialEffectsCompiledDescription))
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(specialEffectsCompiledDescription);

                    // Only a list that is empty after writing its special strings returns early.
                    // Otherwise the special strings stay and the regular listing follows.
                    if (effectsList.Count == 0)
                    {
                        return;
                    }
                }

                // Counts occurrences per definition. The value is a float so that the chance
                // division below is not integer division.
                Dictionary<EffectDefinition, float> effectList = new Dictionary<EffectDefinition, float>();

                foreach (SourceDefinition<EffectDefinition> limitedEffect in effectsList)
                {
                    if (effectList.ContainsKey(limitedEffect.Definition))
                    {
                        effectList[limitedEffect.Definition]++;
                    }
                    else
                    {
                        effectList[limitedEffect.Definition] = 1;
                    }
                }

                int effectIndex = 0;

                foreach (KeyValuePair<EffectDefinition, float> keyValuePair in effectList)
                {
                    EffectDefinition effectDefinition = keyValuePair.Key;
                    string effectDescription = EffectDescription.GetDescription(effectDefinition);
                    string conditionsCompiledDescription = string.Empty;

                    if (effectDefinition.AnyConditions.Count > 0)
                    {
                        conditionsCompiledDescription += ConditionDescription.GetAnyConditionStrings(effectDefinition.AnyConditions, false, effectDescription);
                    }

                    if (effectDefinition.AllConditions.Count > 0)
                    {
                        conditionsCompiledDescription += ConditionDescription.GetAllConditionStrings(effectDefinition.AllConditions, false, effectDescription);
                    }

                    if (string.IsNullOrEmpty(conditionsCompiledDescription))
                    {
                        conditionsCompiledDescription = effectDescription;
                    }

                    if (!sb.ToString().Contains(conditionsCompiledDescription))
                    {
                        conditionsCompiledDescription = Localization.Instance.GetSubstitutedText(DESC_PREFIX + conditionsCompiledDescription + COLOR_SUFFIX);

                        // Share of this definition in the whole list. For [A, A, B], A gets 2/3 ×
                        // 100 ≈ 66.7, shown rounded as 67, and B gets 33.
                        float chance = (keyValuePair.Value / effectsList.Count) * 100;
                        const float chanceThreshold = 100;

                        // An effect that makes up the whole list has a chance of exactly 100 and
                        // gets no percentage suffix.
                        if (chance < chanceThreshold)
                        {
                            conditionsCompiledDescription += string.Format(Localization.Instance.GetString("effect_tooltip_pct"), MathUtils.RoundToInt(chance));
                        }

                        // Before the first listed effect, if it does not change affinity leaning
                        // and the builder already has text, a "chance of" heading line is
                        // inserted.
                        if (effectIndex == 0 && effectDefinition.m_AffinityLeaningChange == 0 && sb.Length > 0)
                        {
                            sb.AppendLine();
                            sb.Append(Localization.Instance.GetString("chance_of_label"));
                        }

                        // The first entry and every entry without an affinity leaning change start
                        // a new line. Later affinity-changing entries are appended to the current
                        // line.
                        if (effectIndex == 0 || effectDefinition.m_AffinityLeaningChange == 0)
                        {
                            if (sb.Length > 0)
                            {
                                sb.AppendLine();
                            }
                        }

                        // The index advances only for effects actually written, so a skipped
                        // duplicate never counts as the first entry.
                        effectIndex++;

                        sb.Append(conditionsCompiledDescription);
                    }
                }
            }

            // Debug-only listing of effect ids joined with " & ", followed by a line with the
            // apply limit when it is positive. An empty list still adds the leading line break.
            void AppendEffects(string effectType, IReadOnlyList<SourceDefinition<EffectDefinition>> sourceEffects, int applyLimit)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                bool first = true;

                foreach (SourceDefinition<EffectDefinition> effect in sourceEffects)
                {
                    if (first)
                    {
                        sb.Append(effectType + ": " + effect.Definition.m_Id);
                        first = false;
                    }
                    else
                    {
                        sb.Append(" & " + effect.Definition.m_Id);
                    }
                }

                if (applyLimit > 0)
                {
                    sb.AppendLine();
                    sb.Append(string.Format("{0} ApplyLimit? {1}", effectType, applyLimit));
                }
            }

            // The custom name is written as a heading only when it differs from the singular
            // localized title. That avoids repeating the title line that follows.
            if (!string.IsNullOrEmpty(itemName) && itemName != GetTitle(itemDef, 1))
            {
                sb.Append(Localization.Instance.GetSubstitutedText("<size=120%><font=\"NDDunkelD-Bold SDF\">" + itemName + SIZE_SUFFIX + FONT_SUFFIX));
            }

            // Separates the custom name heading from the title or type line. For an empty builder
            // this adds nothing.
            if (sb.Length > 0)
            {
                sb.AppendLine();
            }

            // With hideTitle, only the colored type label is written, without the title and
            // quantity counter that GetTitleAndType would add.
            if (hideTitle)
            {
                string typeString = TYPE_PREFIX + GetTypeString(itemDef) + COLOR_SUFFIX;
                typeString = Localization.Instance.GetSubstitutedText(typeString);

                sb.Append(typeString);
            }
            else
            {
                sb.Append(GetTitleAndType(itemDef, qty));
            }

            // Tags with no localized name are skipped. The rest are joined with ", " into one line
            // in the discard-line color.
            if (showItemTag)
            {
                string itemTags = string.Empty;

                foreach (string tag in itemDef.m_tags)
                {
                    string tagName = Localization.Instance.TryGetString("item_tag_" + tag, false);

                    if (!string.IsNullOrEmpty(tagName))
                    {
                        if (string.IsNullOrEmpty(itemTags))
                        {
                            itemTags = tagName;
                        }
                        else
                        {
                            itemTags = itemTags + ", " + tagName;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(itemTags))
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(Localization.Instance.GetSubstitutedText("<color=#{item_discardline}>" + itemTags + COLOR_SUFFIX));
                }
            }

            string quoteText = GetQuoteText(itemDef);

            // The quote is substituted once on its own and again after it is wrapped in the
            // reduced line-height and color tags.
            if (!string.IsNullOrEmpty(quoteText))
            {
                sb.AppendLine();
                quoteText = Localization.Instance.GetSubstitutedText(quoteText);
                sb.Append(Localization.Instance.GetSubstitutedText("<line-height=35%><color=#{path_verbose}>" + quoteText + "</line-height></color>"));
            }

            int numTargets = itemDef.GetNumberOfTargets();

            // Picks the label by target count: 1 uses the singular label, 2 the plural label, and
            // 3 or more the party label. Each label is formatted with the count.
            if (numTargets > 0)
            {
                string numTargetsLabel = null;

                if (numTargets == 1)
                {
                    numTargetsLabel = Localization.Instance.GetString("item_targets_singular_label");
                }
                else if (numTargets == 2)
                {
                    numTargetsLabel = Localization.Instance.GetString("item_targets_label");
                }
                else
                {
                    numTargetsLabel = Localization.Instance.GetString("item_targets_party_label");
                }

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(string.Format(numTargetsLabel, numTargets));
            }

            if (itemDef.HasCondition())
            {
                IReadOnlyList<ConditionDefinition> conditions = itemDef.GetConditions();

                bool addedNewLine = false;

                // Only the first condition that yields a string gets a preceding line break. Later
                // condition strings follow on the same line, and a null string appends nothing.
                foreach (ConditionDefinition conditionDefinition in conditions)
                {
                    string conditionString = ConditionDescription.GetConditionString(false, conditionDefinition, null);

                    if (conditionString != null && !addedNewLine)
                    {
                        addedNewLine = true;

                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                        }
                    }

                    sb.Append(conditionString);
                }
            }

            ActorDataSkill dataSkill = itemDef.GetActorDataSkill();

            if (dataSkill != null)
            {
                if (itemDef.m_showTargettingInfoInTooltip)
                {
                    // Rank info is requested for 4 positions. When the call returns false, the
                    // rank line is skipped entirely.
                    if (SkillDescription.TryGetRankInfo(dataSkill, 4, out bool _, out bool[] ranks, out bool[] allyTargets, out bool[] _))
                    {
                        // The flag stays true only if every launch rank and every ally target is
                        // set. In that case the rank line is omitted because it would mark every
                        // slot.
                        bool allInFront = true;

                        foreach (bool inFront in ranks)
                        {
                            if (!inFront)
                            {
                                allInFront = false;
                                break;
                            }
                        }

                        foreach (bool targeted in allyTargets)
                        {
                            if (!targeted)
                            {
                                allInFront = false;
                                break;
                            }
                        }

                        if (!allInFront)
                        {
                            string rankString = string.Empty;

                            // Launch ranks are drawn from the last index down to 0, then a space,
                            // then ally targets from index 0 up. Example: ranks [true, false] and
                            // targets [false, true] give empty, launch, space, empty, target.
                            for (int i = ranks.Length - 1; i >= 0; i--)
                            {
                                if (ranks[i])
                                {
                                    rankString += Localization.Instance.GetString("skill_rank_position_launch");
                                }
                                else
                                {
                                    rankString += Localization.Instance.GetString("skill_rank_position_empty");
                                }
                            }

                            rankString += " ";

                            for (int i = 0; i < allyTargets.Length; i++)
                            {
                                if (allyTargets[i])
                                {
                                    rankString += Localization.Instance.GetString("skill_rank_position_target");
                                }
                                else
                                {
                                    rankString += Localization.Instance.GetString("skill_rank_position_empty");
                                }
                            }

                            if (sb.Length > 0)
                            {
                                sb.AppendLine();
                            }

                            sb.Append(rankString);
                        }
                    }
                }

                ActorDataStats skillStats = dataSkill.GetDataContainerSum<ActorDataStats>();

                if (skillStats != null)
                {
                    float statTotal = skillStats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE);
                    
                    // The damage and crit line is built only for skills whose summed stats deal
                    // positive health damage.
                    if (statTotal > 0)
                    {
                        string damageCritString = SkillDescription.GetDamageCritString(dataSkill);

                        if (!string.IsNullOrEmpty(damageCritString))
                        {
                            if (sb.Length > 0)
                            {
                                sb.AppendLine();
                            }

                            sb.Append(damageCritString);
                        }
                    }
                }

                string allAnyString = string.Empty;

                if (dataSkill.AllConditionDefinitions.Count > 0)
                {
                    allAnyString = ConditionDescription.GetAllConditionStrings(dataSkill.AllConditionDefinitions, false, null);
                }

                // When the skill has any-conditions, this assignment replaces the all-conditions
                // text computed above rather than adding to it.
                if (dataSkill.AnyConditionDefinitions.Count > 0)
                {
                    allAnyString = ConditionDescription.GetAnyConditionStrings(dataSkill.AnyConditionDefinitions, false, null);
                }

                if (!string.IsNullOrEmpty(allAnyString))
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(allAnyString);
                }                
            }

            DataExternalBuffs data = itemDef.GetDataExternalBuffs();

            if (data != null)
            {
                string dataString = BuffDescription.GetDescription(data.GetBuffs(), false);

                if (!string.IsNullOrEmpty(dataString))
                {
                    dataString = Localization.Instance.GetSubstitutedText(DESC_PREFIX + dataString + COLOR_SUFFIX);

                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(dataString);
                }
            }

            // Effects are copied into a new list, so the food sort reorders only the copy and
            // never the definition's own list.
            ProcessEffectsList(new List<SourceDefinition<EffectDefinition>>(itemDef.GetEffects()));

            // The four effect groups are written in this order: plain, apply-limited, combination,
            // combination apply-limited. Later groups are deduplicated against text from earlier
            // ones.
            List<SourceDefinition<EffectDefinition>> limitedEffectsList = new List<SourceDefinition<EffectDefinition>>(itemDef.GetApplyLimitEffects());

            if (limitedEffectsList?.Count > 0)
            {
                ProcessLimitedEffectsList(limitedEffectsList);
            }

            List<SourceDefinition<EffectDefinition>> effectCombinationsList = new List<SourceDefinition<EffectDefinition>>(itemDef.GetCombinationEffects());

            if (effectCombinationsList?.Count > 0)
            {
                ProcessEffectsList(effectCombinationsList);
            }

            List<SourceDefinition<EffectDefinition>> effectCombinationApplyLimitsList = new List<SourceDefinition<EffectDefinition>>(itemDef.GetCombinationApplyLimitEffects());

            if (effectCombinationApplyLimitsList?.Count > 0)
            {
                ProcessLimitedEffectsList(effectCombinationApplyLimitsList);
            }

            ActorDataEffects dataEffects = itemDef.GetActorDataSkillEffects();

            if (dataEffects != null)
            {
                // Skill effect descriptions are appended only when non-empty, through the shared
                // helper.
                AddActorDataEffectsToStringBuilder(sb, dataEffects);
            }

            RunDataStats runDataStats = itemDef.GetRunDataStats();

            // Stat lines can be hidden with the definition's flag. The score penalty line near the
            // end is still written regardless.
            if (runDataStats != null && !itemDef.m_hideRunDataStats)
            {
                BuffDescription.GetItemStatContainerStrings(sb, runDataStats.StatContainer);
            }

            // The blocker scan runs only when the item is listed in the global item block library
            // and the caller allows it.
            if (showBlockedItems && ListUtils.Contains(LibraryItemBlock.LibraryItemBlockInstance.AllItemIds, itemDef.m_id))
            {
                CampaignBhv campaignBhv = SingletonMonoBehaviour<CampaignBhv>.Instance;

                if (campaignBhv.Roster != null)
                {
                    string blockedByLabel = string.Empty;

                    int numberOfBlockers = 0;

                    // Walks every quirk of every party actor and collects the names of quirks
                    // whose block definition lists this item id.
                    foreach (ActorInstance party in campaignBhv.Roster.GetPartyActors())
                    {
                        int count = party.QuirkContainer.GetNumberOfInstances();

                        for (int i = 0; i < count; i++)
                        {
                            QuirkDefinition quirkDef = party.QuirkContainer.GetDefinitionAtIndex(i);

                            if (quirkDef.ItemBlockDefinition != null)
                            {
                                if (quirkDef.ItemBlockDefinition.m_ItemIds.Contains(itemDef.m_id))
                                {
                                    string blamedQuirk = QuirkDescription.GetNameString(quirkDef, party);

                                    // Quirk names already in the label are skipped, so a quirk
                                    // shared by two heroes is named once.
                                    if (!blockedByLabel.Contains(blamedQuirk))
                                    {
                                        numberOfBlockers++;

                                        if (string.IsNullOrEmpty(blockedByLabel))
                                        {
                                            blockedByLabel = Localization.Instance.GetString("blocked_by_label");
                                        }
                                        else
                                        {
                                            // A line break goes before every third name. Blockers
                                            // 1, 2 and 3 produce "label Q1, Q2,\nQ3", and the next
                                            // break comes before Q6.
                                            if (numberOfBlockers >= 3 && numberOfBlockers % 3 == 0)
                                            {
                                                blockedByLabel += ",\n";
                                            }
                                            else
                                            {
                                                blockedByLabel += ", ";
                                            }
                                        }

                                        blockedByLabel += blamedQuirk;
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(blockedByLabel))
                    {
                        blockedByLabel += "</i></color>";

                        // This section always begins with a line break, without the non-empty
                        // check used elsewhere.
                        sb.AppendLine();
                        sb.Append(blockedByLabel);
                    }
                }
            }

            string flavorText = GetFlavorText(itemDef);

            if (!string.IsNullOrEmpty(flavorText))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                flavorText = Localization.Instance.GetSubstitutedText(flavorText);
                sb.Append(flavorText);
            }

            // The score penalty description is written straight into the builder by
            // BuffDescription, after the flavor text.
            if (runDataStats != null)
            {
                BuffDescription.GetItemScorePenaltyMultiplierDescription(sb, runDataStats.StatContainer);
            }

            if (itemDef.DataNodeReplacements != null)
            {
                // Each visible node replacement adds one line built from the localized road
                // indicator names of its from and to node types.
                foreach (NodeReplacementDefinition nodeReplacement in itemDef.DataNodeReplacements.NodeReplacements)
                {
                    if (!nodeReplacement.m_IsVisible)
                    {
                        continue;
                    }

                    NodeType fromNodeType = nodeReplacement.m_FromNodeType;
                    NodeType toNodeType = nodeReplacement.m_ToNodeType;

                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(string.Format(Localization.Instance.GetString("item_data_node_replacement_desc_label"),
                        Localization.Instance.GetString(fromNodeType.m_roadIndicatorNameKey),
                        Localization.Instance.GetString(toNodeType.m_roadIndicatorNameKey)));
                }
            }

            if (durationAmount > 0)
            {
                // The duration text comes from the definition's duration type and the given
                // amount, inside a localized label.
                string durationString = string.Format(Localization.Instance.GetString("duration_display_type_inn_item_label"), DurationDescription.GetDurationText(itemDef.m_DurationType, durationAmount));

                if (!StringUtils.IsNullOrEmpty(durationString))
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(durationString);
                }
            }

            // The split-equip hint appears only on the character sheet, for combat items stacked
            // above one, while a controller is the active input device.
            if (SingletonMonoBehaviour<CommonUiBhv>.HasInstance() && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetActive)
            {
                if (ItemType.COMBAT == itemDef.m_type && qty > 1 && SingletonMonoBehaviour<Code.Inputs.InputSystemBhv>.HasInstance() && SingletonMonoBehaviour<Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice == Code.Inputs.InputSystemBhv.InputDevice.CONTROLLER)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    string splitItemString = DISCARD_PREFIX + Localization.Instance.GetString("gamepad_item_split_equip") + COLOR_SUFFIX + SIZE_SUFFIX;
                    sb.Append(Localization.Instance.GetSubstitutedText(splitItemString));
                }
            }

            // The discard hint uses the small discard style, so both the color and size suffixes
            // close it.
            if (showDiscard)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                string discardString = GetDiscardText();
                discardString = Localization.Instance.GetSubstitutedText(DISCARD_PREFIX + discardString + COLOR_SUFFIX + SIZE_SUFFIX);

                sb.Append(discardString);
            }

            // The debug section is controlled by an editor preference. It lists condition ids,
            // flags, effect ids with apply limits, max quantity, target count and usage contexts.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                bool isFirst = true;

                foreach ( ConditionDefinition condition in itemDef.GetConditions())
                {
                    if (isFirst)
                    {
                        sb.Append("Condition: " + condition.m_Id);
                        isFirst = false;
                    }
                    else
                    {
                        sb.Append(" & " + condition.m_Id);
                    }
                }

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(string.Format("Buyable? {0}", itemDef.IsBuyable()));

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(string.Format("Sellable? {0}", itemDef.IsSellable()));

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(string.Format("Consumable? {0}", itemDef.m_isConsumable));

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(string.Format("Combinable? {0}", itemDef.m_combinable));

                AppendEffects("Effect", itemDef.GetEffects(), 0);
                AppendEffects("Apply LimitEffect", itemDef.GetApplyLimitEffects(), itemDef.m_effectApplyLimit);

                AppendEffects("Combination Effect", itemDef.GetCombinationEffects(), 0);
                AppendEffects("Combination Apply LimitEffect", itemDef.GetCombinationApplyLimitEffects(), itemDef.m_combinationEffectApplyLimit);

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                // Like GetTitleAndType, this needs the RunBhv singleton to compute the max
                // quantity.
                RunBhv runBhv = SingletonMonoBehaviour<RunBhv>.Instance;
                sb.Append(string.Format("Max qty: {0}", runBhv.GetItemCalculatedMaxQty(itemDef)));

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                // This prints the raw m_numberOfTargets field, while the targets line above uses
                // GetNumberOfTargets().
                sb.Append(string.Format("Number of targets: {0}", itemDef.m_numberOfTargets));

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(string.Format("Used in inn? {0}", itemDef.m_usedInInn));

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(string.Format("Used in combat? {0}", itemDef.m_usedInCombat));

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(string.Format("Used in driving? {0}", itemDef.m_usedInDriving));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends the actor data effects text on a new line when it is non-empty. Empty text
        /// leaves the builder unchanged.
        /// </summary>
        static void AddActorDataEffectsToStringBuilder(StringBuilder sb, ActorDataEffects actorDataEffects)
        {
            string actorDataEffectString = ActorDataEffectDescription.GetDescription(actorDataEffects, null, false);

            if (!string.IsNullOrEmpty(actorDataEffectString))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(actorDataEffectString);
            }
        }

        /// <summary>
        /// Appends one buff's description in the effect-line color, starting a new line when the
        /// builder already has content.
        /// </summary>
        static void AddBuffToStringBuilder(StringBuilder sb, BuffDefinition buff)
        {
            string buffDescription = BuffDescription.GetDescription(buff, true);

            buffDescription = Localization.Instance.GetSubstitutedText(DESC_PREFIX + buffDescription + COLOR_SUFFIX);

            if (sb.Length > 0)
            {
                sb.AppendLine();
            }

            sb.Append(buffDescription);
        }

        /// <summary>
        /// Builds a set bonus tooltip: a set-bonus heading, then optional effect and external buff
        /// lines, each wrapped in the effect color.
        /// </summary>
        public static string GetTrinketSetDescription(TrinketSetDefinition trinketSet)
        {
            StringBuilder tooltipSb = new StringBuilder();
            // Only the prefix is substituted here. The heading text is appended as returned by
            // GetString and stays inside the open set-bonus color.
            tooltipSb.Append(Localization.Instance.GetSubstitutedText(TRINKET_SET_PREFIX) + Localization.Instance.GetString("trinket_set_bonus_label"));

            ActorDataEffects actorDataEffects = trinketSet.ActorDataEffects;

            if (actorDataEffects != null)
            {
                string effectDescription = ActorDataEffectDescription.GetDescription(actorDataEffects, null, true);

                if (!string.IsNullOrEmpty(effectDescription))
                {
                    tooltipSb.AppendLine();
                    tooltipSb.Append(Localization.Instance.GetSubstitutedText(DESC_PREFIX + effectDescription + COLOR_SUFFIX));
                }
            }


            DataExternalBuffs dataExternalBuffs = trinketSet.DataExternalBuffs;

            if (dataExternalBuffs != null)
            {
                string effectDescription = BuffDescription.GetDataExternalBuffsDescription(dataExternalBuffs);

                if (!string.IsNullOrEmpty(effectDescription))
                {
                    tooltipSb.AppendLine();
                    tooltipSb.Append(Localization.Instance.GetSubstitutedText(DESC_PREFIX + effectDescription + COLOR_SUFFIX));
                }
            }

            // Closes the set-bonus color opened by TRINKET_SET_PREFIX on the first line.
            tooltipSb.Append(Localization.Instance.GetSubstitutedText(COLOR_SUFFIX));

            return tooltipSb.ToString();
        }
    }
}
