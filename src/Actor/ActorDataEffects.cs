/*
 * Holds the effects tied to an actor: effect groups keyed by ActorDataEffectType, kept by the base
 * container, plus an optional list of actor effect triggers read from an "actor_effect_triggers"
 * CSV row. Parsing, source assignment and merging all carry the trigger list along with the base
 * groups. The validation methods log each failure through ValidationCheckUtils and return false
 * rather than throwing, and the public ones let callers check extra-turn, performer and
 * target-condition rules against a skill's context. GetAllSourceEffects joins groups and triggers
 * into one list so that checks and tag collection cover both.
 */
using System.Collections.Generic;
using Assets.Code.Effect;
using Assets.Code.Condition;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Combat;
using Assets.Code.Skill;
using Assets.Code.Source;

namespace Assets.Code.Actor
{
    /// <summary>
    /// Data container for all effects that can be associated with an actor
    /// </summary>
    public class ActorDataEffects : EffectDataContainer<ActorDataEffectType>
    {
        /// <summary>
        /// Stays null until a trigger row is parsed or another container that has triggers is
        /// merged in, so every reader checks for null first.
        /// </summary>
        private List<ActorEffectTriggerDefinition> m_ActorEffectTriggers;

        public ActorDataEffects() : base() {}
        public ActorDataEffects(string parseId, string csvText) : base(parseId, csvText) { }

        /// <summary>
        /// Gives the base container the number of effect types, taken from ActorDataEffectType.
        /// </summary>
        public override int EFFECT_TYPE_COUNT
        {
            get { return ActorDataEffectType.COUNT; }
        }

        /// <summary>
        /// Handles the one CSV key this class adds, and any other key returns false. A second
        /// "actor_effect_triggers" row replaces the earlier list rather than extending it, because
        /// a new list is assigned before parsing. The result is whatever the trigger parser
        /// reports.
        /// </summary>
        protected override bool CsvParseLineInternal(string key, string[] cells)
        {
            bool isSuccess = false;
            if (key == "actor_effect_triggers")
            {
                m_ActorEffectTriggers = new List<ActorEffectTriggerDefinition>();
                isSuccess = ActorEffectTriggerParse.ParseCellsIntoActorEffectTriggers(cells, GetType(), m_Id, m_ActorEffectTriggers);
            }

            return isSuccess;
        }

        /// <summary>
        /// Passes the source type and id on to each trigger so trigger effects carry the same
        /// source as the grouped effects, and does nothing when no triggers were parsed.
        /// </summary>
        protected override void SetSourceInternal(SourceType sourceType, string sourceId)
        {
            if (m_ActorEffectTriggers != null)
            {
                foreach (ActorEffectTriggerDefinition actorEffectTrigger in m_ActorEffectTriggers)
                {
                    actorEffectTrigger.SetSource(sourceType, sourceId);
                }
            }
        }

        /// <summary>
        /// The base merge of effect groups runs first, then the other container's triggers are
        /// appended after any already here. A null addable casts to null and is skipped, while a
        /// non-null addable of another type makes the direct cast throw.
        /// </summary>
        protected override void AddInternal(IAddable addable)
        {
            base.AddInternal(addable);

            ActorDataEffects addableActorDataEffects = (ActorDataEffects)addable;
            if (addableActorDataEffects != null && addableActorDataEffects.m_ActorEffectTriggers != null)
            {
                if (m_ActorEffectTriggers == null)
                {
                    m_ActorEffectTriggers = new List<ActorEffectTriggerDefinition>();
                }

                m_ActorEffectTriggers.AddRange(addableActorDataEffects.m_ActorEffectTriggers);
            }
        }

