/*
 * Reports which BiomeType was chosen as the next biome. Trigger wraps it in a new event with a
 * read-only field and sends it through EventManager.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome.Events
{
    public class EventNextBiomeSelected : EventBase
    {
        public readonly BiomeType m_biomeType;

        private EventNextBiomeSelected(BiomeType biomeType)
        {
            m_biomeType = biomeType;
        }

        public static void Trigger(BiomeType biomeType)
        {
            EventManager.TriggerEvent(new EventNextBiomeSelected(biomeType));
        }
    }
}
