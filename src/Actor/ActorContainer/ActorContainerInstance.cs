/*
 * Runtime copy of an actor container definition attached to an actor. Creation records the source
 * and, when an actor is given, turns the definition's removal conditions into condition instances
 * for that actor; the longer constructor also sets the remaining duration. GetShouldRemove decides
 * removal from a forced flag, then the duration state, then those conditions. DecrementDuration
 * and SetDurationAmount move the duration that this check reads. The source-only helpers match
 * containers by id or tag, optionally limited to one source actor.
 */
using Assets.Code.Condition;
using Assets.Code.Duration;
using Assets.Code.Source;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Assets.Code.Actor.ActorContainer
{
    public abstract class ActorContainerInstance<CombatContainerDefinitionType> : IActorContainerInstance where CombatContainerDefinitionType : ActorContainerDefinition<CombatContainerDefinitionType>
    {
        /// <summary>
        /// Leaves the fields at their defaults: no definition, no condition lists, and no locked
        /// position.
        /// </summary>
        public ActorContainerInstance()
        {
        }

        protected ActorContainerInstance(CombatContainerDefinitionType definition, ActorInstance actorInstance, SourceType sourceType, string sourceId, uint sourceActorGuid)
        {
            m_Definition = definition;
            m_SourceType = sourceType;
            m_SourceId = sourceId;
            m_SourceActorGuid = sourceActorGuid;

            // With a null actor, or a definition that has no conditions, the lists stay null, and
            // HasRemoveConditions reads that as no removal conditions.
            if (actorInstance != null)
            {
                ConditionCalculation.Input input = new ConditionCalculation.Input(actorInstance);
                if (definition.RemoveAnyConditions.Count > 0)
                {
                    m_RemoveAnyConditions = new List<ConditionVariableInstance>();
                    ConditionCalculation.GenerateConditionVariableInstances(definition.RemoveAnyConditions, input, ref m_RemoveAnyConditions);
                }
                if (definition.RemoveAllConditions.Count > 0)
                {
                    m_RemoveAllConditions = new List<ConditionVariableInstance>();
                    ConditionCalculation.GenerateConditionVariableInstances(definition.RemoveAllConditions, input, ref m_RemoveAllConditions);
                }
            }
        }

        public ActorContainerInstance(CombatContainerDefinitionType definition, ActorInstance actorInstance, SourceType sourceType, string sourceId, uint sourceActorGuid, int extraDuration, bool isNoDurationComplete) : this(definition, actorInstance, sourceType, sourceId, sourceActorGuid)
        {
            // Adds the definition's base amount, the actor's bonus for the duration type, and the
            // caller's extra; for example, 3 + 1 + 2 gives 5. This dereferences actorInstance, so
            // a null actor throws here even though the shorter constructor accepts null.
            m_DurationAmountRemaining = definition.DurationAmount + actorInstance.GetExtraDuration(definition.DurationType) + extraDuration;
            m_IsNoDurationComplete = isNoDurationComplete;
        }

        public virtual void PostCreate()
        {
        }

        public void SetLockedTeamPosition(int lockedTeamPosition)
        {
            m_LockedTeamPosition = lockedTeamPosition;
        }

        public int GetDurationAmount()
        {
            return m_DurationAmountRemaining;
        }

        /// <summary>
        /// Overwrites the remaining amount directly. Setting 0 on a container with a duration makes
        /// it complete at the next check.
        /// </summary>
        public void SetDurationAmount(int durationAmountRemaining)
        {
            m_DurationAmountRemaining = durationAmountRemaining;
        }

        public DurationType GetDurationType()
        {
            return m_Definition.DurationType;
        }

        /// <summary>
        /// INFINITE never completes. A definition with a duration completes only when the remaining
        /// amount is exactly 0, for example 1 after one decrement. Without a duration, the
        /// container completes at once only if it was created with isNoDurationComplete.
        /// </summary>
        private bool GetIsDurationComplete()
        {
            bool res = false;
            if (m_Definition.DurationType == DurationType.INFINITE)
            {
                res = false;
            }
            else if (m_Definition.GetHasDuration())
            {
                res = m_DurationAmountRemaining == 0;
            }
            else if (m_IsNoDurationComplete)
            {
                res = true;
            }
            return res;
        }

        public void DecrementDuration()
        {
            // Decrements without a lower bound, while GetIsDurationComplete checks for exactly 0.
            m_DurationAmountRemaining--;
        }

        public void SetShouldRemove()
        {
            m_ShouldRemoveOverride = true;
        }

        /// <summary>
        /// Checks run in order and stop at the first true one: the SetShouldRemove flag, then
        /// duration, then conditions. The conditions are evaluated against the actor passed in now,
        /// not the one used at creation. Removal follows if every entry of the all-list is met or
        /// if any entry of the any-list is met.
        /// </summary>
        public virtual bool GetShouldRemove(ActorInstance actorInstance)
        {
            bool shouldRemove = false;
            if (!shouldRemove)
            {
                shouldRemove = m_ShouldRemoveOverride;
            }

            if (!shouldRemove)
            {
                shouldRemove = GetIsDurationComplete();
            }

            if (!shouldRemove && HasRemoveConditions)
            {
                ConditionCalculation.Input input = new ConditionCalculation.Input(actorInstance);

                if (!ListUtils.IsNullOrEmpty(m_RemoveAllConditions))
                {
                    shouldRemove |= ConditionCalculation.IsAllConditionsMet(m_RemoveAllConditions, input); 
                }

                if (!ListUtils.IsNullOrEmpty(m_RemoveAnyConditions))
                {
                    shouldRemove |= ConditionCalculation.IsAnyConditionsMet(m_RemoveAnyConditions, input);
                }
            }

            return shouldRemove;
        }

        /// <summary>
        /// The single &amp; evaluates both operands every time. The result is true only when the id
        /// matches and the source filter passes.
        /// </summary>
        public bool GetHasSourceOnlyId(string id, bool isSourceOnly, uint sourceOnlyActorGuid)
        {
            bool result = true;
            return result &
                   id == Definition.Id &
                   GetIsSourceOnly(isSourceOnly, sourceOnlyActorGuid);
        }

        /// <summary>
        /// Same rule as GetHasSourceOnlyId, but it tests whether the tag is among the definition's
        /// tags instead of matching the id.
        /// </summary>
        public bool GetHasSourceOnlyTag(string tag, bool isSourceOnly, uint sourceOnlyActorGuid)
        {
            bool result = true;
            return result &
                   ListUtils.Contains(Definition.Tags, tag) &
                   GetIsSourceOnly(isSourceOnly, sourceOnlyActorGuid);
        }

        /// <summary>
        /// Without the source-only flag every container passes. With it, only a container whose
        /// recorded source actor guid equals the given guid passes.
        /// </summary>
        public bool GetIsSourceOnly(bool isSourceOnly, uint sourceOnlyActorGuid)
        {
            bool result = true;
            if (isSourceOnly)
            {
                result &= sourceOnlyActorGuid == m_SourceActorGuid;
            }

            return result;
        }

        /// <summary>
        /// Changes the source type and id but keeps the original source actor guid.
        /// </summary>
        public void SetSource(SourceType sourceType, string sourceId)
        {
            m_SourceType = sourceType;
            m_SourceId = sourceId;
        }

        public abstract JToken ToJson();

        public const string JSON_KEY_DEFINITION_ID = "definition_id";

        private CombatContainerDefinitionType m_Definition;
        private int m_DurationAmountRemaining;
        private bool m_IsNoDurationComplete;
        private bool m_ShouldRemoveOverride;

        private List<ConditionVariableInstance> m_RemoveAnyConditions;
        private List<ConditionVariableInstance> m_RemoveAllConditions;

        private SourceType m_SourceType;
        private string m_SourceId;

        private uint m_SourceActorGuid;

        /// <summary>
        /// -1 marks no locked position. IsLockedTeamPosition tests for it, and any other value set
        /// through SetLockedTeamPosition counts as locked.
        /// </summary>
        private int m_LockedTeamPosition = -1;

        public Type ActorContainerDefinitionType { get { return typeof(CombatContainerDefinitionType); } }

        public CombatContainerDefinitionType Definition { get { return m_Definition; } }

        public IActorContainerDefinition ActorContainerDefinition { get { return m_Definition; } }

        public int LockedTeamPosition { get { return m_LockedTeamPosition; } }

        public bool IsLockedTeamPosition { get { return m_LockedTeamPosition != -1; } }

        public SourceType SourceType { get { return m_SourceType; } }

        public string SourceId { get { return m_SourceId; } }

        public uint SourceActorGuid { get { return m_SourceActorGuid; } }

        /// <summary>
        /// True when either list has entries; null and empty lists both count as none.
        /// </summary>
        public bool HasRemoveConditions { get { return !ListUtils.IsNullOrEmpty(m_RemoveAllConditions) || !ListUtils.IsNullOrEmpty(m_RemoveAnyConditions); } }
        public List<ConditionVariableInstance> RemoveAnyConditions { get { return m_RemoveAnyConditions; } }
        public List<ConditionVariableInstance> RemoveAllConditions { get { return m_RemoveAllConditions; } }

        public virtual bool IsHidden { get { return false; } }
    }
}