        /// <summary>
        /// The container fails only when it has neither effect groups nor triggers, so either one
        /// alone is enough to pass this check.
        /// </summary>
        protected override bool ValidateInternal()
        {
            bool isValid = base.ValidateInternal();

            if (EffectGroups.IsEmpty())
            {
                if (m_ActorEffectTriggers == null || m_ActorEffectTriggers.IsEmpty())
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("ActorDataEffects: " + m_Id + " has no effects defined and should be deleted"));
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Checks every grouped effect and every trigger effect with ValidateEffect, and within
        /// each group also logs an effect that a block added by an earlier effect in the same group
        /// could stop.
        /// </summary>
        private bool PostInitValidate()
        {
            // Rejects an effect whose own skill attribute matches the event its type reacts to;
            // for example, an effect under COMBAT_HEALTH_DAMAGE that has HEALTH_DAMAGE fails. All
            // four checks run, so one effect can log several failures.
            bool ValidateEffect(ActorDataEffectType effectType, EffectDefinition effect)
            {
                bool isEffectValid = true;

                if (effectType == ActorDataEffectType.COMBAT_STRESS_DAMAGE && effect.HasSkillAttribute(SkillAttributeType.STRESS_DAMAGE))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format(
                        "ActorDataEffects: [{0}] has effect [{1}] that causes stress damage, must not have stress damage effects that are triggered when stress damage happens"
                        , m_Id
                        , effect.m_Id));
                    isEffectValid = false;
                }

                if (effectType == ActorDataEffectType.COMBAT_STRESS_HEAL && effect.HasSkillAttribute(SkillAttributeType.STRESS_HEAL))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format(
                        "ActorDataEffects: [{0}] has effect [{1}] that causes stress heal, must not have stress heal effects that are triggered when stress heal happens"
                        , m_Id
                        , effect.m_Id));
                    isEffectValid = false;
                }

