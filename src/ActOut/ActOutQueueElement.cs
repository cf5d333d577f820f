/*
 * Represents one queued act-out: its source definition, the performer and target guids, and the
 * per-batch state the queue computes for it. The queue calls Process to roll chance and priority,
 * then reads ShouldRemove, ProcessPriority and GetIsDuplicate while filtering. When selecting, it
 * calls CalculateApplyEffects followed by GetCanApply, and AttemptApply applies the computed
 * effects once. The effect input, the effect output and the removal mark are not serialized, so a
 * loaded element has no effects until CalculateApplyEffects runs again.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Condition;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using RedExternal;

namespace Assets.Code.ActOut
{
    public class ActOutQueueElement : IJsonSerializable
    {
        public readonly SourceDefinition<ActOutDefinition> m_SourceActOut;
        /// <summary>
        /// The performer as passed in, before any swap. Cooldown checks use this guid, while
        /// conditions and effects use m_EffectActorGuids.
        /// </summary>
        public readonly uint m_PerformerActorGuid;

        /// <summary>
        /// Guids for conditions, effects and duplicate checks, built with the definition's effect
        /// swap flag.
        /// </summary>
        public readonly ActOutActorGuids m_EffectActorGuids;
        /// <summary>
        /// The same performer and target pair, built with the definition's bark swap flag.
        /// </summary>
        public readonly ActOutActorGuids m_BarkActorguids;

        private bool m_ProcessIsValid;
        private float m_ProcessChance;
        private float m_ProcessPriority;
        [DontSerializeToJson]
        private bool m_ShouldRemove;

        /// <summary>
        /// Serialized, so an element that was already applied stays applied after loading.
        /// </summary>
        private bool m_IsApplied = false;

        [DontSerializeToJson]
        private Input<EffectDefinition> m_AppliedEffectsInput;
        [DontSerializeToJson]
        private OutputContainer<EffectDefinition> m_AppliedEffectsOutputContainer;

        public ActOutQueueElement(uint performerActorGuid, uint targetActorGuid, SourceDefinition<ActOutDefinition> sourceActOut)
        {
            m_PerformerActorGuid = performerActorGuid;
            m_SourceActOut = sourceActOut;
            m_EffectActorGuids = new ActOutActorGuids(performerActorGuid, targetActorGuid, m_SourceActOut.Definition.m_EffectSwapPerformerAndTarget);
            m_BarkActorguids = new ActOutActorGuids(performerActorGuid, targetActorGuid, m_SourceActOut.Definition.m_BarkSwapPerformerAndTarget);
        }

        /// <summary>
        /// Used by FromJson, and fills the fields one by one from the JSON, including the readonly
        /// ones.
        /// </summary>
        private ActOutQueueElement(JToken data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this) as JObject;
        }

        public static ActOutQueueElement FromJson(JToken data)
        {
            return new ActOutQueueElement(data);
        }

        /// <summary>
        /// Rolls only when GetCanApply passes. Otherwise validity, chance and priority keep their
        /// earlier values, which for a new element are false and 0, so the queue drops it. If
        /// CalculateApplyEffects has not run, the effect container is null and only the conditions
        /// decide. The element is valid when the roll is below the definition's chance: a roll of
        /// 0.25 against a chance of 0.3 passes. Priority is the definition priority plus a second
        /// roll. The test editor prefs make every rolled element valid.
        /// </summary>
        public void Process()
        {
            bool isPotentialChance = false;
            {
                if (GetCanApply())
                {
                    isPotentialChance = true;
                    m_ProcessChance = RandomContainer.GetValue(RandomIdentifier.ACT_OUT);
                    m_ProcessPriority = m_SourceActOut.Definition.m_Priority + RandomContainer.GetValue(RandomIdentifier.ACT_OUT);

                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST) || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_ACT_OUT))
                    {
                        m_ProcessIsValid = true;
                    }
                    else
                    {
                        m_ProcessIsValid = m_ProcessChance < m_SourceActOut.Definition.m_Chance;
                    }
                }
            }
            RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, string.Format("ActOut: Processed: {0} - {1} Can Apply: {2} Chance: {3} Roll: {4} Priority: {5}", LogString, m_ProcessIsValid, isPotentialChance, m_SourceActOut.Definition.m_Chance, m_ProcessChance, m_ProcessPriority));
        }

        public void SetShouldRemove()
        {
            m_ShouldRemove = true;
        }

        /// <summary>
        /// Does nothing when the definition has no effects, which leaves any earlier container in
        /// place (null for a new element). Hidden-effect types mark the performer as neither
        /// targetable nor triggerable in the effect input.
        /// </summary>
        public void CalculateApplyEffects()
        {
            if (m_SourceActOut.Definition.Effects != null && m_SourceActOut.Definition.Effects.Count > 0)
            {
                var actorPerforming = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_EffectActorGuids.m_PerformerActorGuid);
                var actorSubject = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_EffectActorGuids.m_TargetActorGuid);

                var performerCanBeTargeted = true;
                var performerCanBeTriggered = true;
                if (m_SourceActOut.Definition.m_Type.m_IsEffectHidden)
                {
                    performerCanBeTargeted = false;
                    performerCanBeTriggered = false;
                }
                m_AppliedEffectsInput = new Input<EffectDefinition>(m_SourceActOut.Definition.Effects, m_SourceActOut.Definition.m_EffectApplyLimit, actorPerforming, actorSubject, performerCanBeTargeted, performerCanBeTriggered);
                m_AppliedEffectsOutputContainer = AppliedEffects.GetAppliedEffects(m_AppliedEffectsInput, m_SourceActOut.SourceType, m_SourceActOut.SourceId);
            }
        }

        /// <summary>
        /// AnyConditions and AllConditions must both pass, and they are evaluated only when at
        /// least one of the two lists is non-empty. The always-apply editor pref skips every check
        /// and returns true.
        /// </summary>
        public bool GetCanApply()
        {
            bool canApply = true;

            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_ALWAYS_APPLY))
            {
                if (m_SourceActOut.Definition.AnyConditions.Count > 0 || m_SourceActOut.Definition.AllConditions.Count > 0)
                {
                    var conditionCalculationInput = new ConditionCalculation.Input(m_EffectActorGuids.m_PerformerActorGuid, m_EffectActorGuids.m_TargetActorGuid);
                    canApply &= ConditionCalculation.IsAnyConditionsMet(m_SourceActOut.Definition.AnyConditions, conditionCalculationInput);
                    canApply &= ConditionCalculation.IsAllConditionsMet(m_SourceActOut.Definition.AllConditions, conditionCalculationInput);
                }

                // This is an OR over the effect outputs. Any output with effects to apply makes
                // this part true, and the conditions above must still hold.
                if (m_AppliedEffectsOutputContainer != null)
                {
                    bool anyEffectsToApply = false;
                    foreach (var appliedEffectsOutput in m_AppliedEffectsOutputContainer.Outputs)
                    {
                        anyEffectsToApply |= appliedEffectsOutput.EffectInstancesToApply.Count > 0;
                    }
                    canApply &= anyEffectsToApply;
                }
            }

            return canApply;
        }

        /// <summary>
        /// m_IsApplied turns repeat calls into no-ops. Effects are applied only if
        /// CalculateApplyEffects produced a container, but the applied event fires either way.
        /// </summary>
        public void AttemptApply()
        {
            if (m_IsApplied == false)
            {
                m_IsApplied = true;

                if (m_AppliedEffectsOutputContainer != null)
                {
                    EffectApply.Apply(m_AppliedEffectsOutputContainer.Outputs);
                }

                ActOut.Events.EventActOutApplied.Trigger(m_EffectActorGuids.m_PerformerActorGuid, m_EffectActorGuids.m_TargetActorGuid, m_SourceActOut);
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, string.Format("ActOut: Pending applied: [{0},{1}] - {2} from {3}-{4}", m_EffectActorGuids.m_PerformerActorGuid, m_EffectActorGuids.m_TargetActorGuid, m_SourceActOut.Definition.m_Id, m_SourceActOut.SourceType.GetName(), m_SourceActOut.SourceId));
            }
        }

        /// <summary>
        /// True when both of the other element's effect guids pass GetContainsActorGuid on this
        /// element's pair and the two source act-outs are Equal.
        /// </summary>
        public bool GetIsDuplicate(ActOutQueueElement actOutQueueElement)
        {
            bool isDuplicate = true;
            isDuplicate &= m_EffectActorGuids.GetContainsActorGuid(actOutQueueElement.m_EffectActorGuids.m_PerformerActorGuid);
            isDuplicate &= m_EffectActorGuids.GetContainsActorGuid(actOutQueueElement.m_EffectActorGuids.m_TargetActorGuid);
            isDuplicate &= m_SourceActOut.Equals(actOutQueueElement.m_SourceActOut);
            return isDuplicate;
        }

        public string LogString
        {
            get
            {
                return string.Format("[{0},{1}] - {2} from {3}-{4}", m_EffectActorGuids.m_PerformerActorGuid, m_EffectActorGuids.m_TargetActorGuid, m_SourceActOut.Definition.m_Id, m_SourceActOut.SourceType.GetName(), m_SourceActOut.SourceId);
            }
        }

        public bool ShouldRemove
        {
            get
            {
                return m_ShouldRemove;
            }
        }

        public bool ProcessIsValid
        {
            get
            {
                return m_ProcessIsValid;
            }
        }

        public float ProcessPriority
        {
            get
            {
                return m_ProcessPriority;
            }
        }

        /// <summary>
        /// Null until CalculateApplyEffects has produced a container.
        /// </summary>
        public IReadOnlyList<Output<EffectDefinition>> AppliedEffectsOutputs
        {
            get
            {
                if (m_AppliedEffectsOutputContainer == null)
                {
                    return null;
                }
                return m_AppliedEffectsOutputContainer.Outputs;
            }
        }
    }
}
