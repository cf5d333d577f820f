/*
 * Reports a finished biome goal. The event carries the goal definition, its reward instance and
 * the final BiomeGoalState; each Trigger call builds a new event with read-only fields for
 * EventManager.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome.Events
{
    public class EventBiomeGoalFinished : EventBase
    {
        public readonly BiomeGoalDefinition m_BiomeGoal;
        public readonly BiomeGoalRewardInstance m_BiomeGoalReward;
        /// <summary>
        /// The COUNT default is never kept, because the only constructor assigns the state that is
        /// passed in.
        /// </summary>
        public readonly BiomeGoalState m_BiomeGoalState = BiomeGoalState.COUNT;

        private EventBiomeGoalFinished(BiomeGoalDefinition biomeGoal, BiomeGoalRewardInstance biomeGoalReward, BiomeGoalState biomeGoalState)
        {
            m_BiomeGoal = biomeGoal;
            m_BiomeGoalReward = biomeGoalReward;
            m_BiomeGoalState = biomeGoalState;
        }

        public static void Trigger(BiomeGoalDefinition biomeGoal, BiomeGoalRewardInstance biomeGoalReward, BiomeGoalState biomeGoalState)
        {
            EventManager.TriggerEvent(new EventBiomeGoalFinished(biomeGoal, biomeGoalReward, biomeGoalState));
        }

    }
}
