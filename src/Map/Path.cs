/*
 * Models one route through a lane: one segment from the start node into the lane and one from the
 * lane to the end node. The constructor attaches both segments to the lane and registers the path
 * on both nodes. CollectMapObjects builds the parallel RoadLists that the distance, projection,
 * intersection and gizmo queries iterate, so it must run before them.
 */
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Grid;
using Assets.Code.Game;
using Assets.Code.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Map
{
    public class Path
    {
        private Lane m_lane;
        private MapObjectNode m_start;
        private MapObjectNode m_end;

        private PathSegment m_startToLane;
        private PathSegment m_laneToEnd;
        private int m_startPathIndex;
        /// <summary>
        /// Passed together with the start index to the start segment's intersection-centric
        /// generation, which tells it this path's position among its siblings.
        /// </summary>
        private int m_totalNumberOfPathsFromStartNode;

        private List<RoadList> m_roadLists = new List<RoadList>();

        public Path(MapObjectNode start, Lane lane, MapObjectNode end, int startPathIndex, int totalNumberOfPathsFromStartNode)
        {
            m_lane = lane;
            m_start = start;
            m_end = end;
            m_startPathIndex = startPathIndex;
            m_totalNumberOfPathsFromStartNode = totalNumberOfPathsFromStartNode;
            m_startToLane = new PathSegment(this, start, lane, true);
            m_laneToEnd = new PathSegment(this, end, lane, false);

            // The lane keeps both segments, so it can reach the path from its incoming or outgoing
            // side.
            lane.SetIncomingPath(m_startToLane);
            lane.SetOutgoingPath(m_laneToEnd);

            // Registering on both nodes makes the path reachable from either end.
            start.AddOutgoingPath(this, lane);
            end.AddIncomingPath(this, lane);
        }

        public NodeType GetEndNodeType()
        {
            return m_end.GetNodeType();
        }

        public MapObjectNode GetEndNode()
        {
            return m_end;
        }

        public NodeType GetStartNodeType()
        {
            return m_start.GetNodeType();
        }

        public MapObjectNode GetStartNode()
        {
            return m_start;
        }

        public Lane GetLane()
        {
            return m_lane;
        }

        /// <summary>
        /// Only the currently active roads should have this function called, otherwise one will be created and destroyed immediately
        /// </summary>
        public void CreatePathsIfNeeded(Grid<MapObject> gridRef, int startBuffer, int endBuffer)
        {
            // The start side is generated around the intersection using this path's sibling index;
            // the end side is generated straight.
            m_startToLane.GenerateIntersectionCentricPathIfNeeded(gridRef, startBuffer, m_startPathIndex, m_totalNumberOfPathsFromStartNode);
            m_laneToEnd.GenerateStraightForwardPathIfNeeded(gridRef, endBuffer);
        }
        /// <summary>
        /// Only the currently active roads should have this function called, otherwise one will be created and destroyed immediately
        /// </summary>
        public IEnumerator CreatePathsIfNeededIterable(Grid<MapObject> gridRef, int startBuffer, int endBuffer)
        {
            m_startToLane.GenerateIntersectionCentricPathIfNeeded(gridRef, startBuffer, m_startPathIndex, m_totalNumberOfPathsFromStartNode);
            yield return null;
            m_laneToEnd.GenerateStraightForwardPathIfNeeded(gridRef, endBuffer);
            yield return null;
        }

        /// <summary>
        /// Both segments write into the same set, so cells they share appear once.
        /// </summary>
        public void AddRoadCoords(HashSet<Vector2Int> returnCoords)
        {
            m_startToLane.AddRoadCoords(returnCoords);
            m_laneToEnd.AddRoadCoords(returnCoords);
        }

        /// <summary>
        /// Compares every RoadList of this path with every RoadList of o; 2 and 3 lists give 6
        /// comparisons, and all results are concatenated. The two tolerances are 10% and 1% of the
        /// tile size.
        /// </summary>
        public List<RoadIntersection> GetIntersections(Path o)
        {
            List<RoadIntersection> pairs = new List<RoadIntersection>();
            foreach (RoadList startToLane in m_roadLists)
            {
                foreach (RoadList laneToEnd in o.m_roadLists)
                {
                    List<RoadIntersection> road = startToLane.GetIntersections(laneToEnd, GameConstants.TILE_SIZE * 0.1f, GameConstants.TILE_SIZE * 0.01f);
                    pairs.AddRange(road);
                }
            }

            return pairs;
        }

        public bool IsNear(Vector3 pos)
        {
            foreach (RoadList road in m_roadLists)
            {
                if (road.IsNear(pos))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each output list gets one entry per RoadList, in the same order, so their indexes line
        /// up. The projection is taken at percentage times length plus projectedDist; for example
        /// 0.25 on a 40-long road with projectedDist 5 gives distance 15.
        /// </summary>
        public void CollectNearestPointInfosAndProjectionsOnPath(Vector3 fromPos, float projectedDist, List<RoadPointInfo> outRoadPoints, List<Vector3> outProjections)
        {
            foreach (RoadList road in m_roadLists)
            {
                float percentage = 0;
                Vector3 _ = road.GetClosestPoint(fromPos, ref percentage);
                outRoadPoints.Add(road.GetRoadPointInfo(percentage));

                Vector3 projectedPoint;
                float distOnRoad = percentage * road.GetLength() + projectedDist;
                road.GetPointAtDistOrProjectForward(distOnRoad, out projectedPoint);
                outProjections.Add(projectedPoint);
            }
        }

        public void CollectNearestPointInfosOnPath(Vector3 fromPos, List<RoadPointInfo> outRoadPoints)
        {
            foreach (RoadList road in m_roadLists)
            {
                float percentage = 0;
                Vector3 _ = road.GetClosestPoint(fromPos, ref percentage);
                outRoadPoints.Add(road.GetRoadPointInfo(percentage));
            }
        }

        public void CollectProjectedPositionsOnPath(Vector3 fromPos, float projectedDist, List<Vector3> outPositions, List<Vector3> closestPositions)
        {
            foreach (RoadList road in m_roadLists)
            {
                float percentage = 0;
                Vector3 closestPos = road.GetClosestPoint(fromPos, ref percentage);
                // The closest position is read again with GetPoint at the same percentage, not
                // taken from the value GetClosestPoint returned.
                closestPositions.Add(road.GetPoint(percentage));

                float distOnRoad = percentage * road.GetLength() + projectedDist;
                Vector3 position;
                road.GetPointAtDistOrProjectForward(distOnRoad, out position);
                outPositions.Add(position);
            }
        }

        public void CollectMapObjects()
        {
            // The lists are built only once; later calls return immediately while they are
            // non-empty.
            if (m_roadLists.Count == 0)
            {
                m_startToLane.CollectMapObjectsAndRoads();
                m_laneToEnd.CollectMapObjectsAndRoads();

                // One RoadList is created per parallel index across both segments. For example, 2
                // parallel roads on one side and 3 on the other give RoadLists for indexes 0, 1
                // and 2.
                int maxCount = Mathf.Max(m_startToLane.GetMaxParallelRoads(), m_laneToEnd.GetMaxParallelRoads());
                IReadOnlyList<IReadOnlyList<Road>> StartToLaneRoads = m_startToLane.GetRoads();
                IReadOnlyList<IReadOnlyList<Road>> LaneToEndRoads = m_laneToEnd.GetRoads();

                for (int i = 0; i < maxCount; ++i)
                {
                    m_roadLists.Add(new RoadList(this, StartToLaneRoads, LaneToEndRoads, i));
                }
            }
        }

        /// <summary>
        /// Looks for the farthest distance at which every RoadList's point lies within
        /// distThreshold of the first list's point. Squared distances are compared. For targetDist
        /// 100 it tries 100, 91, 82 and so on, stepping down by 9% of targetDist. If no distance
        /// above zero agrees, the last point sampled is returned.
        /// </summary>
        public Vector3 GetFarthestSinglePositionsAtDist(float targetDist, float distThreshold, out float distanceOfPosition)
        {
            bool foundPos = false;
            float dist = targetDist * 0.09f;
            float threshold = distThreshold * distThreshold;
            int count = m_roadLists.Count;
            Vector3 pos = Vector3.zero;
            distanceOfPosition = targetDist;
            while (!foundPos && distanceOfPosition > 0)
            {
                foundPos = true;
                pos = m_roadLists.First().GetPointAtDist(distanceOfPosition);
                for (int i = 0; i < count; ++i)
                {
                    if ((m_roadLists[i].GetPointAtDist(distanceOfPosition) - pos).sqrMagnitude > threshold)
                    {
                        foundPos = false;
                        break;
                    }
                }

                distanceOfPosition = distanceOfPosition - dist;
            }

            return pos;
        }

        /// <summary>
        /// Uses the first RoadList that contains the spawn point's road. Example: with length 200,
        /// dist 50 gives 0.25, which is true for a spawn ratio of 0.4. Returns false when no list
        /// contains the road.
        /// </summary>
        public bool ContainsSpawnPointAfterDist(RoadEventSpawnPoint spawnPoint, float dist)
        {
            for (int i = m_roadLists.Count, j = 0; j < i; ++j)
            {
                if (m_roadLists[j].Contains(spawnPoint.GetRoad()))
                {
                    return dist / m_roadLists[j].GetLength() < spawnPoint.GetRatioOnRoadSegment();
                }
            }
            return false;
        }

        public IEnumerable<Cell<MapObject>> GetCells()
        {
            // Lazily yields the start segment's cells, then the end segment's cells; a cell shared
            // by both appears twice.
            return m_startToLane.GetCells().Concat(m_laneToEnd.GetCells());
        }

        public void OnDrawGizmos()
        {
            // Draws nothing until CollectMapObjects has built the RoadLists.
            foreach (RoadList road in m_roadLists)
            {
                road.OnDrawGizmos();
            }
        }
    }
}
