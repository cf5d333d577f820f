/*
 * Bundles road data for driving: a range, an intersection flag, the closest road point, and lists
 * of nearby road points and projection vectors, all fixed at construction.
 */
using System.Collections.Generic;
using Assets.Code.Map;
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    public class DrivingRoadContext
    {
        public readonly Range                        m_range;
        public readonly bool                         m_inIntersection;
        public readonly RoadPointInfo                m_closestRoadPoint;
        public readonly IReadOnlyList<RoadPointInfo> m_closeRoadPoints;
        public readonly IReadOnlyList<Vector3>       m_closeRoadProjections;

        public DrivingRoadContext(Range range, bool inIntersection, RoadPointInfo closestRoadPoint, List<RoadPointInfo> closeRoadPoints, List<Vector3> closeRoadProjections)
        {
            m_range                = range;
            m_inIntersection       = inIntersection;
            m_closestRoadPoint     = closestRoadPoint;
            // The caller's lists are stored by reference, so later changes to them show through
            // these read-only views.
            m_closeRoadPoints      = closeRoadPoints;
            m_closeRoadProjections = closeRoadProjections;
        }

        public bool HasClosestRoad()
        {
            // False when no closest road point was passed in.
            return m_closestRoadPoint != null;
        }
    }
}
