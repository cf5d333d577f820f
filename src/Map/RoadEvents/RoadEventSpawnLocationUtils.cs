/*
 * Maps each road event spawn lane to a signed sideways offset ratio read from the driving rules:
 * left lanes are negative, right lanes positive, and the centre is zero.
 */
using Assets.Code.Game;
using Assets.Code.Rules;
using UnityEngine;

namespace Assets.Code.Map.RoadEvents
{
    public static class RoadEventSpawnLocationUtils
    {

        /// <summary>
        /// Converts a spawn location into a offset factor for a road event to be placed in
        /// </summary>
        public static float GetOffset(this RoadEventSpawnLocation spawnlocation)
        {
            switch (spawnlocation)
            {
                case RoadEventSpawnLocation.FAR_LEFT:
                    return -RulesManager.GetRules<DrivingRules>().m_farSideRoadEventDistRatio;
                case RoadEventSpawnLocation.LEFT:
                    return -RulesManager.GetRules<DrivingRules>().m_sideRoadEventDistRatio;
                case RoadEventSpawnLocation.CENTER:
                    return 0;
                case RoadEventSpawnLocation.RIGHT:
                    return RulesManager.GetRules<DrivingRules>().m_sideRoadEventDistRatio;
                case RoadEventSpawnLocation.FAR_RIGHT:
                    return RulesManager.GetRules<DrivingRules>().m_farSideRoadEventDistRatio;
                default:
                    Debug.LogError("Added new RoadEventSpawnLocation without providing a proper offset");
                    return 0;
            }
        }
    }
}
