/*
 * Reports that a biome of the given BiomeType is being generated. Trigger builds a new event with
 * a read-only field on each call and hands it to EventManager.
 */
using Assets.Code.Events;
using Assets.Code.Map.Generation.Biome;
using UnityEngine;

namespace Assets.Code.Map.Events
{
    public class EventGeneratingBiome : EventBase
    {
        public readonly BiomeType m_biomeType;

        private EventGeneratingBiome(BiomeType biomeType)
        {
            m_biomeType = biomeType;
        }

        public static void Trigger(BiomeType biomeType)
        {
            EventManager.TriggerEvent(new EventGeneratingBiome(biomeType));
        }
    }
}
