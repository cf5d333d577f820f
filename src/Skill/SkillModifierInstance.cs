/*
 * Binds a SkillModifierDefinition to the place it came from: a source type, a source id and a
 * source actor guid. GetIsActive applies only to relationship-sourced modifiers. For those it
 * follows the affinity connection between the performing actor and the source actor, and every
 * other source counts as active. GetSourceEffects wraps each of the definition's effects with this
 * instance's source type and id. The parameterless constructor leaves every field at its default.
 */
using System.Collections.Generic;
using Assets.Code.Affinity;
using Assets.Code.Effect;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
#nullable enable

namespace Assets.Code.Skill
{
    public class SkillModifierInstance
    {
        public readonly SkillModifierDefinition m_SkillModifierDefinition;
        public readonly SourceType m_SourceType;
        public readonly string m_SourceId;
        public readonly uint m_SourceActorGuid;

        public SkillModifierInstance() {}
        public SkillModifierInstance(SkillModifierDefinition skillModifierDefinition, SourceType sourceType, string sourceId, uint sourceActorGuid) : this()
        {
            m_SkillModifierDefinition = skillModifierDefinition;
            m_SourceType = sourceType;
            m_SourceId = sourceId;
            m_SourceActorGuid = sourceActorGuid;
        }

        public bool GetIsActive(uint performerActorGuid)
        {
            bool isActive = true;

            // If no connection is found between the two actors, isActive stays true.
            if (m_SourceType == SourceType.RELATIONSHIP)
            {
	            AffinityConnection? affinityConnection = RunBhv.Instance.AffinityManager.GetConnection(performerActorGuid, m_SourceActorGuid);
	            if (affinityConnection != null)
                    isActive = affinityConnection.IsActive;
            }

			return isActive;
        }

        /// <summary>
        /// Builds a new list on each call, tagging each effect with the source type and id but not
        /// the source actor guid.
        /// </summary>
        public IReadOnlyList<SourceDefinition<EffectDefinition>> GetSourceEffects()
        {
            List<SourceDefinition<EffectDefinition>> effects = new List<SourceDefinition<EffectDefinition>>();
            foreach (EffectDefinition skillModifierEffectDefinition in m_SkillModifierDefinition.Effects)
            {
                SourceDefinition<EffectDefinition> sourceEffect = new SourceDefinition<EffectDefinition>(skillModifierEffectDefinition, m_SourceType, m_SourceId);
                effects.Add(sourceEffect);
            }

            return effects;
        }
    }
}
