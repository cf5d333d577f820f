/*
 * Reports setting off into the next biome. One event bundles the BiomeType with the goal
 * definition, the goal's reward instance and the biome modifier, all in read-only fields. Trigger
 * builds a new event on each call and passes it to EventManager, so listeners receive all four
 * values in a single broadcast.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome.Events
{
    public class EventNextBiomeEmbarked : EventBase
    {
        public readonly BiomeType m_biomeType;
        public readonly BiomeGoalDefinition m_biomeGoal;
        public readonly BiomeGoalRewardInstance m_biomeGoalReward;
        public readonly BiomeModifierDefinition m_biomeModifier;

        private EventNextBiomeEmbarked(BiomeType biomeType, BiomeGoalDefinition biomeGoal, BiomeGoalRewardInstance biomeGoalReward, BiomeModifierDefinition biomeModifier)
        {
            m_biomeType = biomeType;
            m_biomeGoal = biomeGoal;
            m_biomeGoalReward = biomeGoalReward;
            m_biomeModifier = biomeModifier;
        }

        public static void Trigger(BiomeType biomeType, BiomeGoalDefinition biomeGoal, BiomeGoalRewardInstance biomeGoalReward, BiomeModifierDefinition biomeModifier)
        {
            EventManager.TriggerEvent(new EventNextBiomeEmbarked(biomeType, biomeGoal, biomeGoalReward, biomeModifier));
        }
    }
}
