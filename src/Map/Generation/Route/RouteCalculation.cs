/*
 * Picks one route for a map row from a biome's routes. A route id override from the map generation
 * overrides manager wins when it names one of the biome's routes. Otherwise routes are filtered,
 * either by a forced route type or by row range and a positive chance. The survivors are drawn
 * from a weighted bag whose weights are each route's chance times a run stat multiplier. Where the
 * biome offers another type, the draw avoids repeating the previous row's route type.
 */
using System.Collections.Generic;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Math.Randomizer;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Library;
using UnityEngine;

namespace Assets.Code.Map.Generation.Route
{
    public class RouteCalculation
    {
        public static RouteDefinition RollRoute(BiomeDefinition biome, RouteType overrideRouteType, RouteType previousRouteType, int rowIndex, int numberOfRows, IRandomIdentifierContainer randomIdentifier)
        {
            RouteDefinition routeDefinition = null;

            // A valid test override skips all filtering and weighting below.
            routeDefinition = GetTestRoute(biome);

            if (routeDefinition == null)
            {
                // Set while scanning every biome route, including routes rejected for row or
                // chance. It stays false when a forced type is given, so the second pass keeps
                // every forced-type match.
                bool hasOtherRouteType = false;
                List<RouteDefinition> validRoutes = new List<RouteDefinition>();
                foreach (RouteDefinition candidate in biome.Routes)
                {
                    bool isValidCandidate = true;
                    // With a forced type, only the type must match. Row limits and zero chances
                    // are ignored in this case.
                    if (overrideRouteType != null)
                    {
                        isValidCandidate &= candidate.m_RouteType == overrideRouteType;
                    }
                    else
                    {
                        // This only records whether some route of another type exists. Routes of
                        // the previous type are still collected here and dropped in the second
                        // pass.
                        hasOtherRouteType |= candidate.m_RouteType != previousRouteType;

                        isValidCandidate &= candidate.GetIsRowValid(rowIndex, numberOfRows);

                        // Chances at or below the small tolerance count as zero and are excluded,
                        // so a zero-weight route is never drawn.
                        isValidCandidate &= MathUtils.IsAboveZero(candidate.m_Chance, 0.000001f);
                    }

                    if (isValidCandidate)
                    {
                        validRoutes.Add(candidate);
                    }
                }

                // Create weightedbag
                WeightedBag<RouteDefinition> weightedBag = new WeightedBag<RouteDefinition>();
                foreach (RouteDefinition candidate in validRoutes)
                {
                    bool isValidCandidate = true;
                    // When another type exists anywhere in the biome, routes of the previous row's
                    // type get no weight. If every valid route has that type, the bag ends up
                    // empty.
                    if (hasOtherRouteType)
                    {
                        isValidCandidate &= candidate.m_RouteType != previousRouteType;
                    }

                    if (isValidCandidate)
                    {
                        float chance = candidate.m_Chance;

                        // The multiplier comes from the run stat looked up with the route's
                        // sub-keys (its id and type name). For example, a chance of 2 with a
                        // multiplier of 1.5 gives a weight of 3.
                        float chanceMultiplier = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.MAP_GENERATION_ROUTE_CHANCE_MULTIPLIER, candidate.ChanceMultiplierSubStatKeys);
                        weightedBag.AddValueWeight(candidate, chance * chanceMultiplier);
                    }
                }

                routeDefinition = weightedBag.GetRandomValue(randomIdentifier);

                // This can return null if the weightedBag has 0 total. For these cases, just default to the first element in the valid routes
                if (routeDefinition == null)
                {
                    // This fallback ignores the previous-type filter, so it can return a route of
                    // the previous row's type.
                    routeDefinition = ListUtils.First(validRoutes);
                }
            }

            return routeDefinition;
        }

        public static RouteDefinition GetTestRoute(BiomeDefinition biome)
        {
            RouteDefinition routeDefinition = null;
            // An empty override means no test route, and null is returned.
            string routeIdOverride = Singleton<MapGenerationOverridesMgr>.Instance.GetRouteIdOverride();
            if (!StringUtils.IsNullOrEmpty(routeIdOverride))
            {
                RouteDefinition routeOverride = SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.GetLibraryElement(routeIdOverride);
                if (routeOverride != null)
                {
                    // An override that names a known route outside this biome is logged and
                    // ignored, so the normal roll runs.
                    if (ListUtils.Contains(biome.Routes, routeOverride))
                    {
                        routeDefinition = routeOverride;
                    }
                    else
                    {
                        Debug.LogErrorFormat("MapGenOverrides: route id override defined: [{0}] does not exist in biome [{1}]", routeIdOverride, biome.m_Id);
                    }
                }
                else
                {
                    Debug.LogErrorFormat("MapGenOverrides: Invalid route id override defined: [{0}]", routeIdOverride);
                }
            }

            return routeDefinition;
        }
    }
}
