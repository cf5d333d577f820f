/*
 * Reports that a biome goal has started, with the goal definition and its reward instance. Trigger
 * builds a new event with read-only fields on each call for EventManager.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome.Events
{
    public class EventBiomeGoalStarted : EventBase
    {
        public readonly BiomeGoalDefinition m_BiomeGoal;
        public readonly BiomeGoalRewardInstance m_BiomeGoalReward;

        /// <summary>
        /// Unlike the finished and updated events, this event carries no goal state.
        /// </summary>
        private EventBiomeGoalStarted(BiomeGoalDefinition biomeGoal, BiomeGoalRewardInstance biomeGoalReward)
        {
            m_BiomeGoal = biomeGoal;
            m_BiomeGoalReward = biomeGoalReward;
        }

        public static void Trigger(BiomeGoalDefinition biomeGoal, BiomeGoalRewardInstance biomeGoalReward)
        {
            EventManager.TriggerEvent(new EventBiomeGoalStarted(biomeGoal, biomeGoalReward));
        }
    }
}
