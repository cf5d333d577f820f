/*
 * Decides whether effects, deaths-door checks and stress are resisted. GetSharedResistsForEffect
 * walks every library resist and keeps those whose skill attributes, dot, buff, token or quirk
 * tags, run value changes, or a caller predicate match the effect. CalculateEffect then draws one
 * random roll and tests each kept resist against either the target's actor stats or the run's
 * stats, stopping at the first success. A successful actor check fires a resist event and applies
 * the resist's ON_RESIST effects. Editor prefs can force results or log each calculation.
 */
namespace Assets.Code.Resist {
    using System.Collections.Generic;
    using System.Linq;
    using Actor;
    using Actor.Events;
    using Buff;
    using Condition;
    using Dot;
    using Effect;
    using Game;
    using Library;
    using Math;
    using Quirk;
    using RedExternal;
    using Run;
    using Run.Events;
    using Skill;
    using Source;
    using Token;
    using UnityEngine;
    using Utils;

    public static class ResistCalculation {
        /// <summary>
        /// Bounds a resist value by the definition's min and max. The target's actor class may
        /// override either bound on its own. A null definition returns the value unchanged. For
        /// example, with bounds -1 and 1, a class max override of 0.5 and a value of 0.8, the
        /// result is 0.5.
        /// </summary>
        public static float Clamp(float value, ResistDefinition resistDefinition, IReadOnlyActorInstance targetActor) {
            var result = value;

            if (resistDefinition != null) {
                var min = resistDefinition.m_Min;
                var max = resistDefinition.m_Max;

                // With no target, as on the run-stat path, only the definition's own bounds apply.
                if (targetActor != null && targetActor.ActorDataClass != null) {
                    float minOverride;
                    if (targetActor.ActorDataClass.m_ResistMinOverrides.TryGetValue(
                        resistDefinition.m_Id,
                        out minOverride)) {
                        min = minOverride;
                    }

                    float maxOverride;
                    if (targetActor.ActorDataClass.m_ResistMaxOverrides.TryGetValue(
                        resistDefinition.m_Id,
                        out maxOverride)) {
                        max = maxOverride;
                    }
                }

                result = Mathf.Clamp(value, min, max);
            }

            return result;
        }

        /// <summary>
        /// Resist equals the target's unclamped stat, plus the crit modifier on crits, minus the
        /// performer's ignore stat, then clamped. It succeeds when the roll is below the resist.
        /// For example, stat 0.5, crit modifier -0.2 and ignore stat 0.1 give 0.2. A roll of 0.15
        /// then leaves -0.05 and is resisted, while a roll of 0.25 leaves 0.05 and is not.
        /// </summary>
        public static bool Check(
            ActorInstance performerActor,
            ActorInstance targetActor,
            ResistDefinition resistDefinition,
            bool isCrit,
            float chanceRoll,
            SourceType sourceType) {
            var shouldResist = false;

            var resist = 0f;
            resist +=
                targetActor.GetUnclampedStatValue(
                    resistDefinition.m_ActorStatType,
                    resistDefinition.m_ActorStatSubType);

            if (isCrit) {
                resist += resistDefinition.m_CritMod;
            }

            // Self-targeted checks, such as stress, skip the ignore stat so an actor never lowers
            // its own resist.
            if (performerActor.ActorGuid != targetActor.ActorGuid &&
                resistDefinition.m_IgnoreActorStatType != null) {
                resist -=
                    performerActor.GetUnclampedStatValue(
                        resistDefinition.m_IgnoreActorStatType,
                        resistDefinition.m_ActorStatSubType);
            }

            // Clamping comes after every modifier, so the bounds cap the final resist rather than
            // the base stat.
            resist = Clamp(resist, resistDefinition, targetActor);

            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION)) {
                RedDebug.Log(
                    TextBasedEditorPrefsBaseType.BATTLE_TAG,
                    string.Format(
                        "ActorStat: Resist check: {0} {1} chance: {2} resist:{3}",
                        resistDefinition.m_Id,
                        targetActor.ActorGuid,
                        chanceRoll,
                        resist));
            }

