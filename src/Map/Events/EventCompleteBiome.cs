/*
 * Reports a completed biome. Trigger wraps the BiomeType in a new event with a read-only field and
 * passes it to EventManager; the class has no access modifier, so it is internal.
 */
using Assets.Code.Events;
using Assets.Code.Map.Generation.Biome;
using UnityEngine;

namespace Assets.Code.Map.Events
{
    class EventCompleteBiome : EventBase
    {
        public readonly BiomeType m_BiomeType;

        private EventCompleteBiome(BiomeType biomeType)
        {
            m_BiomeType = biomeType;
        }

        public static void Trigger(BiomeType biomeType)
        {
            EventManager.TriggerEvent(new EventCompleteBiome(biomeType));
        }
    }
}
