/*
 * Builds localized tooltip text for an actor's effects, either as a full description or as a
 * compact row of icons and names. GetDescription walks the effect types in enum index order. For
 * each type it either uses a per-skill localization override or passes the matching effect groups
 * to the group overload of AddDescriptionString, which in turn calls the per-effect overload for
 * each source effect and each matching trigger definition. Four values passed by ref through every
 * call let one effect's output depend on the one before it: comma joining, merged remove-all names
 * and shared condition text. GetTokensAndDotsFromActorDataSkill builds the icon form through
 * AddTokenAndDotsString. In both forms the PERFORMER_AFTER_TARGET and PERFORMER_PER_TARGET groups
 * are written only inside the PERFORMER pass.
 */
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Dot;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System.Collections.Generic;
using System.Text;

namespace Assets.Code.Actor
{
    public static class ActorDataEffectDescription
    {
        /// <summary>
        /// Rich-text color tags. Every use passes them through GetSubstitutedText first, so the
        /// brace placeholder is resolved at that point. The highlight prefix colors titles and
        /// highlighted descriptions. The target prefix is used only for titles of non-friendly
        /// skills on TARGET, TARGET_SELF and TARGET_TEAM.
        /// </summary>
        const string CONDITION_HIGHLIGHT_PREFIX = "<color=#{notable}>";
        const string CONDITION_TARGET_PREFIX = "<color=#{harmful}>";
        /// <summary>
        /// Closes either prefix, so every highlighted run is wrapped as prefix + text + suffix.
        /// </summary>
        const string CONDITION_HIGHLIGHT_SUFFIX = "</color>";