                if (effectType == ActorDataEffectType.COMBAT_HEALTH_DAMAGE && effect.HasSkillAttribute(SkillAttributeType.HEALTH_DAMAGE))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format(
                        "ActorDataEffects: [{0}] has effect [{1}] that causes health damage, must not have health damage effects that are triggered when health damage happens"
                        , m_Id
                        , effect.m_Id));
                    isEffectValid = false;
                }

                if (effectType == ActorDataEffectType.COMBAT_HEALTH_HEAL && effect.HasSkillAttribute(SkillAttributeType.HEALTH_HEAL))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format(
                        "ActorDataEffects: [{0}] has effect [{1}] that causes health heal, must not have health heal effects that are triggered when health heal happens"
                        , m_Id
                        , effect.m_Id));
                    isEffectValid = false;
                }

                // When the effect type allows target conditions for neither single hits nor multi
                // hits, any TARGET condition on the effect is rejected by passing false as the
                // flag.
                if (!effectType.m_IsSingleHitTargetConditionValid && !effectType.m_IsMultiHitTargetConditionValid)
                {
                    isEffectValid &= ValidateTargetConditions(effectType, effect, false);
                }

                return isEffectValid;
            }

            bool isValid = true;
            foreach (EffectGroup<ActorDataEffectType> effectGroup in EffectGroups)
            {
                if (effectGroup.SourceEffects.Count > 0)
                {
                    // Collects the blocks that earlier effects of this group can add, and starts
                    // empty for each group. With effects A then B, A is checked against nothing
                    // and B against A's blocks, because each effect's own blocks are added only
                    // after it is checked.
                    List<SkillBlockDefinition> skillBlocks = new List<SkillBlockDefinition>();
                    foreach (SourceDefinition<EffectDefinition> effectSource in effectGroup.SourceEffects)
                    {
                        isValid &= ValidateEffect(effectGroup.m_EffectType, effectSource.Definition);

                        foreach (SkillBlockDefinition skillBlock in skillBlocks)
                        {
                            if (skillBlock.GetDoesBlockEffectSkillAttributeContainer(effectSource.Definition))
                            {
                                ValidationCheckUtils.LogValidationFail(string.Format(
                                    "ActorDataEffects: [{0}] has effect [{1}] that can be blocked by previous effect in group [{2}]"
                                    , m_Id
                                    , effectSource.Definition.m_Id
                                    , effectGroup.m_EffectType.GetName()));
                            }
                        }

                        effectSource.Definition.GetSkillBlocksThatCanBeAdded(skillBlocks);
                    }
                }
                else
                {
                    // A group with no effects is logged as a failure.
                    ValidationCheckUtils.LogValidationFail(string.Format(
                        "ActorDataEffects: [{0}] has empty effect list of type [{1}]"
                        , m_Id
                        , effectGroup.m_EffectType.GetName()));
                }
            }

            // Trigger effects get the same per-effect checks, but no block-order check, since
            // there is no ordered group to compare against.
            if (m_ActorEffectTriggers != null)
            {
                foreach (ActorEffectTriggerDefinition actorEffectTrigger in m_ActorEffectTriggers)
                {
                    if (actorEffectTrigger.SourceEffects.Count > 0)
                    {
                        foreach (SourceDefinition<EffectDefinition> effectSource in actorEffectTrigger.SourceEffects)
                        {
                            isValid &= ValidateEffect(actorEffectTrigger.m_ActorEffectType, effectSource.Definition);
                        }
                    }
                    else
                    {
                        ValidationCheckUtils.LogValidationFail(string.Format(
                            "ActorDataEffects: [{0}] has empty effect list of type [{1}]"
                            , m_Id
                            , actorEffectTrigger.m_ActorEffectType));
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// isExtraTurn starts true and is ANDed with m_IsExtra of every BattleTurnType whose skill
        /// type matches. It stays true only if all matching turn types are extra, and also when
        /// none match. For example, two matching types, one extra and one not, give false and skip
        /// the effect check.
        /// </summary>
        public bool ValidateExtraTurn(SkillType skillType)
        {
            bool returnIsValid = true;
            bool isExtraTurn = true;
            foreach (BattleTurnType battleTurnType in CustomEnum<BattleTurnType>.GetInstances())
            {
                if (battleTurnType.m_SkillType == skillType)
                {
                    isExtraTurn &= battleTurnType.m_IsExtra;
                }
            }

            if (isExtraTurn)
            {
                // Every effect, grouped or triggered, that adds a turn must set
                // m_IsAddTurnValidOnExtraTurn. Each one that doesn't is logged and the result
                // becomes false.
                foreach (SourceDefinition<EffectDefinition> sourceEffect in GetAllSourceEffects())
                {
                    if (sourceEffect.Definition.HasAddTurn
                        && !sourceEffect.Definition.m_IsAddTurnValidOnExtraTurn)
                    {
                        returnIsValid = false;
                        ValidationCheckUtils.LogValidationFail(string.Format(
                            "ActorDataEffects: [{0}] is not valid for extra turns needs m_IsAddTurnValidOnExtraTurn set[{1}]",
                            m_Id,
                            sourceEffect.Definition.m_Id));
                    }
                }
            }

            return returnIsValid;
        }

        /// <summary>
        /// Looks only at the PERFORMER group. Token removal is always rejected there, and a crit
        /// chance above zero is rejected only for non-friendly damaging use. With isFriendly false,
        /// isDamaging true and m_CritChance 0.1 the effect fails, while isFriendly true lets it
        /// pass. The messages point to performer_after_target_effects instead.
        /// </summary>
        public bool ValidatePerformerConditions(bool isFriendly, bool isDamaging)
        {
            bool returnIsValid = true;

            foreach (EffectGroup<ActorDataEffectType> effectGroup in EffectGroups)
            {
                if (effectGroup.m_EffectType == ActorDataEffectType.PERFORMER)
                {
                    foreach (SourceDefinition<EffectDefinition> source in effectGroup.SourceEffects)
                    {
                        if (source.Definition.HasSkillAttribute(SkillAttributeType.TOKEN_REMOVE))
                        {
                            ValidationCheckUtils.LogValidationFail(string.Format(
                                "ActorDataEffects: [{0}] has performer effect [{1}] that removes token, must move to performer_after_target_effects",
                                m_Id,
                                source.Definition.m_Id));
                            returnIsValid = false;
                        }

                        if (isFriendly == false && isDamaging && source.Definition.m_CritChance > 0)
                        {
                            ValidationCheckUtils.LogValidationFail(string.Format(
                                "ActorDataEffects: [{0}] has performer effect [{1}] that can crit, must move to performer_after_target_effects",
                                m_Id,
                                source.Definition.m_Id));
                            returnIsValid = false;
                        }
                    }
                }
            }

            return returnIsValid;
        }

        public bool ValidateTargetConditions(bool isMultihit)
        {
            bool returnIsValid = true;
            foreach (EffectGroup<ActorDataEffectType> effectGroup in EffectGroups)
            {
                ActorDataEffectType effectType = effectGroup.m_EffectType;
                // Each effect type decides for itself whether target conditions are allowed, using
                // its multi-hit or single-hit flag as chosen by the caller.
                bool isTargetConditionValid = isMultihit ? effectType.m_IsMultiHitTargetConditionValid : effectType.m_IsSingleHitTargetConditionValid;
                foreach (SourceDefinition<EffectDefinition> source in effectGroup.SourceEffects)
                {
                    // The AND keeps checking after a failure, so every offending effect is logged
                    // and not just the first.
                    returnIsValid &= ValidateTargetConditions(effectType, source.Definition, isTargetConditionValid);
                }
            }

            return returnIsValid;
        }

        /// <summary>
        /// When target conditions are allowed this returns true without checking anything.
        /// Otherwise each condition in both AnyConditions and AllConditions whose actor type is
        /// TARGET is logged and makes the effect invalid.
        /// </summary>
        private bool ValidateTargetConditions(ActorDataEffectType effectType, EffectDefinition effect, bool isTargetConditionsValid)
        {
            bool returnIsEffectValid = true;
            // Writes the enclosing returnIsEffectValid directly, so one TARGET condition anywhere
            // is enough to fail.
            void CheckCondition(ConditionDefinition conditionDefinition)
            {
                if (conditionDefinition.ConditionActorType == ConditionActorType.TARGET)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format(
                        "ActorDataEffects: [{0}] has [{1}] effect [{2}] with a target condition[{3}], must move to valid effect type",
                        m_Id, effectType.GetName(), effect.m_Id, conditionDefinition.m_Id));

                    returnIsEffectValid = false;
                }
            }

            if (!isTargetConditionsValid)
            {
                foreach (ConditionDefinition anyConditionDefinition in effect.AnyConditions)
                {
                    CheckCondition(anyConditionDefinition);
                }

                foreach (ConditionDefinition allConditionDefinition in effect.AllConditions)
                {
                    CheckCondition(allConditionDefinition);
                }
            }

            return returnIsEffectValid;
        }

        /// <summary>
        /// Merges the tag lists of every grouped and triggered effect into the caller's dictionary,
        /// keyed by skill attribute type. Tags are appended, so the same tag from two effects
        /// appears twice.
        /// </summary>
        public void AddAllSkillAttributeTagsPerType(Dictionary<SkillAttributeType, List<string>> destinationSkillAttributeTagsPerType)
        {
            foreach (SourceDefinition<EffectDefinition> sourceEffect in GetAllSourceEffects())
            {
                foreach (KeyValuePair<SkillAttributeType, List<string>> skillAttributeTagsPerType 
                    in sourceEffect.Definition.GetSkillAttributeTagsPerType())
                {
                    if (skillAttributeTagsPerType.Value != null)
                    {
                        // Appends to the list GuaranteeValue returns for this key in the
                        // destination.
                        DictionaryUtils.GuaranteeValue(destinationSkillAttributeTagsPerType, skillAttributeTagsPerType.Key).AddRange(skillAttributeTagsPerType.Value);
                    }
                    else if (!destinationSkillAttributeTagsPerType.ContainsKey(skillAttributeTagsPerType.Key))
                    {
                        // A null tag list still records its key, but only when the key is missing,
                        // so an existing list is never overwritten with null.
                        destinationSkillAttributeTagsPerType[skillAttributeTagsPerType.Key] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new list on each call, with grouped effects first in group order and then
        /// trigger effects in trigger order. It is empty when there are neither groups nor
        /// triggers.
        /// </summary>
        private IReadOnlyList<SourceDefinition<EffectDefinition>> GetAllSourceEffects()
        {
            List<SourceDefinition<EffectDefinition>> returnSourceEffects = new List<SourceDefinition<EffectDefinition>>();
            foreach (EffectGroup<ActorDataEffectType> effectGroup in EffectGroups)
            {
                returnSourceEffects.AddRange(effectGroup.SourceEffects);
            }

            if (m_ActorEffectTriggers != null)
            {
                foreach (ActorEffectTriggerDefinition actorEffectTrigger in m_ActorEffectTriggers)
                {
                    returnSourceEffects.AddRange(actorEffectTrigger.SourceEffects);
                }
            }

            return returnSourceEffects;
        }

        /// <summary>
        /// Returns null, not an empty list, when no triggers were parsed or merged.
        /// </summary>
        public IReadOnlyList<ActorEffectTriggerDefinition> ActorEffectTriggers
        {
            get { return m_ActorEffectTriggers; }
        }
    }
}
