/*
 * Records one skill result between a single performer and a single target: their guids and team
 * indices, whether it was a crit, and the source effects this performer applied to this target.
 * The guid and team fields are marked DontSerializeToJson.
 */
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Utils.Serialization;
using System.Collections.Generic;

namespace Assets.Code.Affinity
{
    public class AffinitySkillHistory
    {
        [DontSerializeToJson]
        public readonly uint m_PerformerActorGuid;

        /// <summary>
        /// Team indices stay -1 when the history is built with the parameterless constructor.
        /// </summary>
        [DontSerializeToJson]
        public readonly int m_PerformerTeamIndex = -1;

        [DontSerializeToJson]
        public readonly uint m_TargetActorGuid;

        [DontSerializeToJson]
        public readonly int m_TargetTeamIndex = -1;

        public readonly bool m_IsCrit;
        private List<SourceDefinition<EffectDefinition>> m_AppliedSourceEffects;

        /// <summary>
        /// The other constructor chains here, so the effect list is never null.
        /// </summary>
        public AffinitySkillHistory()
        {
            m_AppliedSourceEffects = new List<SourceDefinition<EffectDefinition>>();
        }

        public AffinitySkillHistory(ActorResult actorResult) : this()
        {
            m_PerformerActorGuid = actorResult.m_PerformerActorGuid;
            m_PerformerTeamIndex = actorResult.m_PerformerTeamIndex;
            m_TargetActorGuid = actorResult.m_TargetActorGuid;
            m_TargetTeamIndex = actorResult.m_TargetTeamIndex;

            m_IsCrit = actorResult.IsCrit;

            foreach (Output<SourceDefinition<EffectDefinition>> appliedEffectsOutput in actorResult.m_AppliedEffectsOutputContainer.Outputs)
            {
                // The result's output container can hold outputs for other actor pairs. Only
                // outputs whose performer and target guids both match this history are kept, and
                // all of their effects are appended.
                if (m_PerformerActorGuid == appliedEffectsOutput.m_PerformerActor.ActorGuid &&
                    m_TargetActorGuid == appliedEffectsOutput.m_TargetActor.ActorGuid)
                {
                    m_AppliedSourceEffects.AddRange(appliedEffectsOutput.EffectsToApply);
                }
            }
        }

        public IReadOnlyList<SourceDefinition<EffectDefinition>> AppliedSourceEffects => m_AppliedSourceEffects;
    }
}
