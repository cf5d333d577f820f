/*
 * Represents one continuous route as an ordered chain of roads. Any point on it is addressed by a
 * single t from 0 to 1 over the summed approximate road lengths. GetRoadAtT turns a route-wide t
 * into a road plus a local t, and the point, tangent, width and info queries build on it.
 * GetIntersections walks this route in fixed steps against another RoadList and creates
 * RoadIntersection objects, which later call back into GetPoint, GetTangeant and GetLength. End
 * node data comes from the parent Path.
 */
using System.Collections.Generic;
using UnityEngine;

using Assets.Code.Math;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Row
{
    public class RoadList
    {
        private Path m_parent;
        private float m_totalLength;

        private List<Road> m_roads = new List<Road>();

        /// <summary>
        /// Picks one road per group, first from the node-to-lane groups, then from the lane-to-node
        /// groups. The index is clamped to the group's last road, so index 2 in a two-road group
        /// picks road 1. A road already taken is not added again, so a shared road counts once
        /// toward the total length.
        /// </summary>
        public RoadList(Path parent, IReadOnlyList<IReadOnlyList<Road>> nodeToLaneRoads, IReadOnlyList<IReadOnlyList<Road>> laneToNodeRoads, int index)
        {
            m_parent = parent;

            foreach (var roadList in nodeToLaneRoads.FollowedBy(laneToNodeRoads))
            {
                int safeIndex = MathUtils.Min(index, roadList.Count - 1);

                var road = roadList[safeIndex];
                if (m_roads.Contains(road) == false)
                {
                    m_roads.Add(road);
                    m_totalLength += road.GetApproxLength();
                }
            }
        }

        /// <summary>
        /// Samples this route every distIncrement of distance and records where it moves away from
        /// o. wasNear starts true, so a route that begins alongside o and then passes distThreshold
        /// records an intersection at the first sample past the threshold. Leaving o's near region
        /// entirely resets wasNear, and nothing is recorded there. This route's ratio is currDist,
        /// which is t over the whole route; o's ratio comes from its closest point.
        /// </summary>
        public List<RoadIntersection> GetIntersections(RoadList o, float distIncrement, float distThreshold)
        {
            var roadIntersections = new List<RoadIntersection>();

            int roadIndex = 0;
            float roadTLength = m_roads[roadIndex].GetApproxLength() / m_totalLength;

            bool wasNear = true;

            float currDist = 0;
            float currT = 0.0f;

            // The t step per sample: distIncrement 1 on a 50-long route gives 0.02.
            float inverseTotalLength = distIncrement / m_totalLength;

            // Holds the index of the last road in o found close, so later samples search o from
            // that road onward only.
            int roadIndexRef = 0;

            while (roadIndex < m_roads.Count)
            {
                // currT is local to the current road's share of t. When it overruns that share, it
                // rolls into the next road, and running past the last road ends the walk.
                while (currT > roadTLength)
                {
                    currT -= roadTLength;
                    roadIndex++;

                    if (roadIndex >= m_roads.Count)
                    {
                        return roadIntersections;
                    }
                    roadTLength = m_roads[roadIndex].GetApproxLength() / m_totalLength;
                }

                var road = m_roads[roadIndex];
                // Rescales to 0..1 within the road. A road holding 0.25 of the route, sampled at
                // currT 0.1, is read at its own t 0.4.
                float roadT = currT / roadTLength;

                var pos = road.GetPoint(roadT);

                if (o.IsNear(pos))
                {
                    bool isNear = o.IsCloserToPointThan(pos, distThreshold, ref roadIndexRef);
                    if (wasNear && isNear == false)
                    {
                        float otherT = 0;
                        o.GetClosestPoint(pos, ref otherT);

                        roadIntersections.Add(new RoadIntersection(this, currDist, o, otherT, pos));
                    }
                    wasNear = isNear;
                }
                else
                {
                    wasNear = false;
                }

                currT += inverseTotalLength;
                currDist += inverseTotalLength;
            }

            return roadIntersections;
        }

        public bool Contains(Road road)
        {
            return m_roads.Contains(road);
        }

        /// <summary>
        /// Adds a distance in t units: on a 40-long route, t 0.25 projected by 10 gives 0.5.
        /// GetDistAtT does the reverse scaling.
        /// </summary>
        public float GetProjectedT(float t, float projectedDist)
        {
            return t + projectedDist / m_totalLength;
        }

        public float GetDistAtT(float t)
        {
            return (m_totalLength * t);
        }

        public Vector3 GetPoint(float t)
        {
            float roadT = 0;
            return GetRoadAtT(t, ref roadT).GetPoint(roadT);
        }

        public Vector3 GetPointAtDist(float targetDist)
        {
            return GetPoint(targetDist / m_totalLength);
        }

        // if outside lane, returns result as projection at end of lane
        // returns false if projected
        public bool GetPointAtDistOrProjectForward(float targetDist, out Vector3 outPoint)
        {
            if (targetDist <= m_totalLength)
            {
                outPoint = GetPoint(targetDist / m_totalLength);
                return true;
            }

            var lastRoad = m_roads.Last();
            var tangent = lastRoad.GetTangent(1.0f);

            // The overshoot scales the end tangent: a target of 45 on a 40-long route adds the
            // tangent times 5 to the last road's end point.
            outPoint = lastRoad.GetPoint(1.0f) + tangent * (targetDist - m_totalLength);
            return false;
        }

        public Vector3 GetTangeant(float t)
        {
            float roadT = 0;
            return GetRoadAtT(t, ref roadT).GetTangent(roadT);
        }

        public float GetRoadWidth(float t)
        {
            float roadT = 0;
            return GetRoadAtT(t, ref roadT).GetRoadWidth(roadT);
        }

        public RoadPointInfo GetRoadPointInfo(float t)
        {
            float roadT = 0;
            return GetRoadAtT(t, ref roadT).GetRoadPointInfo(roadT);
        }

        /// <summary>
        /// Walks cumulative lengths until one exceeds the target distance, then returns that road
        /// and the local fraction within it. For roads 10 and 30 long at t 0.5, the target is 20
        /// and the first road ends at 10. The second road is chosen with roadT (20 − 10) / 30 ≈
        /// 0.33. A t above 1 lands on the last road with roadT above 1.
        /// </summary>
        public Road GetRoadAtT(float t, ref float roadT)
        {
            float targetDist = t * m_totalLength;

            Road result = m_roads[0];
            float prevDist = 0;
            float dist = result.GetApproxLength();

            for (int i = 1; i < m_roads.Count; ++i)
            {
                if (dist > targetDist)
                {
                    break;
                }

                result = m_roads[i];
                prevDist = dist;
                dist = prevDist + result.GetApproxLength();
            }
            roadT = (targetDist - prevDist) / (dist - prevDist);

            return result;
        }

        public bool IsNear(Vector3 pos)
        {
            int numRoads = m_roads.Count;
            for (int i = 0; i < numRoads; ++i)
            {
                if (m_roads[i].IsNearRoad(pos))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches from roadIndexRef onward and, on a hit, moves roadIndexRef to the matching
        /// road; a miss leaves it unchanged.
        /// </summary>
        public bool IsCloserToPointThan(Vector3 pos, float dist, ref int roadIndexRef)
        {
            int numRoads = m_roads.Count;
            for (int i = roadIndexRef; i < numRoads; ++i)
            {
                if (m_roads[i].IsCloserToPointThan(pos, dist))
                {
                    roadIndexRef = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the closest point and sets t to its position over the whole route. A hit at
        /// roadT 0.5 on the second of roads 10 and 30 long gives (0.5 × 30 + 10) / 40 = 0.625. Near
        /// roads are tried first. If none is near, every road is checked; otherwise a far road is
        /// checked only when its sphere bound could beat the best near distance.
        /// </summary>
        public Vector3 GetClosestPoint(Vector3 pos, ref float t)
        {
            t = 0;

            float result = float.MaxValue;
            Vector3 resultPoint = new Vector3();

            float roadT = 0.0f;

            float totalLengthSoFar = 0;
            foreach (var road in m_roads)
            {
                var roadLength = road.GetApproxLength();

                if (road.IsNearRoad(pos))
                {
                    var posAlongRoad = road.GetClosestPoint(pos, ref roadT);

                    var dist = Vector3Utils.DistanceSqr(posAlongRoad, pos);
                    if (dist < result)
                    {
                        result = dist;
                        resultPoint = posAlongRoad;
                        t = (roadT * roadLength + totalLengthSoFar) / m_totalLength;
                    }
                }
                totalLengthSoFar += roadLength;
            }

            // if didn't find nearby - find absolute closest (can happen if not near at all or same road different directions)
            totalLengthSoFar = 0;
            if (result == float.MaxValue)
            {
                foreach (var road in m_roads)
                {
                    var roadLength = road.GetApproxLength();

                    var posAlongRoad = road.GetClosestPoint(pos, ref roadT);
                    var dist = Vector3Utils.DistanceSqr(posAlongRoad, pos);
                    if (dist < result)
                    {
                        result = dist;
                        resultPoint = posAlongRoad;
                        t = (roadT * roadLength + totalLengthSoFar) / m_totalLength;
                    }
                    totalLengthSoFar += roadLength;
                }

                return resultPoint;
            }
            else
            {
                // The sphere bounds and the later comparisons use plain distance, so the squared
                // best is converted once here.
                float sqrtResult = EaseUtils.Sqrt(result);

                // this attempts to find the remaining closest point - didn't check all roads before as there could be a closer road up ahead
                totalLengthSoFar = 0;
                foreach (var road in m_roads)
                {
                    var roadLength = road.GetApproxLength();

                    if (road.IsNearRoad(pos) == false)
                    {
                        var closestDistFromSpheres = road.GetClosestDistanceFromSpheres(pos);
                        if (closestDistFromSpheres < sqrtResult)
                        {
                            var posAlongRoad = road.GetClosestPoint(pos, ref roadT);
                            var dist = Vector3Utils.Distance(posAlongRoad, pos);
                            if (dist < sqrtResult)
                            {
                                sqrtResult = dist;
                                resultPoint = posAlongRoad;
                                t = (roadT * roadLength + totalLengthSoFar) / m_totalLength;
                            }
                        }
                    }
                    totalLengthSoFar += roadLength;
                }

                return resultPoint;
            }
        }

        public float GetLength()
        {
            return m_totalLength;
        }

        public NodeType GetEndNodeType()
        {
            return m_parent.GetEndNodeType();
        }

        public MapObjectNode GetEndNode()
        {
            return m_parent.GetEndNode();
        }

        /// <summary>
        /// Labels the route start with "0" raised 2.5 above the road, then lets each road draw
        /// itself given its offset along the route. The summed length is then compared with the
        /// stored total.
        /// </summary>
        public void OnDrawGizmos()
        {
            float totalLengthSoFar = 0;

            const float HEIGHT_ABOVE_ROAD = 2.5f;
            var offsetPos = Vector3.up * HEIGHT_ABOVE_ROAD;
            GizmoUtils.DrawText(m_roads.First().GetPoint(0.0f) + offsetPos, "0", Color.green, TextAnchor.MiddleCenter, 12);

            foreach (var road in m_roads)
            {
                road.OnDrawPathGizmos(totalLengthSoFar, m_totalLength); // for troubleshooting
                totalLengthSoFar += road.GetApproxLength();
            }

            if (totalLengthSoFar != m_totalLength)
            {
                Debug.LogError("roadlist missmatch");
            }

        }
    }

    public class RoadProgressInfo
    {
        private Road m_road;
        private float m_ratio;

        public RoadProgressInfo(Road road, float ratio)
        {
            m_road = road;
            m_ratio = ratio;
        }
    }
}
