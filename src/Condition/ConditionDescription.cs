/*
 * Builds localized text that describes condition definitions for effect and skill tooltips.
 * GetConditionString is the core: it builds a localization key from the condition's type, the
 * skill-or-effect flag and the inverse flag, adds special-case suffixes, then fills the template
 * with a subject name, a comparison symbol, the number and the effect text. The list helpers call
 * it once per condition. One joins the results with line breaks; the combined variant chains
 * visible conditions with an "and" or "or" label so that only the last one carries the effect
 * text. Some branches also add icon descriptions to the shared EffectDescription.s_StoredIconDescs
 * list, but only while EffectDescription.s_StoreIconDescs is set.
 */
using System.Collections.Generic;
using Assets.Code.Effect;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Condition
{
    /// <summary>
    /// Stateless helpers that only read condition data and localization, apart from the
    /// icon-description list that the DOT_TAG_AMOUNT and TOKEN_AMOUNT branches can add to.
    /// </summary>
    public static class ConditionDescription
    {
        /// <summary>
        /// Maps a comparison kind to the symbol placed before the number in a template. EQUAL, BOOL
        /// and PARAMETER all read as "= ". The relational symbols carry a trailing space, but
        /// MULTIPLE yields a bare "x", so the number follows it directly. An unknown value logs an
        /// error and yields "?" rather than throwing, so the tooltip still renders.
        /// </summary>
        static string GetComparisonString(ConditionNumberType type)
        {
            switch (type)
            {
                case ConditionNumberType.EQUAL:
                case ConditionNumberType.BOOL:
                case ConditionNumberType.PARAMETER: return "= ";

                case ConditionNumberType.GREATER_THAN: return "> ";
                case ConditionNumberType.GREATER_THAN_OR_EQUAL: return ">= ";
                case ConditionNumberType.LESS_THAN: return "< ";
                case ConditionNumberType.LESS_THAN_OR_EQUAL: return "<= ";
                case ConditionNumberType.MULTIPLE: return "x";

                default:
                    Debug.LogError("Unrecognized ConditionNumberType \"" + type + "\".");
                    return "?";
            }
        }

        /// <summary>
        /// Builds the key from the enum name in lower case, so TARGET looks up
        /// "effect_tooltip_actor_type_target". A new ConditionActorType member therefore needs a
        /// matching localization entry.
        /// </summary>
        static string GetActorTypeString(ConditionActorType type)
        {
            return Localization.Instance.GetString("effect_tooltip_actor_type_" + type.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// True when the condition means "at least one": either greater than 0 or greater than or
        /// equal to 1. It uses exact float equality, so a number such as 0.5 with GREATER_THAN does
        /// not count and falls through to the generic comparison text.
        /// </summary>
        static bool IsCheckingAmountNonZero(IConditionDefinition condition)
        {
            return condition.ConditionNumberType == ConditionNumberType.GREATER_THAN && condition.ConditionNumber == 0.0f
                || condition.ConditionNumberType == ConditionNumberType.GREATER_THAN_OR_EQUAL && condition.ConditionNumber == 1.0f;
        }

        /// <summary>
        /// True for exactly one, or for MULTIPLE with a step of 1 ("every 1"). The token branch
        /// uses this to reuse the "has any" wording for those cases.
        /// </summary>
        static bool IsCheckingAmountOne(IConditionDefinition condition)
        {
            return (condition.ConditionNumberType == ConditionNumberType.EQUAL || condition.ConditionNumberType == ConditionNumberType.MULTIPLE) && condition.ConditionNumber == 1.0f;
        }

        /// <summary>
        /// Only EQUAL 0 counts as "has none"; LESS_THAN 1 and similar forms are not recognized and
        /// use the generic comparison text.
        /// </summary>
        static bool IsCheckingAmountZero(IConditionDefinition condition)
        {
            return condition.ConditionNumberType == ConditionNumberType.EQUAL && condition.ConditionNumber == 0.0f;
        }

        /// <summary>
        /// Describes each condition independently with the same effect text and joins the results
        /// with newlines. A newline is added only once the text built so far is non-empty, so there
        /// is no leading separator. Invisible conditions contribute effectStr unchanged, which adds
        /// nothing when effectStr is null.
        /// </summary>
        public static string GetConditionStrings(IReadOnlyList<ConditionDefinition> conditions, bool isSkillCondition, string effectStr = null)
        {
            var desc = string.Empty;
            foreach (var condition in conditions)
            {
                if (!StringUtils.IsNullOrEmpty(desc)) { desc += "\n"; }
                desc += GetConditionString(isSkillCondition, condition, effectStr);
            }
            return desc;
        }

        /// <summary>
        /// Chains the visible conditions into one sentence. Each visible condition except the last
        /// gets seperatorString in the slot where its template would place the effect text, so the
        /// separator joins it to the next condition. Only the last visible condition receives
        /// effectString. Invisible conditions are skipped entirely rather than passed through.
        /// </summary>
        public static string GetCombinedConditionStrings(IReadOnlyList<ConditionDefinition> conditions, bool isSkillConditions, string seperatorString, string effectString = null)
        {
            var desc = string.Empty;

            int count = conditions.Count;
            for (int i = 0; i < count; ++i)
            {
                var condition = conditions[i];
                if (condition.IsVisible)
                {
                    // Looks ahead for any later visible, non-null condition. With visible A,
                    // invisible B and visible C, A is not last but C is, so C alone carries the
                    // effect text.
                    bool isLast = true;
                    for (int j = i + 1; j < count; ++j)
                    {
                        var otherCondition = conditions[j];
                        if (otherCondition != null && otherCondition.IsVisible)
                        {
                            isLast = false;
                            break;
                        }
                    }

                    var overrideEffectStr = isLast ? effectString : seperatorString;
                    desc += GetConditionString(isSkillConditions, condition, overrideEffectStr);
                    // After each non-last piece, the first ':' anywhere in the whole accumulated
                    // text is removed, not just in the new piece. With three visible pieces that
                    // each contain one colon, the first two colons are removed in turn and only
                    // the last piece keeps its colon. The colon before the effect text therefore
                    // appears once, at the end of the chain.
                    if (!isLast)
                    {
                        int index = StringUtils.FindFirstIndex(desc, ':');
                        if (index >= 0) { desc = desc.Remove(index, 1); }
                    }
                }
            }

            return desc;
        }

        /// <summary>
        /// Joins visible conditions with the localized "and_spaced_label", meaning every condition
        /// must hold.
        /// </summary>
        public static string GetAllConditionStrings(IReadOnlyList<ConditionDefinition> conditions, bool isSkillCondition, string effectStr = null)
        {
            return GetCombinedConditionStrings(conditions, isSkillCondition, Localization.Instance.GetString("and_spaced_label"), effectStr);
        }

        /// <summary>
        /// Same chaining as GetAllConditionStrings, but with "or_spaced_label" between conditions,
        /// meaning any condition may hold.
        /// </summary>
        public static string GetAnyConditionStrings(IReadOnlyList<ConditionDefinition> conditions, bool isSkillCondition, string effectStr = null)
        {
            return GetCombinedConditionStrings(conditions, isSkillCondition, Localization.Instance.GetString("or_spaced_label"), effectStr);
        }

        /// <summary>
        /// Returns the text for one condition. isSkillCondition selects the
        /// "effect_tooltip_skill_condition_" key family, whose templates mostly take the actor type
        /// as {0} and no effect text. Effect templates instead take effectStr as the last argument.
        /// Invisible conditions return effectStr untouched, so callers still get the effect
        /// wording. A type with no branch logs an error and returns an empty string.
        /// </summary>
        public static string GetConditionString(bool isSkillCondition, IConditionDefinition condition, string effectStr = null)
        {
            if (!condition.IsVisible) { return effectStr; }

            // Override
            var overrideSubjectStr = Localization.Instance.TryGetString("effect_condition_" + condition.Id + "_override");
            // A per-condition override keyed by Id takes priority over all type-based logic. It is
            // formatted with effectStr as its only argument ({0}), so an override template cannot
            // show the number or subject unless it has them written in.
            if (!string.IsNullOrEmpty(overrideSubjectStr))
            {
                return string.Format(overrideSubjectStr, effectStr);
            }

            var desc = string.Empty;
            // Key example: TOKEN_AMOUNT, not a skill, inverse gives
            // "effect_tooltip_condition_token_amount_inverse". Suffixes added later by the
            // branches go after "_inverse", for example "..._inverse_nonzero".
            var typeStr = condition.ConditionType.ToString().ToLowerInvariant();
            var locStr = string.Empty;
            if (isSkillCondition) { locStr = "effect_tooltip_skill_condition_" + typeStr; }
            else { locStr = "effect_tooltip_condition_" + typeStr; }
            if (condition.IsInverse) { locStr += "_inverse"; }

            // ALWAYS has no subject or number; its template only wraps the effect text.
            if (condition.ConditionType == ConditionType.ALWAYS)
            {
                desc = string.Format(Localization.Instance.GetString(locStr), effectStr);
            }
            else if (condition.ConditionType == ConditionType.RUN_VALUE || condition.ConditionType == ConditionType.RUN_VALUE_PERCENT)
            {
                // Arguments are {0} run value name, {1} comparison symbol, {2} number, {3} effect.
                // Only RUN_VALUE_PERCENT passes the number through Percent01ToInteger; RUN_VALUE
                // shows the stored number as is.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("run_value_" + condition.ConditionString),
                    GetComparisonString(condition.ConditionNumberType),
                    condition.ConditionType == ConditionType.RUN_VALUE_PERCENT ? MathUtils.Percent01ToInteger(condition.ConditionNumber) : condition.ConditionNumber,
                    effectStr);
            }
            else if (condition.ConditionType == ConditionType.DOT_TAG_AMOUNT)
            {
                // While icon descriptions are being collected, the dot's name and unglyphed name
                // are recorded as one combined string. It is inserted at the front, and only if
                // not already present, so repeated conditions on the same dot do not duplicate the
                // entry.
                if (EffectDescription.s_StoreIconDescs)
                {
                    var iconDesc = Dot.DotDescription.GetName(condition.ConditionString) + Dot.DotDescription.GetUnglyphedName(condition.ConditionString);
                    if (!EffectDescription.s_StoredIconDescs.Contains(iconDesc))
                    {
                        EffectDescription.s_StoredIconDescs.Insert(0, iconDesc);
                    }
                }

                // Three wordings: "has any" (_nonzero), "has none" (_zero), and a generic
                // comparison that shows the symbol and number.
                if (IsCheckingAmountNonZero(condition))
                {
                    locStr += "_nonzero";
                    if (isSkillCondition)
                    {
                        desc = string.Format(Localization.Instance.GetString(locStr),
                            GetActorTypeString(condition.ConditionActorType),
                            Localization.Instance.GetString("dot_" + condition.ConditionString));
                    }
                    else if (condition.ConditionActorType == ConditionActorType.TARGET)
                    {
                        locStr += "_target";
                        desc = string.Format(Localization.Instance.GetString(locStr),
                            GetActorTypeString(condition.ConditionActorType),
                            Localization.Instance.GetString("dot_" + condition.ConditionString),
                            effectStr);
                    }
                    else
                    {
                        desc = string.Format(Localization.Instance.GetString(locStr),
                            Localization.Instance.GetString("dot_" + condition.ConditionString),
                            effectStr);
                    }
                }
                else if (IsCheckingAmountZero(condition))
                {
                    locStr += "_zero";
                    if (isSkillCondition)
                    {
                        desc = string.Format(Localization.Instance.GetString(locStr),
                            GetActorTypeString(condition.ConditionActorType),
                            Localization.Instance.GetString("dot_" + condition.ConditionString));
                    }
                    else
                    {
                        desc = string.Format(Localization.Instance.GetString(locStr),
                            Localization.Instance.GetString("dot_" + condition.ConditionString),
                            effectStr);
                    }
                }
                else if (isSkillCondition)
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetActorTypeString(condition.ConditionActorType),
                        Localization.Instance.GetString("dot_" + condition.ConditionString),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber);
                }
                else
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString("dot_" + condition.ConditionString),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.HEALTH_PERCENT)
            {
                // Both variants pass the number through Percent01ToInteger. The skill template
                // puts the actor first; the effect template ends with effectStr.
                if (isSkillCondition)
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetActorTypeString(condition.ConditionActorType),
                        GetComparisonString(condition.ConditionNumberType),
                        MathUtils.Percent01ToInteger(condition.ConditionNumber));
                }
                else
                {
                    // A PARTY actor switches to the "_party" template; every other actor type uses
                    // the same unsuffixed template.
                    if (condition.ConditionActorType == ConditionActorType.PARTY) { locStr += "_party"; }
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetComparisonString(condition.ConditionNumberType),
                        MathUtils.Percent01ToInteger(condition.ConditionNumber),
                        effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.CLASS)
            {
                // ConditionString is used directly as the localization key for the class name,
                // with no prefix added.
                desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString(condition.ConditionString),
                        effectStr);
            }
            else if (condition.ConditionType == ConditionType.SIZE)
            {
                // Only the raw number and the effect text are passed; no comparison symbol is
                // shown for SIZE.
                desc = string.Format(Localization.Instance.GetString(locStr), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.KILLED_CLASS_AMOUNT)
            {
                // The class name key is ConditionString itself, as in the CLASS branch, followed
                // by {1} symbol, {2} number and {3} effect.
                desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString(condition.ConditionString),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.ARENA_MODIFIER)
            {
                desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString("arena_modifier_" + condition.ConditionString),
                        effectStr);
            }
            else if (condition.ConditionType == ConditionType.TAG)
            {
                // For skills, EQUAL 0 means the actor must lack the tag, so the "tag_not_" label
                // is used instead of negating the template.
                var tagStr = "tag_" + condition.ConditionString;
                if (isSkillCondition)
                {
                    if (condition.ConditionNumberType == ConditionNumberType.EQUAL && condition.ConditionNumber == 0)
                    {
                        tagStr = "tag_not_" + condition.ConditionString;
                    }
                    var locTag = Localization.Instance.GetString(tagStr);

                    desc = string.Format(Localization.Instance.GetString(locStr), GetActorTypeString(condition.ConditionActorType), locTag);
                }
                else
                {
                    var locTag = Localization.Instance.GetString(tagStr);

                    // These specific tag names are wrapped in the "battling_against_label"
                    // template before insertion. Other tags are inserted as their plain localized
                    // label.
                    if (condition.ConditionString == "animal" ||
                        condition.ConditionString == "cadaver" ||
                        condition.ConditionString == "cosmic" ||
                        condition.ConditionString == "fanatic" ||
                        condition.ConditionString == "coastal" ||
                        condition.ConditionString == "gaunt" ||
                        condition.ConditionString == "gentry" ||
                        condition.ConditionString == "pillager" ||
                        condition.ConditionString == "swine")
                    {
                        locTag = string.Format(Localization.Instance.GetString("battling_against_label"), locTag);
                    }

                    desc = string.Format(Localization.Instance.GetString(locStr), locTag, effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.TOKEN_AMOUNT || condition.ConditionType == ConditionType.TOKEN_TAG_AMOUNT)
            {
                // Icon descriptions are collected only for TOKEN_AMOUNT, since a TOKEN_TAG_AMOUNT
                // string names a tag rather than a single token. The same front-insert and
                // no-duplicate rule as the dot branch applies.
                if (EffectDescription.s_StoreIconDescs && condition.ConditionType == ConditionType.TOKEN_AMOUNT)
                {
                    var iconDesc = Token.TokenDescription.GetDescription(condition.ConditionString, true);
                    if (!EffectDescription.s_StoredIconDescs.Contains(iconDesc))
                    {
                        EffectDescription.s_StoredIconDescs.Insert(0, iconDesc);
                    }
                }

                // "Has any" covers > 0, >= 1, = 1 and MULTIPLE 1, so an exact count of one reads
                // the same as "at least one".
                if (IsCheckingAmountNonZero(condition) || IsCheckingAmountOne(condition))
                {
                    if (isSkillCondition)
                    {
                        locStr += "_nonzero";
                        desc = string.Format(Localization.Instance.GetString(locStr),
                            GetActorTypeString(condition.ConditionActorType),
                            Localization.Instance.GetString("token_" + condition.ConditionString));
                    }
                    else if (condition.ConditionNumberType == ConditionNumberType.MULTIPLE)
                    {
                        locStr += "_multiple";
                        desc = string.Format(Localization.Instance.GetString(locStr),
                            Localization.Instance.GetString("token_" + condition.ConditionString), effectStr);
                    }
                    else
                    {
                        // An optional actor-specific template is tried first, for example
                        // "..._nonzero_conditionactor", or "..._nonzero_conditionactor_monsters"
                        // for MONSTERS. If it is missing, or the actor is PERFORMER, the plain
                        // "_nonzero" template without an actor is used.
                        locStr += "_nonzero";
                        var locOverrideStr = locStr + "_conditionactor";
                        if (condition.ConditionActorType == ConditionActorType.MONSTERS) { locOverrideStr += "_monsters"; }
                        var locOverride = Localization.Instance.TryGetString(locOverrideStr);
                        // PERFORMER always uses the actor-less wording, even when an override key
                        // exists.
                        if (string.IsNullOrEmpty(locOverride) || condition.ConditionActorType == ConditionActorType.PERFORMER)
                        {
                            desc = string.Format(Localization.Instance.GetString(locStr),
                                Localization.Instance.GetString("token_" + condition.ConditionString),
                                effectStr);
                        }
                        else
                        {
                            // The override template takes {0} actor type, {1} token name, {2}
                            // effect.
                            desc = string.Format(locOverride,
                                GetActorTypeString(condition.ConditionActorType),
                                Localization.Instance.GetString("token_" + condition.ConditionString),
                                effectStr);
                        }
                    }
                }
                else if (IsCheckingAmountZero(condition))
                {
                    locStr += "_zero";
                    if (isSkillCondition)
                    {
                        desc = string.Format(Localization.Instance.GetString(locStr),
                            GetActorTypeString(condition.ConditionActorType),
                            Localization.Instance.GetString("token_" + condition.ConditionString));
                    }
                    else
                    {
                        var locOverrideStr = locStr + "_conditionactor";
                        if (condition.ConditionActorType == ConditionActorType.MONSTERS) { locOverrideStr += "_monsters"; }
                        var locOverride = Localization.Instance.TryGetString(locOverrideStr);
                        if (string.IsNullOrEmpty(locOverride) || condition.ConditionActorType == ConditionActorType.PERFORMER)
                        {
                            desc = string.Format(Localization.Instance.GetString(locStr),
                                Localization.Instance.GetString("token_" + condition.ConditionString),
                                effectStr);
                        }
                        else
                        {
                            desc = string.Format(locOverride,
                                GetActorTypeString(condition.ConditionActorType),
                                Localization.Instance.GetString("token_" + condition.ConditionString),
                                effectStr);
                        }
                    }
                }
                else if (isSkillCondition)
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetActorTypeString(condition.ConditionActorType),
                        Localization.Instance.GetString("token_" + condition.ConditionString),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber);
                }
                else
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString("token_" + condition.ConditionString),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.STRESS)
            {
                // The skill template shows the number through Percent01ToInteger. The effect
                // template below shows STRESS numbers as stored.
                if (isSkillCondition)
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetActorTypeString(condition.ConditionActorType),
                        GetComparisonString(condition.ConditionNumberType),
                        MathUtils.Percent01ToInteger(condition.ConditionNumber));
                }
                else if (condition.ConditionNumberType == ConditionNumberType.MULTIPLE)
                {
                    locStr += "_multiple";
                    desc = string.Format(Localization.Instance.GetString(locStr), effectStr);
                }
                else
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.STRESS_PERCENT)
            {
                // Unlike STRESS, both the skill and effect templates convert the number with
                // Percent01ToInteger.
                if (isSkillCondition)
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetActorTypeString(condition.ConditionActorType),
                        GetComparisonString(condition.ConditionNumberType),
                        MathUtils.Percent01ToInteger(condition.ConditionNumber));
                }
                else if (condition.ConditionNumberType == ConditionNumberType.MULTIPLE)
                {
                    locStr += "_multiple";
                    desc = string.Format(Localization.Instance.GetString(locStr), effectStr);
                }
                else
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetComparisonString(condition.ConditionNumberType), MathUtils.Percent01ToInteger(condition.ConditionNumber), effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.BUFF_TAG_AMOUNT)
            {
                // The buff tag label comes from "buff_" plus ConditionString, followed by the
                // symbol and the raw number.
                if (isSkillCondition)
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetActorTypeString(condition.ConditionActorType),
                        Localization.Instance.GetString("buff_" + condition.ConditionString),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber);
                }
                else
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString("buff_" + condition.ConditionString),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.RANK)
            {
                // Ranks are shown one higher than stored: a stored 0 is shown as 1 and a stored 3
                // as 4, with the comparison symbol unchanged.
                if (isSkillCondition)
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetActorTypeString(condition.ConditionActorType),
                        GetComparisonString(condition.ConditionNumberType),
                        condition.ConditionNumber + 1);
                }
                else
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetComparisonString(condition.ConditionNumberType),
                        condition.ConditionNumber + 1,
                        effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.BOSS)
            {
                // Boss names come from the "boss_name_" key family.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("boss_name_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.BIOME || condition.ConditionType == ConditionType.BIOME_SUB_TYPE)
            {
                // BIOME and BIOME_SUB_TYPE share one lookup, so a sub-type name must also exist
                // under "biome_name_".
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("biome_name_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.NODE)
            {
                // The node key is ConditionString in lower case with "_title" appended, so "Shop"
                // looks up "shop_title".
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString(condition.ConditionString.ToLowerInvariant() + "_title"), effectStr);
            }
            else if (condition.ConditionType == ConditionType.ROSTER_STATUS_AMOUNT)
            {
                // Only the status name and effect are shown; no number or comparison symbol
                // reaches the template.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("roster_status_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.BIOME_COUNT || condition.ConditionType == ConditionType.ROUND || condition.ConditionType == ConditionType.DOOM_RESET_COUNT)
            {
                // BIOME_COUNT, ROUND and DOOM_RESET_COUNT share their wording rules: MULTIPLE uses
                // a "_multiple" template with effect text only, and anything else shows symbol and
                // number.
                if (condition.ConditionNumberType == ConditionNumberType.MULTIPLE)
                {
                    locStr += "_multiple";
                    desc = string.Format(Localization.Instance.GetString(locStr), effectStr);
                }
                else
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.ITEM_AMOUNT)
            {
                // Item names come from "item_name_". Arguments are {0} name, {1} symbol, {2}
                // number, {3} effect.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("item_name_" + condition.ConditionString),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.ITEM_TAG_AMOUNT)
            {
                // MULTIPLE with a step of 2 or more switches to the "_greater_equal_two" template.
                // A step of 1 keeps the base template, which still receives the "x" symbol and the
                // number.
                if (condition.ConditionNumberType == ConditionNumberType.MULTIPLE && condition.ConditionNumber >= 2)
                {
                    locStr += "_greater_equal_two";
                }
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("item_tag_" + condition.ConditionString),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.ITEM_TOTAL_PERCENT)
            {
                // The label key embeds the number as string.Format renders it, so 3 looks up
                // "item_total_percent_3". Each number used in data needs its own localization
                // entry.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString(string.Format("item_total_percent_{0}", condition.ConditionNumber)),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.SKILL)
            {
                // A per-skill template keyed as the base key plus "_" plus the skill id wins over
                // the generic one. It receives only the effect text, so it must name the skill
                // itself.
                var overrideStr = Localization.Instance.TryGetString(locStr + "_" + condition.ConditionString);
                if (string.IsNullOrEmpty(overrideStr))
                {
                    desc = string.Format(Localization.Instance.GetString(locStr),
                        Skill.SkillDescription.GetNameText(condition.ConditionString), effectStr);
                }
                else
                {
                    desc = string.Format(overrideStr, effectStr);
                }
            }
            else if (condition.ConditionType == ConditionType.SKILL_TAG)
            {
                // Skill tags use the "skill_tag_" key family. No number is involved.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("skill_tag_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.STATUS)
            {
                // Status names use the "status_" key family.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("status_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.RESIST)
            {
                // The resistance name is looked up under "actor_stat_type_resistance_" plus
                // ConditionString.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("actor_stat_type_resistance_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.RESIST_TAG)
            {
                // Resist tags have their own "resist_tag_" key family, separate from the
                // single-resistance names above.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("resist_tag_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.SKILL_USE_HISTORY_AMOUNT)
            {
                // Counts how often a named skill was used. Arguments are {0} skill name, {1}
                // symbol, {2} number, {3} effect.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("skill_name_" + condition.ConditionString),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.SKILL_USE_HISTORY_LAST)
            {
                // Only the skill name and effect are shown for the last-used check.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("skill_name_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.SKILL_RECEIVED_HISTORY_AMOUNT)
            {
                // Same argument layout as the use-count branch, but for skills received.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("skill_name_" + condition.ConditionString),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.SKILL_RECEIVED_HISTORY_LAST)
            {
                // Only the skill name and effect are shown for the last-received check.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("skill_name_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.TRINKET_EQUIPPED || condition.ConditionType == ConditionType.COMBAT_ITEM_EQUIPPED ||
                     condition.ConditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED)
            {
                // All three equipped-item checks name the item through "item_name_" and share one
                // argument layout.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("item_name_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.TRINKET_EQUIPPED_TAG || condition.ConditionType == ConditionType.COMBAT_ITEM_EQUIPPED_TAG ||
                     condition.ConditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_TAG || condition.ConditionType == ConditionType.ITEM_EQUIPPED_TAG ||
                     condition.ConditionType == ConditionType.ITEM_TAG)
            {
                // Any MULTIPLE comparison selects the "_multiple" template. The number itself is
                // never passed for these tag checks.
                if (condition.ConditionNumberType == ConditionNumberType.MULTIPLE)
                {
                    locStr += "_multiple";
                }
                desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString("item_tag_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.ACTOR_STAT_VALUE)
            {
                // '+' in the stat id becomes '_' to form the key, so "a+b" looks up
                // "actor_stat_type_a_b".
                var stat = condition.ConditionString.Replace('+', '_');
                desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString("actor_stat_type_" + stat),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.ACTOR_COUNT_VALUE)
            {
                // Actor-count names use "actor_count_type_" followed by the symbol and the raw
                // number.
                desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString("actor_count_type_" + condition.ConditionString),
                        GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.PARTY_CLASS)
            {
                // A null ConditionString is replaced by an empty key so that the lookup never gets
                // null.
                desc = string.Format(Localization.Instance.GetString(locStr),
                        Localization.Instance.GetString(condition.ConditionString ?? string.Empty),
                        effectStr);
            }
            else if (condition.ConditionType == ConditionType.FIRST_INITIATIVE || condition.ConditionType == ConditionType.LAST_INITIATIVE)
            {
                // Initiative checks have no subject; the template wraps only the effect text.
                desc = string.Format(Localization.Instance.GetString(locStr), effectStr);
            }
            else if (condition.ConditionType == ConditionType.QUIRK_TAG_AMOUNT)
            {
                // The quirk tag text comes from QuirkDescription.GetTagString rather than a direct
                // localization key.
                desc = string.Format(Localization.Instance.GetString(locStr), Quirk.QuirkDescription.GetTagString(condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.QUIRK)
            {
                // The quirk name comes from QuirkDescription.GetNameString, called with an empty
                // second argument.
                desc = string.Format(Localization.Instance.GetString(locStr), Quirk.QuirkDescription.GetNameString(condition.ConditionString, ""), effectStr);
            }
            else if (condition.ConditionType == ConditionType.PATH)
            {
                // The path id is resolved to an ActorDataPath through the library singleton, and
                // that element is passed to ActorPathDescription.GetNameString.
                desc = string.Format(Localization.Instance.GetString(locStr), Actor.ActorPathDescription.GetNameString(SingletonMonoBehaviour<Library.Library<string, Actor.ActorDataPath>>.Instance.GetLibraryElement(condition.ConditionString), "", true), effectStr);
            }
            else if (condition.ConditionType == ConditionType.PATH_TAG_AMOUNT)
            {
                // Uses the same path name lookup as PATH, then adds the symbol, number and effect.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Actor.ActorPathDescription.GetNameString(SingletonMonoBehaviour<Library.Library<string, Actor.ActorDataPath>>.Instance.GetLibraryElement(condition.ConditionString), "", true),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.BIOME_TYPICAL_COUNT)
            {
                // The biome name is followed by the comparison symbol and the raw count.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("biome_name_" + condition.ConditionString),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_GENERAL_AMOUNT ||
                     condition.ConditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_TROPHY_AMOUNT ||
                     condition.ConditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_PET_AMOUNT)
            {
                // These upgrade counts share the "biome_name_" lookup and the symbol-number-effect
                // layout of BIOME_TYPICAL_COUNT.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("biome_name_" + condition.ConditionString),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else if (condition.ConditionType == ConditionType.PROFILE_UNLOCK)
            {
                // ConditionString is the localization key itself, with null replaced by an empty
                // key.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString(condition.ConditionString ?? string.Empty), effectStr);
            }
            else if (condition.ConditionType == ConditionType.PROFILE_VALUE)
            {
                // The profile value name comes from "profile_value_", then {1} symbol, {2} number,
                // {3} effect.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("profile_value_" + condition.ConditionString),
                    GetComparisonString(condition.ConditionNumberType),
                    condition.ConditionType == ConditionType.RUN_VALUE_PERCENT ? MathUtils.Percent01ToInteger(condition.ConditionNumber) : condition.ConditionNumber,
                    effectStr);
            }
            else if (condition.ConditionType == ConditionType.ITEM)
            {
                // The item title comes from ItemDescription.GetTitle with 0 as its second
                // argument.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Item.ItemDescription.GetTitle(condition.ConditionString, 0), effectStr);
            }
            else if (condition.ConditionType == ConditionType.ROSTER_STATUS)
            {
                // ConditionString is inserted verbatim, unlike ROSTER_STATUS_AMOUNT, which
                // localizes it through "roster_status_".
                desc = string.Format(Localization.Instance.GetString(locStr),
                    condition.ConditionString, effectStr);
            }
            else if (condition.ConditionType == ConditionType.PROFILE_RUN_END_STREAK_VICTORY || condition.ConditionType == ConditionType.PROFILE_RUN_END_STREAK_FAILURE)
            {
                // Victory and failure streak checks only wrap the effect text; the streak length
                // is not shown.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    effectStr);
            }
            else if (condition.ConditionType == ConditionType.IN_RELATIONSHIP || condition.ConditionType == ConditionType.IN_RELATIONSHIP_TAG ||
                condition.ConditionType == ConditionType.RELATIONSHIP || condition.ConditionType == ConditionType.RELATIONSHIP_TAG)
            {
                // All four relationship checks use ConditionString directly as the localization
                // key, with null replaced by an empty key.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString(condition.ConditionString ?? string.Empty), effectStr);
            }
            else if (condition.ConditionType == ConditionType.OVERSTRESS || condition.ConditionType == ConditionType.OVERSTRESS_TAG)
            {
                // Overstress names use the "overstress_condition_" key family.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    Localization.Instance.GetString("overstress_condition_" + condition.ConditionString), effectStr);
            }
            else if (condition.ConditionType == ConditionType.INCOMPLETE_HERO_STORY_CHOICES_AMOUNT)
            {
                // No subject is shown; only the symbol, number and effect reach the template.
                desc = string.Format(Localization.Instance.GetString(locStr),
                    GetComparisonString(condition.ConditionNumberType), condition.ConditionNumber, effectStr);
            }
            else
            {
                // An unhandled type leaves desc empty after logging, so the caller gets an empty
                // string instead of an exception.
                Debug.LogError("Unrecognized ConditionType \"" + condition.ConditionType + "\".");
            }
            return desc;
        }

        /// <summary>
        /// Shows progress toward the condition's number as current value against target: {0} is the
        /// value computed from the input, {1} is ConditionNumber. With a current value of 2 and a
        /// ConditionNumber of 5, the label receives 2 and 5.
        /// </summary>
        public static string GetConditionProgressString(ConditionDefinition condition, ConditionCalculation.Input conditionCalculationInput)
        {
            var conditionValue = ConditionCalculation.GetConditionValue(condition, conditionCalculationInput);
            return string.Format(Localization.Instance.GetString("condition_progress_label"), conditionValue, condition.ConditionNumber);
        }
    }
}