            chanceRoll -= resist;
            // The never-resist pref is read first and blocks every success, including the
            // always-resist pref and class-level always ids.
            var neverResist = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_NEVER_RESIST);

            if (!neverResist) {
                var alwaysResist =
                    TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALWAYS_RESIST);

                // A resist id in the target class's always list forces success whatever the roll,
                // and the event records that it was forced.
                if (targetActor.ActorDataClass != null) {
                    alwaysResist |=
                        targetActor.ActorDataClass.m_ResistAlwaysIds.Contains(resistDefinition.m_Id);
                }

                if (chanceRoll < 0f || alwaysResist) {
                    // Pop text is hidden for source types the definition lists.
                    var showPopText = !resistDefinition.IgnorePopTextSourceTypes.Contains(sourceType);

                    EventActorResist.Trigger(
                        performerActor.m_ActorGuid,
                        targetActor.m_ActorGuid,
                        resistDefinition.m_Id,
                        alwaysResist,
                        showPopText);

                    // ON_RESIST effects run with source type RESIST and this resist's id as their
                    // source.
                    var applyInput =
                        new ConditionCalculation.Input(
                            performerActor,
                            targetActor,
                            SourceType.RESIST,
                            resistDefinition.m_Id);

                    EffectApply.Apply(
                        new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(
                            performerActor,
                            targetActor,
                            applyInput),
                        ActorDataEffectType.ON_RESIST);

                    shouldResist = true;
                }
            }

            return shouldResist;
        }

        /// <summary>
        /// Run-wide variant with no actors: it uses the run stat and has no ignore stat and no
        /// class overrides or always list. It fires a run resist event instead of applying effects.
        /// </summary>
        public static bool Check(
            ResistDefinition resistDefinition,
            bool isCrit,
            float chanceRoll,
            SourceType sourceType) {
            var shouldResist = false;

            var resist = 0f;
            resist += RunBhv.Instance.RunManager.GetUnclampedStatValue(
                resistDefinition.m_RunStatType,
                resistDefinition.m_RunStatSubType);

            if (isCrit) {
                resist += resistDefinition.m_CritMod;
            }

            resist = Clamp(resist, resistDefinition, null);

            // A resist of zero or below skips the check entirely, so here even the always-resist
            // pref cannot force success.
            if (resist > 0f) {
                chanceRoll -= resist;
                var neverResist = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_NEVER_RESIST);

                if (!neverResist) {
                    var alwaysResist =
                        TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALWAYS_RESIST);

                    if (chanceRoll < 0f || alwaysResist) {
                        var showPopText = !resistDefinition.IgnorePopTextSourceTypes.Contains(sourceType);
                        EventRunResist.Trigger(resistDefinition.m_Id, showPopText);

                        shouldResist = true;
                    }
                }
            }

            return shouldResist;
        }

        /// <summary>
        /// Instance variant: besides the shared checks, a resist also applies when it matches a
        /// quirk the instance will actually add.
        /// </summary>
        public static IReadOnlyList<ResistDefinition> GetResistsForEffectInstance(
            EffectInstance effectInstance,
            ActorInstance targetActor,
            SourceType sourceType) {
            return ResistCalculation.GetSharedResistsForEffect(
                effectInstance.EffectDefinition,
                targetActor,
                sourceType,
                resistDefinition => {
                    var addsResist = false;

                    foreach (var quirkDefinition in effectInstance.QuirksToAdd) {
                        if (ResistCalculation.CanResistQuirk(resistDefinition, quirkDefinition)) {
                            addsResist = true;

                            break;
                        }
                    }

                    return addsResist;
                });
        }

        /// <summary>
        /// Definition variant: with a quirk add, a resist also applies when it matches any listed
        /// quirk. It also applies when it matches the quirk add tag and the add amount is positive.
        /// </summary>
        public static IReadOnlyList<ResistDefinition> GetResistsForEffectDefinition(
            EffectDefinition effectDefinition,
            ActorInstance targetActor,
            SourceType sourceType) {
            return ResistCalculation.GetSharedResistsForEffect(
                effectDefinition,
                targetActor,
                sourceType,
                resistDefinition => {
                    var addsResist = false;

                    if (effectDefinition.HasQuirkAdd) {
                        if (!addsResist) {
                            foreach (var quirkDefinition in effectDefinition.Quirks) {
                                if (ResistCalculation.CanResistQuirk(resistDefinition, quirkDefinition)) {
                                    addsResist = true;

                                    break;
                                }
                            }
                        }

                        if (!addsResist &&
                            effectDefinition.m_QuirkAddAmount > 0 &&
                            ResistCalculation.CanResistQuirkTag(resistDefinition, effectDefinition.m_QuirkAddTag)) {
                            addsResist = true;
                        }
                    }

                    return addsResist;
                });
        }

        /// <summary>
        /// Returns the resists that apply to an effect, in library order. Each resist is added at
        /// most once, because every test after the first match is skipped.
        /// </summary>
        private static List<ResistDefinition> GetSharedResistsForEffect(
            EffectDefinition effectDefinition,
            ActorInstance targetActor,
            SourceType sourceType,
            System.Predicate<ResistDefinition> addResistPredicate) {
            var result = new List<ResistDefinition>();
            var count = LibraryResist.Instance.GetNumberOfLibraryElements();
            for (var i = 0; i < count; i++) {
                var resist = LibraryResist.Instance.GetLibraryElementAtIndex(i);

                var shouldResist = true;

                // An effect that ignores resists drops every resist except those in the target
                // class's always list, which the next check restores.
                if (effectDefinition.m_IgnoreResist) {
                    shouldResist = false;
                }

                if (targetActor != null &&
                    targetActor.ActorDataClass != null &&
                    targetActor.ActorDataClass.m_ResistAlwaysIds.Contains(resist.m_Id)) {
                    shouldResist = true;
                }

                if (shouldResist) {
                    var addsResist = false;

                    if (!addsResist && ResistCalculation.CanResistSkillAttributes(resist, effectDefinition)) {
                        addsResist = true;
                    }

                    // The dot is looked up by id. A failed lookup returns no match, because
                    // CanResistDot treats a null dot as unresistable.
                    if (!addsResist && effectDefinition.HasDotAdd) {
                        var dotDefinition =
                            LibraryDot.Instance.GetLibraryElement(effectDefinition.m_DotAddId);

                        if (ResistCalculation.CanResistDot(resist, dotDefinition)) {
                            addsResist = true;
                        }
                    }

                    if (!addsResist) {
                        foreach (var buffDefinition in effectDefinition.Buffs) {
                            if (ResistCalculation.CanResistBuff(resist, buffDefinition)) {
                                addsResist = true;

                                break;
                            }
                        }
                    }

                    if (!addsResist && effectDefinition.HasTokenAdd) {
                        var tokenDefinition =
                            LibraryToken.Instance.GetLibraryElement(effectDefinition.m_TokenAddId);

                        if (ResistCalculation.CanResistToken(resist, tokenDefinition)) {
                            addsResist = true;
                        }
                    }

                    // Tests the effect's own token tag, separate from the tags on the token
                    // definition checked above.
                    if (!addsResist &&
                        effectDefinition.HasTokenAdd &&
                        ResistCalculation.CanResistTokenTag(resist, effectDefinition.m_TokenAddTag)) {
                        addsResist = true;
                    }

                    if (!addsResist) {
                        foreach (var runValues in effectDefinition.RunValues) {
                            // Run values that set an absolute amount are never matched. Only
                            // relative changes are compared by their sign.
                            if (!effectDefinition.m_RunValuesIsSetTo &&
                                ResistCalculation.CanResistRunValueChange(resist, runValues)) {
                                addsResist = true;
                            }
                        }
                    }

                    // The caller's predicate runs last and only when nothing else has matched.
                    if (!addsResist && addResistPredicate != null) {
                        addsResist = addResistPredicate.Invoke(resist);
                    }

                    if (addsResist) {
                        result.Add(resist);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Draws one roll and reuses it for every candidate, so each resist's result is compared
        /// against the same number. For each resist, the actor-stat check runs first, and only when
        /// both actors are present. The run-stat check runs only if the actor check did not
        /// succeed. The first success ends the loop and returns true.
        /// </summary>
        public static bool CalculateEffect(
            ActorInstance performerActor,
            ActorInstance targetActor,
            EffectInstance effect,
            SourceType sourceType) {
            var wasResisted = false;

            var resists = ResistCalculation.GetResistsForEffectInstance(effect, targetActor, sourceType);

            var chanceRoll = RandomContainer.GetValue(RandomIdentifier.RESIST);
            foreach (var resist in resists) {
                if (resist.m_ActorStatType != null &&
                    performerActor != null &&
                    targetActor != null &&
                    ResistCalculation.Check(performerActor, targetActor, resist, effect.IsCrit, chanceRoll, sourceType)) {
                    wasResisted = true;

                    break;
                }

                if (resist.m_RunStatType != null &&
                    ResistCalculation.Check(resist, effect.IsCrit, chanceRoll, sourceType)) {
                    wasResisted = true;

                    break;
                }
            }

            return wasResisted;
        }

        /// <summary>
        /// Returns null when the target cannot have deaths door or nothing saves it. A consumed
        /// DEATHS_DOOR_ARMOR token wins first and gives TOKEN. Otherwise the first death resist
        /// whose check passes gives STAT, and that passing check also fires its resist event and
        /// ON_RESIST effects.
        /// </summary>
        public static DeathsDoorCalculationResult CalculateDeath(
            ActorInstance performerActor,
            ActorInstance targetActor,
            SourceType sourceType) {
            DeathsDoorCalculationResult calculationResult = null;

            if (targetActor.GetCanHaveDeathsDoor()) {
                if (targetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.DEATHS_DOOR_ARMOR) != null) {
                    calculationResult = DeathsDoorCalculationResult.TOKEN;
                }
                else {
                    var chanceRoll = RandomContainer.GetValue(RandomIdentifier.RESIST);
                    var count = LibraryResist.Instance.GetNumberOfLibraryElements();
                    for (var i = 0; i < count; i++) {
                        var resist = LibraryResist.Instance.GetLibraryElementAtIndex(i);

                        if (calculationResult == null && resist.IsDeath &&
                            ResistCalculation.Check(performerActor, targetActor, resist, false, chanceRoll, sourceType)) {
                            calculationResult = DeathsDoorCalculationResult.STAT;
                        }

                        if (calculationResult != null) {
                            break;
                        }
                    }
                }
            }

            return calculationResult;
        }

        /// <summary>
        /// The actor is passed as both performer and target without a crit. The first stress resist
        /// that succeeds returns true.
        /// </summary>
        public static bool CalculateStress(ActorInstance actor, SourceType sourceType) {
            var shouldResist = false;

            var chanceRoll = RandomContainer.GetValue(RandomIdentifier.RESIST);
            var count = LibraryResist.Instance.GetNumberOfLibraryElements();
            for (var i = 0; i < count; i++) {
                var resist = LibraryResist.Instance.GetLibraryElementAtIndex(i);

                if (!shouldResist && resist.IsStress) {
                    shouldResist = ResistCalculation.Check(actor, actor, resist, false, chanceRoll, sourceType);
                }

                if (shouldResist) {
                    break;
                }
            }

            return shouldResist;
        }

        /// <summary>
        /// True when the container has any of the resist's skill attributes. An empty attribute
        /// list never matches.
        /// </summary>
        public static bool CanResistSkillAttributes(
            ResistDefinition resistDefinition,
            ISkillAttributeContainer skillAttributeContainer) {
            var hasSkillAttribute = false;
            foreach (var skillAttribute in resistDefinition.SkillAttributes) {
                if (skillAttributeContainer.HasSkillAttribute(skillAttribute)) {
                    hasSkillAttribute = true;

                    break;
                }
            }

            return hasSkillAttribute;
        }

        /// <summary>
        /// A null token never matches. Otherwise either an id match or a shared tag is enough.
        /// </summary>
        public static bool CanResistToken(
            ResistDefinition resistDefinition,
            TokenDefinition tokenDefinition) {
            var result = false;

            if (tokenDefinition != null) {
                result =
                    ResistCalculation.CanResistTokenId(resistDefinition, tokenDefinition.m_Id) ||
                    ResistCalculation.CanResistTokenTags(resistDefinition, tokenDefinition.Tags);
            }

            return result;
        }

        public static bool CanResistTokenId(ResistDefinition resistDefinition, string tokenId) {
            var result = false;

            if (resistDefinition.TokenIds.Contains(tokenId)) {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Matches when ContainsAny reports an overlap between the resist's token tags and the
        /// given tags.
        /// </summary>
        public static bool CanResistTokenTags(ResistDefinition resistDefinition, IReadOnlyList<string> tokenTags) {
            var result = false;

            if (resistDefinition.TokenTags.ContainsAny(tokenTags)) {
                result = true;
            }

            return result;
        }

        public static bool CanResistTokenTag(ResistDefinition resistDefinition, string tokenTag) {
            var result = false;

            if (resistDefinition.TokenTags.Contains(tokenTag)) {
                result = true;
            }

            return result;
        }

        public static bool CanResistBuff(ResistDefinition resistDefinition, BuffDefinition buffDefinition) {
            var result = false;

            if (buffDefinition != null && resistDefinition.BuffTags.ContainsAny(buffDefinition.Tags)) {
                result = true;
            }

            return result;
        }

        public static bool CanResistDot(ResistDefinition resistDefinition, DotDefinition dotDefinition) {
            var result = false;
            if (dotDefinition != null && resistDefinition.DotTags.ContainsAny(dotDefinition.Tags)) {
                result = true;
            }

            return result;
        }

        public static bool CanResistQuirkTag(ResistDefinition resistDefinition, string quirkTag) {
            var result = false;
            if (resistDefinition.QuirkTags.Contains(quirkTag)) {
                result = true;
            }

            return result;
        }

        public static bool CanResistQuirk(ResistDefinition resistDefinition, QuirkDefinition quirkDefinition) {
            var result = false;
            if (quirkDefinition != null && resistDefinition.QuirkTags.ContainsAny(quirkDefinition.Tags)) {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Positive changes are checked against the positive list. Zero and negative changes both
        /// use the negative list, so a change of 0 can only match a negative type.
        /// </summary>
        public static bool CanResistRunValueChange(
            ResistDefinition resistDefinition,
            KeyValuePair<RunValueType, float> runValueChange) {
            var result = false;
            if (runValueChange.Value > 0f) {
                result = resistDefinition.PositiveRunValueTypes.Contains(runValueChange.Key);
            }
            else {
                result = resistDefinition.NegativeRunValueTypes.Contains(runValueChange.Key);
            }

            return result;
        }
    }
}