        /// <summary>
        /// Returns the concatenated text for all effect types, or an empty string when
        /// actorDataEffects is null and no override matched. With addLineOnEffect each effect
        /// starts on a new line; otherwise effects are joined inline with commas or spaces. Passing
        /// actorDataSkill enables the override lookups, friendly coloring and the "others" title.
        /// </summary>
        public static string GetDescription(ActorDataEffects actorDataEffects, ActorDataSkill actorDataSkill = null, bool addLineOnEffect = true)
        {
            StringBuilder sb = new StringBuilder();

            // Plain description of the last effect written in full. It is cleared whenever a new
            // generic title is written. The per-effect overload uses it to choose a comma
            // separator and to detect a repeated description that condition text can be inserted
            // into.
            string lastEffectDesc = string.Empty;
            // Set at the end of each visible effect. When the previous effect and the current one
            // both remove all of something, the current one appends only a name instead of a full
            // description.
            bool isPrevEffectRemoveAll = false;
            // Condition list of the last effect written in full, or null when that effect had
            // none. Lists are compared with the next effect's conditions by Id, element by
            // element.
            IReadOnlyList<ConditionDefinition> lastEffectConditions = null;
            // True when the current effect's condition Ids matched lastEffectConditions. Its
            // condition text is then left out and only the bare description is written.
            bool hasSameConditionsAsLastEffect = false;

            // Output order follows the CustomEnum index order, not the order of EffectGroups. Each
            // type is handled completely before the next index is examined.
            for (int effectTypeIndex = 0; effectTypeIndex < ActorDataEffectType.COUNT; effectTypeIndex++)
            {
                ActorDataEffectType skillEffectType = CustomEnum<ActorDataEffectType>.Cast(effectTypeIndex);

                // These two types are never visited on their own. Their groups are written inside
                // the PERFORMER pass below, so they always appear under or after performer text.
                if (skillEffectType == ActorDataEffectType.PERFORMER_AFTER_TARGET || skillEffectType == ActorDataEffectType.PERFORMER_PER_TARGET)
                {
                    continue;
                }

                if (actorDataSkill != null)
                {
                    // The key combines the skill Id and the effect type, for example
                    // effect_skill_{Id}_{type}_override. A non-empty result is appended as-is with
                    // no separator, and it replaces all generated text for this type, including
                    // its trigger descriptions.
                    string skillOverrideString = Singleton<Localization>.Instance.TryGetString(string.Format("effect_skill_{0}_{1}_override", actorDataSkill.Id, skillEffectType), false);
                    if (!string.IsNullOrEmpty(skillOverrideString))
                    {
                        sb.Append(skillOverrideString);
                        continue;
                    }
                }

                if (actorDataEffects != null)
                {
                    // Every group whose type equals the current type is described, so two groups
                    // of the same type produce two runs of output that share the ref state.
                    foreach (EffectGroup<ActorDataEffectType> effectGroup in actorDataEffects.EffectGroups)
                    {
                        if (effectGroup.m_EffectType == skillEffectType)
                        {
                            AddDescriptionString(skillEffectType, effectGroup.SourceEffects, actorDataEffects.ActorEffectTriggers, sb, effectGroup.ApplyLimit, addLineOnEffect, actorDataSkill, false, 
                                ref lastEffectDesc,
                                ref isPrevEffectRemoveAll,
                                ref lastEffectConditions,
                                ref hasSameConditionsAsLastEffect);
                        }

                        // During the PERFORMER pass each group is also checked for the two nested
                        // types. Nested groups are therefore written in their EffectGroups
                        // position relative to the PERFORMER groups.
                        if (skillEffectType == ActorDataEffectType.PERFORMER)
                        {
                            // Passed as titleAppended to the nested groups. When PERFORMER effects
                            // exist, the nested effects continue under the text already written
                            // instead of opening a title of their own. When none exist, they write
                            // their own title.
                            bool hasNoneOrCastOnAPerformerEffect = actorDataEffects.GetHasEffectsOfType(ActorDataEffectType.PERFORMER);
                            if (effectGroup.m_EffectType == ActorDataEffectType.PERFORMER_AFTER_TARGET)
                            {
                                AddDescriptionString(ActorDataEffectType.PERFORMER_AFTER_TARGET, effectGroup.SourceEffects, actorDataEffects.ActorEffectTriggers, sb, effectGroup.ApplyLimit, addLineOnEffect, actorDataSkill, hasNoneOrCastOnAPerformerEffect, 
                                    ref lastEffectDesc,
                                    ref isPrevEffectRemoveAll,
                                    ref lastEffectConditions,
                                    ref hasSameConditionsAsLastEffect);
                            }
                            if (effectGroup.m_EffectType == ActorDataEffectType.PERFORMER_PER_TARGET)
                            {
                                AddDescriptionString(ActorDataEffectType.PERFORMER_PER_TARGET, effectGroup.SourceEffects, actorDataEffects.ActorEffectTriggers, sb, effectGroup.ApplyLimit, addLineOnEffect, actorDataSkill, hasNoneOrCastOnAPerformerEffect,
                                    ref lastEffectDesc,
                                    ref isPrevEffectRemoveAll,
                                    ref lastEffectConditions,
                                    ref hasSameConditionsAsLastEffect);
                            }
                        }
                    }

                    // With no groups at all, this call still describes any trigger definitions for
                    // this type. Its sourceEffects is null, so the -1 apply limit is never used.
                    // When groups exist, triggers of a type are only described through a group of
                    // that same type.
                    if (actorDataEffects.EffectGroups.Count == 0)
                    {
                        AddDescriptionString(skillEffectType, null, actorDataEffects.ActorEffectTriggers, sb, -1, addLineOnEffect, actorDataSkill, false,
                            ref lastEffectDesc,
                            ref isPrevEffectRemoveAll,
                            ref lastEffectConditions,
                            ref hasSameConditionsAsLastEffect);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the icon and name row for a single effect type. It returns null for the two
        /// nested performer types, for null input, and when no icon was added; a title written
        /// alone still yields null.
        /// </summary>
        public static string GetTokensAndDotsFromActorDataSkill(ActorDataEffects actorDataEffects, ActorDataEffectType actorDataEffectType, ActorDataSkill actorDataSkill = null)
        {
            if (actorDataEffectType == ActorDataEffectType.PERFORMER_AFTER_TARGET || actorDataEffectType == ActorDataEffectType.PERFORMER_PER_TARGET)
            {
                return null;
            }

            if (actorDataEffects != null)
            {
                // A single builder collects the output for the requested type and, for PERFORMER,
                // for the nested types as well. This lets the deduplication checks span all of
                // them.
                StringBuilder stringBuilder = new StringBuilder();
                bool hasFound = false;
                foreach (EffectGroup<ActorDataEffectType> effectGroup in actorDataEffects.EffectGroups)
                {
                    if (effectGroup.m_EffectType == actorDataEffectType)
                    {
                        // Combined with |= so one group that adds nothing cannot clear a true
                        // result from an earlier group.
                        hasFound |= AddTokenAndDotsString(actorDataEffectType, effectGroup.SourceEffects, stringBuilder, actorDataSkill);
                    }

                    if (actorDataEffectType == ActorDataEffectType.PERFORMER)
                    {
                        if (effectGroup.m_EffectType == ActorDataEffectType.PERFORMER_AFTER_TARGET)
                        {
                            // Any text already in the builder, such as a performer title or icons,
                            // counts as a title. The nested group then appends its icons directly
                            // after that text and writes no heading of its own.
                            bool titleAppended = !string.IsNullOrEmpty(stringBuilder.ToString());
                            hasFound |= AddTokenAndDotsString(ActorDataEffectType.PERFORMER_AFTER_TARGET, effectGroup.SourceEffects, stringBuilder, actorDataSkill, titleAppended);
                        }
                        if (effectGroup.m_EffectType == ActorDataEffectType.PERFORMER_PER_TARGET)
                        {
                            bool titleAppended = !string.IsNullOrEmpty(stringBuilder.ToString());
                            hasFound |= AddTokenAndDotsString(ActorDataEffectType.PERFORMER_PER_TARGET, effectGroup.SourceEffects, stringBuilder, actorDataSkill, titleAppended);
                        }
                    }
                }

                if (hasFound)
                {
                    return stringBuilder.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Appends a title once, before the first visible effect, followed by one icon or name per
        /// feature found in any visible effect. Each string is appended only if the whole builder
        /// text does not already contain it, so repeats across effects and groups collapse. Returns
        /// true only when an icon or name was appended, not for the title alone.
        /// </summary>
        private static bool AddTokenAndDotsString(ActorDataEffectType skillEffectType, IReadOnlyList<SourceDefinition<EffectDefinition>> sourceEffects, StringBuilder sb, ActorDataSkill actorDataSkill = null, bool titleAppended = false)
        {
            bool effectStringsFound = false;
            if (sourceEffects != null)
            {
                foreach (SourceDefinition<EffectDefinition> sourceEffect in sourceEffects)
                {
                    if (sourceEffect.Definition.m_IsVisible)
                    {
                        // This friendly list is shorter than the one in the per-effect overload:
                        // the turn, round-end and combat-end types are not in it. Here it only
                        // chooses between the move and target move strings further down.
                        bool isFriendly = skillEffectType == ActorDataEffectType.TARGET_TEAM_MEMBER_RANDOM ||
                            skillEffectType == ActorDataEffectType.PERFORMER ||
                            skillEffectType == ActorDataEffectType.PERFORMER_AFTER_TARGET ||
                            skillEffectType == ActorDataEffectType.ROUND_START ||
                            skillEffectType == ActorDataEffectType.COMBAT_START ||
                            (actorDataSkill != null && actorDataSkill.m_IsFriendly);

                        // After the first visible effect writes the title, the local flag stops
                        // later effects in this call from writing it again.
                        if (!titleAppended)
                        {
                            if (sb.Length > 0)
                            {
                                sb.AppendLine();
                            }

                            //if actorDataSkill IsMultiHitHeal or IsMultiHitBuff, but only part of the skill is helping the target, then change the effect text to "others"
                            string effectTypeName = skillEffectType.GetName();
                            // A friendly multi-hit skill whose self target is not valid is titled
                            // with the "others" key and treated as friendly. For example, TARGET
                            // becomes effect_tooltip_skill_effect_others.
                            if (skillEffectType == ActorDataEffectType.TARGET
                                && actorDataSkill != null
                                && actorDataSkill.m_IsFriendly
                                && actorDataSkill.m_IsMultiHit
                                && !actorDataSkill.m_IsFriendlySelfTargetValid)
                            {
                                isFriendly = true;
                                effectTypeName = "others";
                            }

                            string titleString = Singleton<Localization>.Instance.GetString("effect_tooltip_skill_effect_" + effectTypeName, true);

                            // Titles use the harmful color only for TARGET, TARGET_SELF or
                            // TARGET_TEAM when a non-friendly skill is given. Every other case,
                            // including a null skill, uses the notable color.
                            if (actorDataSkill != null && (skillEffectType == ActorDataEffectType.TARGET
                            || skillEffectType == ActorDataEffectType.TARGET_SELF
                            || skillEffectType == ActorDataEffectType.TARGET_TEAM))
                            {
                                if (actorDataSkill.m_IsFriendly)
                                {
                                    titleString = Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_PREFIX)
                                    + titleString
                                    + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX);
                                }
                                else
                                {
                                    titleString = Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_TARGET_PREFIX)
                                    + titleString
                                    + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX);
                                }
                            }
                            else
                            {
                                titleString = Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_PREFIX)
                                    + titleString
                                    + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX);
                            }

                            sb.Append(titleString);
                            titleAppended = true;
                        }

                        if (sourceEffect.Definition.Buffs != null)
                        {
                            string buffTag = "buff";
                            string debuffTag = "debuff";
                            // Tags are checked independently, so a buff tagged both "buff" and
                            // "debuff" adds both icons. Each icon is added at most once per
                            // builder.
                            foreach (BuffDefinition buff in sourceEffect.Definition.Buffs)
                            {
                                if (ListUtils.Contains(buff.Tags, buffTag))
                                {
                                    string buffTagString = "<sprite name=\"icon_buff\">";
                                    // The duplicate test searches the full builder text, title
                                    // included. If localized title text happened to contain the
                                    // icon tag, the icon would not be added.
                                    if (!sb.ToString().Contains(buffTagString))
                                    {
                                        sb.Append(buffTagString);
                                        effectStringsFound = true;
                                    }
                                }

                                if (ListUtils.Contains(buff.Tags, debuffTag))
                                {
                                    string debuffTagString = "<sprite name=\"icon_debuff\">";
                                    if (!sb.ToString().Contains(debuffTagString))
                                    {
                                        sb.Append(debuffTagString);
                                        effectStringsFound = true;
                                    }
                                }
                            }
                        }
                        // Tokens whose library entry is marked hidden add nothing. The token's
                        // display name, rather than a sprite tag, is what gets appended and
                        // deduplicated.
                        if (!string.IsNullOrEmpty(sourceEffect.Definition.m_TokenAddId)
                        && !SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(sourceEffect.Definition.m_TokenAddId).IsHidden)
                        {
                            string description = TokenDescription.GetNameString(sourceEffect.Definition.m_TokenAddId);
                            if (!sb.ToString().Contains(description))
                            {
                                sb.Append(description);
                                effectStringsFound = true;
                            }
                        }
                        if (sourceEffect.Definition.HasHealthHeal)
                        {
                            string healString = "<sprite name=\"icon_healthup\">";
                            if (!sb.ToString().Contains(healString))
                            {
                                sb.Append(healString);
                                effectStringsFound = true;
                            }
                        }
                        if (!string.IsNullOrEmpty(sourceEffect.Definition.m_DotAddId))
                        {
                            // The dot is looked up by id, and its name is taken from its type.
                            // Dots of the same type therefore share one entry.
                            string dotString = DotDescription.GetName(SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElement(sourceEffect.Definition.m_DotAddId).m_Type);
                            if (!sb.ToString().Contains(dotString))
                            {
                                sb.Append(dotString);
                                effectStringsFound = true;
                            }
                        }
                        // A positive value in any of the six stress fields is enough. Zero or
                        // negative values in all of them add no stress icon.
                        if (sourceEffect.Definition.m_StressDamage > 0
                        || sourceEffect.Definition.m_StressDamageRange > 0
                        || sourceEffect.Definition.m_StressDamageUpTo > 0
                        || sourceEffect.Definition.m_StressDamageUpToRange > 0
                        || sourceEffect.Definition.m_StressDamageDownFromMax > 0
                        || sourceEffect.Definition.m_StressDamageDownFromMaxRange > 0)
                        {
                            string stressString = "<sprite name=\"icon_stress_white\">";
                            if (!sb.ToString().Contains(stressString))
                            {
                                sb.Append(stressString);
                                effectStringsFound = true;
                            }
                        }
                        // Substring matches on the quirk tag and on the effect id add the same
                        // sprite. Whichever check runs second adds nothing if the first one
                        // already matched.
                        if (!string.IsNullOrEmpty(sourceEffect.Definition.m_QuirkAddTag) && sourceEffect.Definition.m_QuirkAddTag.Contains("disease"))
                        {
                            string diseaseTagString = "<sprite name=\"icon_disease_outline\">";
                            if (!sb.ToString().Contains(diseaseTagString))
                            {
                                sb.Append(diseaseTagString);
                                effectStringsFound = true;
                            }
                        }
                        if (sourceEffect.Definition.m_Id.Contains("disease"))
                        {
                            string diseaseString = "<sprite name=\"icon_disease_outline\">";
                            if (!sb.ToString().Contains(diseaseString))
                            {
                                sb.Append(diseaseString);
                                effectStringsFound = true;
                            }
                        }
                        // Shuffle takes precedence over movement, so a shuffling effect never adds
                        // a move string. Formatting with string.Empty fills the localized string's
                        // {0} placeholder with nothing.
                        if (sourceEffect.Definition.m_Shuffle)
                        {
                            string shuffleString = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_shuffle", true), string.Empty); 
                            if (!sb.ToString().Contains(shuffleString))
                            {
                                sb.Append(shuffleString);
                                effectStringsFound = true;
                            }
                        }
                        else if (sourceEffect.Definition.m_Move > 0)
                        {
                            if (isFriendly)
                            {
                                string moveForwardString = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_move_backward", true), string.Empty);
                                if (!sb.ToString().Contains(moveForwardString))
                                {
                                    sb.Append(moveForwardString);
                                    effectStringsFound = true;
                                }
                            }
                            else
                            {
                                string targetBackwardString = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_target_backward", true), string.Empty); 
                                if (!sb.ToString().Contains(targetBackwardString))
                                {
                                    sb.Append(targetBackwardString);
                                    effectStringsFound = true;
                                }
                            }
                        }
                        else if (sourceEffect.Definition.m_Move < 0)
                        {
                            if (isFriendly)
                            {
                                string moveForwardString = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_move_forward", true), string.Empty); 
                                if (!sb.ToString().Contains(moveForwardString))
                                {
                                    sb.Append(moveForwardString);
                                    effectStringsFound = true;
                                }
                            }
                            else
                            {
                                string targetBackwardString = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_target_forward", true), string.Empty); 
                                if (!sb.ToString().Contains(targetBackwardString))
                                {
                                    sb.Append(targetBackwardString);
                                    effectStringsFound = true;
                                }
                            }
                        }
                    }
                }
            }
            return effectStringsFound;
        }

        /// <summary>
        /// Describes one effect group: first each source effect with the group's apply limit and no
        /// trigger, then every trigger definition whose m_ActorEffectType equals skillEffectType.
        /// titleAppended is a value parameter, so a title written here carries to later effects in
        /// this call but not back to the caller. The next group of the same type writes its own
        /// title.
        /// </summary>
        private static void AddDescriptionString(ActorDataEffectType skillEffectType, IReadOnlyList<SourceDefinition<EffectDefinition>> sourceEffects, IReadOnlyList<ActorEffectTriggerDefinition> effectTriggerDefs, StringBuilder sb, int applyLimit, bool addLineOnEffect, ActorDataSkill actorDataSkill, bool titleAppended,
            //value modified thats handled outside of the function
            ref string lastEffectDesc,
            ref bool isPrevEffectRemoveAll,
            ref IReadOnlyList<ConditionDefinition> lastEffectConditions,
            ref bool hasSameConditionsAsLastEffect
        )
        {
            // Shared by every effect described in this call. Once any trigger writes its
            // target-type heading or phrase, later triggers in the same group call write none.
            bool triggerTargetTypeAppended = false;
            if (sourceEffects != null)
            {
                foreach (SourceDefinition<EffectDefinition> sourceEffect in sourceEffects)
                {
                    AddDescriptionString(sourceEffect, applyLimit, null, ref skillEffectType, ref titleAppended, actorDataSkill, sb, ref triggerTargetTypeAppended, addLineOnEffect,
                        ref lastEffectDesc,
                        ref isPrevEffectRemoveAll,
                        ref lastEffectConditions,
                        ref hasSameConditionsAsLastEffect
                    );
                }
            }
            //This is for causing direct effects
            if (effectTriggerDefs != null)
            {
                // Triggers are filtered only by effect type. Their own apply limit is used in
                // place of the group's, which allows or-labels between trigger effects.
                foreach (ActorEffectTriggerDefinition effectTriggerDef in effectTriggerDefs)
                {
                    if (effectTriggerDef.m_ActorEffectType == skillEffectType)
                    {
                        //making a copy now, we need to do it anyway later since we need to peel out the special strings
                        List<SourceDefinition<EffectDefinition>> triggerSourceEffects = new List<SourceDefinition<EffectDefinition>>(effectTriggerDef.SourceEffects);
                        // The special strings are appended before the trigger's individual effect
                        // descriptions, and only when non-empty.
                        string effectTriggerSpecialString = EffectDescription.GetSpecialStringsFromEffects(triggerSourceEffects);
                        if (!string.IsNullOrEmpty(effectTriggerSpecialString))
                        {
                            // Separator rules: a new line when addLineOnEffect is set, a comma
                            // when a description was already written, otherwise a space. Nothing
                            // is added when the builder is empty.
                            if (sb.Length > 0)
                            {
                                if (addLineOnEffect)
                                {
                                    sb.AppendLine();
                                }
                                else if (!string.IsNullOrEmpty(lastEffectDesc))
                                {
                                    sb.Append(Singleton<Localization>.Instance.GetString("comma_seperator", true));
                                }
                                else
                                {
                                    sb.Append(" ");
                                }
                            }
                            sb.Append(effectTriggerSpecialString);
                        }

                        //Not the best place to do this, but call the EffectDescription add func with the text effects
                        foreach (SourceDefinition<EffectDefinition> triggerSourceEffect in triggerSourceEffects)
                        {
                            // Passing the trigger definition makes the per-effect overload add the
                            // trigger's target-type phrase and use the trigger's apply limit.
                            AddDescriptionString(triggerSourceEffect, effectTriggerDef.m_ApplyLimit, effectTriggerDef,
                                ref skillEffectType,
                                ref titleAppended,
                                actorDataSkill,
                                sb,
                                ref triggerTargetTypeAppended,
                                addLineOnEffect,
                                ref lastEffectDesc,
                                ref isPrevEffectRemoveAll,
                                ref lastEffectConditions,
                                ref hasSameConditionsAsLastEffect
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Describes one source effect. The steps run in this order: an optional trigger title, the
        /// generic title, the trigger target-type phrase, the or-label, and then either a merged
        /// remove-all name or a full description with its conditions. Invisible effects return
        /// before any ref state changes, so they neither break a remove-all run nor reset condition
        /// tracking.
        /// </summary>
        private static void AddDescriptionString(SourceDefinition<EffectDefinition> sourceEffect, int effectApplyLimit, ActorEffectTriggerDefinition actorTriggerDef,
             //outside modifiers
             ref ActorDataEffectType skillEffectType,
             ref bool titleAppended,
             ActorDataSkill actorDataSkill,
             StringBuilder stringBuilder,
             ref bool triggerTargetTypeAppended,
             bool addLineOnEffect,
             //value modified thats handled outside of the function
             ref string lastEffectDesc,
             ref bool isPrevEffectRemoveAll,
             ref IReadOnlyList<ConditionDefinition> lastEffectConditions,
             ref bool hasSameConditionsAsLastEffect
            )
        {
            if (!sourceEffect.Definition.m_IsVisible)
            {
                return;
            }

            //trigger info stuffs
            ActorEffectTriggerTargetType actorEffectTriggerTargetType = null;
            // The count stays -1 without a trigger. It only appears in localization keys, which
            // are built only when a trigger is present.
            int actorCount = -1;
            if (actorTriggerDef != null)
            {
                actorEffectTriggerTargetType = actorTriggerDef.m_ActorEffectTriggerTargetType;
                actorCount = actorTriggerDef.m_ActorCount;
            }

            // The wider friendly list, which adds the turn, round-end and combat-end types. It is
            // passed to EffectDescription.GetDescription and can be forced true by the "others"
            // case below.
            bool isFriendly = skillEffectType == ActorDataEffectType.TARGET_TEAM_MEMBER_RANDOM ||
                skillEffectType == ActorDataEffectType.PERFORMER ||
                skillEffectType == ActorDataEffectType.PERFORMER_AFTER_TARGET ||
                skillEffectType == ActorDataEffectType.ROUND_START ||
                skillEffectType == ActorDataEffectType.COMBAT_START ||
                skillEffectType == ActorDataEffectType.TURN_START ||
                skillEffectType == ActorDataEffectType.TURN_END ||
                skillEffectType == ActorDataEffectType.ROUND_END ||
                skillEffectType == ActorDataEffectType.COMBAT_END ||
                (actorDataSkill != null && actorDataSkill.m_IsFriendly);
            // Starts true and is cleared whenever this call writes a title or a target-type
            // phrase; it finally also requires a positive apply limit. Example: a group with apply
            // limit 1 and two effects. The first writes the title, so it gets no label. The second
            // finds the title already written, so it gets the or-label before its text.
            bool appendAndTag = true;

            string effectTypeName = skillEffectType.GetName();
            // Tries a trigger-specific title first, keyed by effect type name, target type name
            // and count. For example, a count of 2 gives a key ending in _2. If found, it replaces
            // both the generic title and the later target-type phrase.
            if (!titleAppended && actorEffectTriggerTargetType != null && !triggerTargetTypeAppended)
            {
                string triggerTargetTypeString = Singleton<Localization>.Instance.TryGetString("effect_tooltip_skill_effect_" + effectTypeName + "_" + actorEffectTriggerTargetType.GetName() + "_" + actorCount.ToString(), false);
                if (!string.IsNullOrEmpty(triggerTargetTypeString))
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.AppendLine();
                    }
                    stringBuilder.Append(Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_PREFIX)
                        + triggerTargetTypeString
                        + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX));

                    titleAppended = true;
                    triggerTargetTypeAppended = true;
                    appendAndTag = false;
                }
            }

            // Generic title path. Clearing lastEffectDesc and isPrevEffectRemoveAll means the
            // first effect under a new title never gets a comma, a condition merge or a remove-all
            // merge with text written under an earlier title.
            if (!titleAppended)
            {
                lastEffectDesc = string.Empty;
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine();
                }
                //if actorDataSkill IsMultiHitHeal or IsMultiHitBuff, but only part of the skill is helping the target, then change the effect text to "others"
                if (skillEffectType == ActorDataEffectType.TARGET
                    && actorDataSkill != null
                    && actorDataSkill.m_IsFriendly
                    && actorDataSkill.m_IsMultiHit
                    && !actorDataSkill.m_IsFriendlySelfTargetValid)
                {
                    isFriendly = true;
                    effectTypeName = "others";
                }
                // effectTypeName may already have been changed to "others" above, so the key
                // follows that choice.
                string titleString = Singleton<Localization>.Instance.GetString("effect_tooltip_skill_effect_" + effectTypeName, true);

                if (actorDataSkill != null && (skillEffectType == ActorDataEffectType.TARGET
                    || skillEffectType == ActorDataEffectType.TARGET_SELF
                    || skillEffectType == ActorDataEffectType.TARGET_TEAM))
                {
                    if (actorDataSkill.m_IsFriendly)
                    {
                        titleString = Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_PREFIX)
                            + titleString
                            + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX);
                    }
                    else
                    {
                        titleString = Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_TARGET_PREFIX)
                            + titleString
                            + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX);
                    }
                }
                else
                {
                    titleString = Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_PREFIX)
                        + titleString
                        + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX);
                }

                stringBuilder.Append(titleString);
                titleAppended = true;
                appendAndTag = false;

                isPrevEffectRemoveAll = false;
            }

            // Runs once per group call. The flag is set before the lookup, so a missing
            // localization string still stops later triggers in the group from trying again.
            if (actorEffectTriggerTargetType != null && !triggerTargetTypeAppended)
            {
                appendAndTag = false;
                triggerTargetTypeAppended = true;
                string actorEffectTriggerTargetTypeName = actorEffectTriggerTargetType.GetName();
                string triggerTargetTypeString = null;
                // For NEIGHBOR the key depends on which neighbor counts are positive: adjacent
                // when both are, back or front when only one is. Example: back 1, front 0, count 1
                // gives actor_trigger_target_type_{name}_back_1. When both counts are 0 no key is
                // tried and nothing is written.
                if (actorEffectTriggerTargetType == ActorEffectTriggerTargetType.NEIGHBOR)
                {
                    if (actorTriggerDef.m_NeighborBackCount > 0 && actorTriggerDef.m_NeighborFrontCount > 0)
                    {
                        triggerTargetTypeString = Singleton<Localization>.Instance.TryGetString(
                            string.Format("actor_trigger_target_type_{0}_adjacent_{1}",
                            actorEffectTriggerTargetTypeName, actorCount),
                            false);
                    }
                    else if (actorTriggerDef.m_NeighborBackCount > 0)
                    {
                        triggerTargetTypeString = Singleton<Localization>.Instance.TryGetString(
                            string.Format("actor_trigger_target_type_{0}_back_{1}",
                            actorEffectTriggerTargetTypeName, actorCount),
                            false);
                    }
                    else if (actorTriggerDef.m_NeighborFrontCount > 0)
                    {
                        triggerTargetTypeString = Singleton<Localization>.Instance.TryGetString(
                            string.Format("actor_trigger_target_type_{0}_front_{1}",
                            actorEffectTriggerTargetTypeName, actorCount),
                            false);
                    }
                }
                else
                {
                    triggerTargetTypeString = Singleton<Localization>.Instance.TryGetString(
                        string.Format("actor_trigger_target_type_{0}_{1}",
                        actorEffectTriggerTargetTypeName, actorCount),
                        false);
                }
                if (!string.IsNullOrEmpty(triggerTargetTypeString))
                {
                    // Unlike effect text, the target-type phrase is joined with a space rather
                    // than a comma when lines are not added.
                    if (stringBuilder.Length > 0)
                    {
                        if (addLineOnEffect)
                        {
                            stringBuilder.AppendLine();
                        }
                        else
                        {
                            stringBuilder.Append(" ");
                        }
                    }
                    stringBuilder.Append(Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_PREFIX)
                        + triggerTargetTypeString
                        + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX));
                }
            }

            // A zero or negative apply limit, including the -1 default, never produces an
            // or-label.
            appendAndTag = appendAndTag && effectApplyLimit > 0;

            if (appendAndTag)
            {
                stringBuilder.Append(Singleton<Localization>.Instance.GetString("spaced_or_label", true));
            }

            //Check if there are remove all conditions; used to write one status description
            bool hasRemoveAllCondition = sourceEffect.Definition.m_DotRemoveAllTags.Count > 0
                || sourceEffect.Definition.m_DotRemoveAllTypes.Count > 0
                || (sourceEffect.Definition.m_TokenRemoveAmount == 99 && !string.IsNullOrEmpty(sourceEffect.Definition.m_TokenRemoveId));

            //write one status description
            if (isPrevEffectRemoveAll && hasRemoveAllCondition)
            {
                string nameString = string.Empty;
                if (sourceEffect.Definition.m_TokenRemoveAmount == 99)
                {
                    nameString = TokenDescription.GetNameString(sourceEffect.Definition.m_TokenRemoveId);
                    // With storage enabled, the name plus its long description is added once to
                    // EffectDescription.s_StoredIconDescs. Duplicates are skipped by string
                    // equality.
                    if (EffectDescription.s_StoreIconDescs)
                    {
                        string fullDescription = nameString + TokenDescription.GetDescription(sourceEffect.Definition.m_TokenRemoveId, true);
                        if (!EffectDescription.s_StoredIconDescs.Contains(fullDescription))
                        {
                            EffectDescription.s_StoredIconDescs.Add(fullDescription);
                        }
                    }
                }
                else
                {
                    // Remove-all dot tags are preferred over types, and only the first entry of
                    // the chosen list is named.
                    string dotName = sourceEffect.Definition.m_DotRemoveAllTags.Count > 0 ? sourceEffect.Definition.m_DotRemoveAllTags[0] : sourceEffect.Definition.m_DotRemoveAllTypes[0];
                    nameString = DotDescription.GetName(dotName);
                    if (EffectDescription.s_StoreIconDescs)
                    {
                        string fullDescription = nameString + DotDescription.GetUnglyphedName(dotName);
                        if (!EffectDescription.s_StoredIconDescs.Contains(fullDescription))
                        {
                            EffectDescription.s_StoredIconDescs.Add(fullDescription);
                        }
                    }
                }

                //highlight the string if the condition applies on the enemy skilltarget
                if (SingletonMonoBehaviour<CombatUiBhv>.HasInstance(false))
                {
                    // When the combat UI lists this effect id among the target's conditional
                    // effects, the highlight prefix is inserted at index 0 of the whole builder
                    // and the suffix is added after the name.
                    IReadOnlyList<string> targetedConditionalList = SingletonMonoBehaviour<CombatUiBhv>.Instance.GetCombatTargetConditionalEffectIds();
                    if (targetedConditionalList != null && ListUtils.Contains(targetedConditionalList, sourceEffect.Definition.m_Id))
                    {
                        stringBuilder.Insert(0, Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_PREFIX));
                        nameString += Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX);
                    }
                }

                stringBuilder.Append(nameString);
            }
            //Write a new one
            else
            {
                // Separator before a full description. It is a new line when addLineOnEffect is
                // set, and also when the previous conditions began with condition_is_meltdown and
                // this effect's AllConditions begin with condition_is_resolute. It is a comma when
                // a description was written and no or-label was just added; otherwise it is a
                // space.
                if (stringBuilder.Length > 0)
                {
                    if (addLineOnEffect)
                    {
                        stringBuilder.AppendLine();
                    }
                    else if (lastEffectConditions != null && lastEffectConditions.Count > 0 && lastEffectConditions[0].Id == "condition_is_meltdown"
                        && sourceEffect.Definition.AllConditions != null && sourceEffect.Definition.AllConditions.Count > 0 && sourceEffect.Definition.AllConditions[0].Id == "condition_is_resolute")
                    {
                        stringBuilder.AppendLine();
                    }
                    else if (!string.IsNullOrEmpty(lastEffectDesc) && !appendAndTag)
                    {
                        stringBuilder.Append(Singleton<Localization>.Instance.GetString("comma_seperator", true));
                    }
                    else
                    {
                        stringBuilder.Append(" ");
                    }
                }

                //Add description something
                string description = EffectDescription.GetDescription(sourceEffect.Definition, isFriendly, addLineOnEffect);
                string descriptionString = string.Empty;

                bool hasConditions = false;
                // AnyConditions are checked first. When present, AllConditions are ignored for
                // both the text and the tracking.
                if (sourceEffect.Definition.AnyConditions.Count > 0)
                {
                    //Check if conditions are the same
                    hasSameConditionsAsLastEffect = false;
                    // Lists match only when they have equal counts and equal Ids at every index.
                    // Only Ids are compared, so an All list remembered from the previous effect
                    // can match an Any list here. Example: previous [a, b] and current [a, b]
                    // match; [a, b] against [b, a] does not.
                    if (lastEffectConditions != null && lastEffectConditions.Count == sourceEffect.Definition.AnyConditions.Count)
                    {
                        for (int conditionIndex = 0; conditionIndex < sourceEffect.Definition.AnyConditions.Count; conditionIndex++)
                        {
                            if (string.Compare(sourceEffect.Definition.AnyConditions[conditionIndex].Id,
                                lastEffectConditions[conditionIndex].Id) == 0)
                            {
                                hasSameConditionsAsLastEffect = true;
                            }
                            else
                            {

                                hasSameConditionsAsLastEffect = false;
                                break;
                            }
                        }
                    }

                    // With matching conditions the condition text is left out, and only the bare
                    // description follows the separator.
                    if (hasSameConditionsAsLastEffect)
                    {
                        descriptionString = description;
                    }
                    else
                    {
                        // Tracks whether the current visible condition is RESIST_TAG, so that
                        // consecutive resist conditions can share one phrase.
                        bool lastResistCondition = false;
                        for (int conditionIndex = 0; conditionIndex < sourceEffect.Definition.AnyConditions.Count; conditionIndex++)
                        {
                            ConditionDefinition conditionDef = sourceEffect.Definition.AnyConditions[conditionIndex];
                            if (conditionDef.IsVisible)
                            {
                                lastResistCondition = conditionDef.ConditionType == ConditionType.RESIST_TAG;
                                // A per-effect, per-condition override. It is formatted with the
                                // description as {0} instead of the generated condition string.
                                string overrideConditionString = Singleton<Localization>.Instance.TryGetString("effect_skill_condition_" + sourceEffect.Definition.m_Id + "_" + conditionDef.m_Id + "_override", false);
                                //Check if the effect desc is the same as the last one
                                if (string.Compare(description, lastEffectDesc) == 0)
                                {
                                    int effectIndex = stringBuilder.ToString().IndexOf(lastEffectDesc);
                                    if (effectIndex > 0)
                                    {
                                        string plainConditionString = ConditionDescription.GetConditionString(false, conditionDef, null);
                                        int lastSeparatorIndex = stringBuilder.ToString().LastIndexOf(":");
                                        if (lastSeparatorIndex > 0)
                                        {
                                            //Remove the : at the end (usually)
                                            stringBuilder.Remove(lastSeparatorIndex, 1);
                                            stringBuilder.Insert(effectIndex - 1, plainConditionString);
                                            continue;
                                        }
                                        else
                                        {
                                            stringBuilder.Insert(effectIndex, plainConditionString);
                                            continue;
                                        }
                                    }
                                }
                                // The first condition, when it is a resist, wraps the description.
                                // A resist that follows another resist has its plain text spliced
                                // in at the last ":" of descriptionString, replacing that colon.
                                // Any other resist falls through to the general rules below.
                                if (lastResistCondition)
                                {
                                    if (conditionIndex == 0)
                                    {
                                        descriptionString += ConditionDescription.GetConditionString(false, conditionDef, description);
                                        hasConditions = true;
                                        continue;
                                    }
                                    else if (sourceEffect.Definition.AnyConditions[conditionIndex - 1].ConditionType == ConditionType.RESIST_TAG)
                                    {
                                        string plainConditionString = ConditionDescription.GetConditionString(false, conditionDef, null);
                                        int lastSeparatorIndex = descriptionString.LastIndexOf(":");
                                        if (lastSeparatorIndex > 0)
                                        {
                                            descriptionString = descriptionString.Remove(lastSeparatorIndex, 1);
                                            descriptionString = descriptionString.Insert(lastSeparatorIndex, plainConditionString);
                                            hasConditions = true;
                                            continue;
                                        }
                                    }
                                }
                                // Only the last condition wraps the description. Earlier ones are
                                // filled with the or-separator. Example: conditions c1, c2 without
                                // overrides give the c1 string with the separator filler, followed
                                // by the c2 string wrapping the description.
                                if (conditionIndex == sourceEffect.Definition.AnyConditions.Count - 1)
                                {
                                    if (string.IsNullOrEmpty(overrideConditionString))
                                    {
                                        descriptionString += ConditionDescription.GetConditionString(false, conditionDef, description);
                                    }
                                    else
                                    {
                                        descriptionString += string.Format(overrideConditionString, description);
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(overrideConditionString))
                                    {
                                        descriptionString += ConditionDescription.GetConditionString(false, conditionDef, 
                                            Singleton<Localization>.Instance.GetString("effect_condition_or_seperator", true));
                                    }
                                    else
                                    {
                                        descriptionString += string.Format(overrideConditionString, description);
                                    }
                                }
                                // Set only when condition text was actually added. Invisible
                                // conditions and the merge paths above leave it false.
                                hasConditions = true;
                            }
                        }
                    }

                    // Remembered even when every condition is invisible, so the next effect is
                    // compared against this list.
                    lastEffectConditions = sourceEffect.Definition.AnyConditions;
                }
                else if (sourceEffect.Definition.AllConditions.Count > 0)
                {
                    //Check if conditions are the same
                    hasSameConditionsAsLastEffect = false;
                    // The same Id-by-Id comparison as for AnyConditions, here against
                    // AllConditions.
                    if (lastEffectConditions != null && lastEffectConditions.Count == sourceEffect.Definition.AllConditions.Count)
                    {
                        for (int conditionIndex = 0; conditionIndex < sourceEffect.Definition.AllConditions.Count; conditionIndex++)
                        {
                            if (string.Compare(sourceEffect.Definition.AllConditions[conditionIndex].Id,
                                lastEffectConditions[conditionIndex].Id) == 0)
                            {
                                hasSameConditionsAsLastEffect = true;
                            }
                            else
                            {

                                hasSameConditionsAsLastEffect = false;
                                break;
                            }
                        }
                    }

                    if (hasSameConditionsAsLastEffect)
                    {
                        descriptionString = description;
                    }
                    else
                    {
                        // Built like the Any case but joined with the and-separator. There is no
                        // special resist handling.
                        for (int conditionIndex = 0; conditionIndex < sourceEffect.Definition.AllConditions.Count; conditionIndex++)
                        {
                            ConditionDefinition conditionDef = sourceEffect.Definition.AllConditions[conditionIndex];
                            if (conditionDef.IsVisible)
                            {
                                // The override key has the same shape as in the Any case, built
                                // from the effect id and the condition id.
                                string overrideConditionString = Singleton<Localization>.Instance.TryGetString("effect_skill_condition_" + sourceEffect.Definition.m_Id + "_" + conditionDef.m_Id + "_override", false);
                                //Check if the effect desc is the same as the last one
                                if (string.Compare(description, lastEffectDesc) == 0)
                                {
                                    int effectIndex = stringBuilder.ToString().IndexOf(lastEffectDesc);
                                    if (effectIndex > 0)
                                    {
                                        string plainConditionString = ConditionDescription.GetConditionString(false, conditionDef, null);
                                        int lastSeparatorIndex = stringBuilder.ToString().LastIndexOf(":");
                                        if (lastSeparatorIndex > 0)
                                        {
                                            //Remove the : at the end (usually)
                                            stringBuilder.Remove(lastSeparatorIndex, 1);
                                            stringBuilder.Insert(effectIndex - 1, plainConditionString);
                                            continue;
                                        }
                                        else
                                        {
                                            stringBuilder.Insert(effectIndex, plainConditionString);
                                            continue;
                                        }
                                    }
                                }
                                // The last visible-or-not index wraps the description. If the
                                // final condition is invisible, no condition wraps it, and
                                // descriptionString ends with a separator filler.
                                if (conditionIndex == sourceEffect.Definition.AllConditions.Count - 1)
                                {
                                    if (string.IsNullOrEmpty(overrideConditionString))
                                    {
                                        descriptionString += ConditionDescription.GetConditionString(false, conditionDef, description);
                                    }
                                    else
                                    {
                                        descriptionString += string.Format(overrideConditionString, description);
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(overrideConditionString))
                                    {
                                        descriptionString += ConditionDescription.GetConditionString(false, conditionDef, 
                                            Singleton<Localization>.Instance.GetString("effect_condition_and_seperator", true));
                                    }
                                    else
                                    {
                                        descriptionString += string.Format(overrideConditionString, description);
                                    }
                                }
                                hasConditions = true;
                            }
                        }
                    }

                    // Remembered for the next effect's comparison, whether or not any text was
                    // produced.
                    lastEffectConditions = sourceEffect.Definition.AllConditions;
                }
                else
                {
                    // Cleared so that an effect without conditions never lets the next effect skip
                    // its condition text.
                    lastEffectConditions = null;
                }

                // Covers effects without conditions, the same-conditions case, and conditions that
                // were all invisible or merged into earlier text.
                if (!hasConditions)
                {
                    descriptionString = description;
                }

                // Stores the plain description, not the condition-wrapped or highlighted text.
                // Later comparisons and the comma choice depend on this exact string.
                lastEffectDesc = description;


                //highlight the string if the condition applies on the enemy skilltarget
                if (SingletonMonoBehaviour<CombatUiBhv>.HasInstance(false))
                {
                    IReadOnlyList<string> targetedConditionalList = SingletonMonoBehaviour<CombatUiBhv>.Instance.GetCombatTargetConditionalEffectIds();
                    if (targetedConditionalList != null && ListUtils.Contains(targetedConditionalList, sourceEffect.Definition.m_Id))
                    {
                        descriptionString = Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_PREFIX)
                            + descriptionString
                            + Singleton<Localization>.Instance.GetSubstitutedText(CONDITION_HIGHLIGHT_SUFFIX);
                    }
                }

                //add the text itself to the tooltip
                stringBuilder.Append(descriptionString);

                //Debug feature
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
                {
                    stringBuilder.Append(" (" + sourceEffect.Definition.m_Id + ")");
                }
            }
            // Updated for every visible effect in both branches, so the remove-all merge only
            // chains across directly consecutive visible remove-all effects.
            isPrevEffectRemoveAll = hasRemoveAllCondition;
        }
    }
}
