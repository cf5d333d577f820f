/*
 * Picks which road event definition to spawn for a biome and category. A map-generation override
 * id wins if it names a library event of that category. Otherwise the biome's events of that
 * category go into a weighted bag by their chance, and one is drawn with the given random
 * identifier. Null comes back when nothing matches.
 */
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Math.Randomizer;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.RoadEvents
{
    public class RoadEventCalculation
    {
        /// <summary>
        /// The override is checked first. Example: two matching events with chances 1 and 3 give
        /// the second three times the weight of the first.
        /// </summary>
        public static RoadEventDefinition RollRoadEvent(BiomeDefinition biome, RoadEventCategory roadEventCategory, IRandomIdentifierContainer randomIdentifier)
        {
            RoadEventDefinition roadEventDefinition = null;

            roadEventDefinition = GetTestRoadEvent(roadEventCategory);

            if (roadEventDefinition == null)
            {
                var weightedBag = new WeightedBag<RoadEventDefinition>();

                foreach (var value in biome.RoadEvents)
                {
                    if (value.m_RoadEventCategory == roadEventCategory)
                    {
                        float chance = value.m_Chance;
                        weightedBag.AddValueWeight(value, chance);
                    }
                }

                if (weightedBag.CanGetRandomValue())
                {
                    roadEventDefinition = weightedBag.GetRandomValue(randomIdentifier);
                }
            }

            return roadEventDefinition;
        }

        /// <summary>
        /// Returns the override only if its id is set, found in the library and of the requested
        /// category. An unknown id logs an error; a wrong category returns null without logging.
        /// </summary>
        public static RoadEventDefinition GetTestRoadEvent(RoadEventCategory roadEventCategory)
        {
            RoadEventDefinition roadEventDefinition = null;

            var roadEventIdOverride = Singleton<MapGenerationOverridesMgr>.Instance.GetRoadEventIdOverride();
            if (!roadEventIdOverride.IsNullOrEmpty())
            {
                var roadEventFromLibrary = SingletonMonoBehaviour<Library.Library<string, RoadEventDefinition>>.Instance.GetLibraryElement(roadEventIdOverride);
                if (roadEventFromLibrary != null)
                {
                    if (roadEventFromLibrary.m_RoadEventCategory == roadEventCategory)
                    {
                        roadEventDefinition = roadEventFromLibrary;
                    }
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("MapGenOverrides: Invalid road event id override defined: [{0}]", roadEventIdOverride);
                }
            }

            return roadEventDefinition;
        }
    }
}
