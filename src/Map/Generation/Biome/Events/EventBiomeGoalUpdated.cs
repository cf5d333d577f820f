/*
 * Reports a change in a biome goal's state. The event pairs the goal definition with its current
 * BiomeGoalState; each Trigger call builds a new event for EventManager.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome.Events
{
    public class EventBiomeGoalUpdated : EventBase
    {
        public readonly BiomeGoalDefinition m_BiomeGoal;
        /// <summary>
        /// COUNT is only a placeholder here; the constructor always replaces it.
        /// </summary>
        public readonly BiomeGoalState m_BiomeGoalState = BiomeGoalState.COUNT;

        private EventBiomeGoalUpdated(BiomeGoalDefinition biomeGoal, BiomeGoalState biomeGoalState)
        {
            m_BiomeGoal = biomeGoal;
            m_BiomeGoalState = biomeGoalState;
        }

        public static void Trigger(BiomeGoalDefinition biomeGoal, BiomeGoalState biomeGoalState)
        {
            EventManager.TriggerEvent(new EventBiomeGoalUpdated(biomeGoal, biomeGoalState));
        }
    }
}
