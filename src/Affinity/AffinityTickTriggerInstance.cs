/*
 * Represents one firing of a tick trigger between a performer and a target in an affinity
 * connection. The constructor decides the crit once and fixes the leaning change from it. Apply
 * looks up both actors and applies the definition's performer and target effects with an AFFINITY
 * source. It then changes the connection's leaning credited to the performer, raises
 * EventAffinityTickTriggerApplied and logs the id. Two instances are equal when their ids match.
 */
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Affinity.Events;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using RedExternal;
using System;

namespace Assets.Code.Affinity
{
    public class AffinityTickTriggerInstance : IEquatable<AffinityTickTriggerInstance>
    {
        public readonly AffinityConnection m_Connection;
        public readonly AffinityTickTriggerDefinition m_Definition;
        public readonly bool m_IsCrit;
        public readonly int m_LeaningChange;

        public readonly uint m_PerformerActorGuid;
        public readonly uint m_TargetActorGuid;
        public readonly string m_Id;

        public AffinityTickTriggerInstance(AffinityConnection connection, AffinityTickTriggerDefinition definition, uint performerActorGuid, uint targetActorGuid)
        {
            m_Connection = connection;
            m_Definition = definition;
            // A crit is possible only when the definition has a positive crit chance. The
            // AFFINITY_TEST_CRIT editor pref forces a crit in that case but not otherwise.
            if (m_Definition.m_CritChance > 0f)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_CRIT))
                {
                    m_IsCrit = true;
                }
                else
                {
                    m_IsCrit = RandomContainer.CheckValue(RandomIdentifier.AFFINITY, m_Definition.m_CritChance);
                }
            }
            // The leaning change is computed once here, so Apply and event listeners see the same
            // crit and the same change.
            m_LeaningChange = m_Definition.GetLeaningChange(m_IsCrit);
            m_PerformerActorGuid = performerActorGuid;
            m_TargetActorGuid = targetActorGuid;
            // Example: performer 12, target 34 and definition revenge_a give "[12,34] revenge_a".
            // Swapping performer and target gives a different id, while the crit and the
            // connection don't enter it.
            m_Id = $"[{performerActorGuid},{targetActorGuid}] {definition.m_Id}";
        }

        public void Apply()
        {
            ActorInstance performerActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_PerformerActorGuid);
            ActorInstance targetActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_TargetActorGuid);

            EffectApply.Apply(new Input<EffectDefinition>(m_Definition.PerformerEffects, performerActor), SourceType.AFFINITY);
            EffectApply.Apply(new Input<EffectDefinition>(m_Definition.TargetEffects, targetActor), SourceType.AFFINITY);

            m_Connection.ChangeLeaning(m_LeaningChange, m_PerformerActorGuid, SourceType.AFFINITY);

            // The event is raised after the effects and the leaning change, so handlers see the
            // updated connection.
            EventAffinityTickTriggerApplied.Trigger(this);

            RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, "Affinity Tick: Applied: [" + m_Id + "]");
        }

        public bool Equals(AffinityTickTriggerInstance affinityTickTriggerInstance)
        {
            return m_Id == affinityTickTriggerInstance.m_Id;
        }

        /// <summary>
        /// When the definition swaps bark roles, the target speaks and the performer is the one
        /// addressed.
        /// </summary>
        public uint BarkingSpeakerActorGuid => m_Definition.m_BarkSwapPerformerAndTarget ? m_TargetActorGuid : m_PerformerActorGuid;
        public uint BarkingTargetActorGuid => m_Definition.m_BarkSwapPerformerAndTarget ? m_PerformerActorGuid : m_TargetActorGuid;
    }
}
