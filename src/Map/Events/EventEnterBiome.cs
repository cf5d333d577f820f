/*
 * Reports entry into a biome. Trigger builds a new event with read-only fields holding the
 * BiomeType and the m_IsLoad flag, then sends it through EventManager.
 */
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Map.Generation.Biome;

namespace Assets.Code.Map.Events
{
    public class EventEnterBiome : EventBase
    {
        public readonly BiomeType m_biomeType;
        public readonly bool m_IsLoad;

        private EventEnterBiome(BiomeType biomeType, bool isLoad)
        {
            m_biomeType = biomeType;
            m_IsLoad = isLoad;
        }

        public static void Trigger(BiomeType biomeType, bool isLoad)
        {
            EventManager.TriggerEvent(new EventEnterBiome(biomeType, isLoad));
        }
    }
}
