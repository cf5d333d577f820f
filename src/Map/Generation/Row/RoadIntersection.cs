/*
 * Models a place where two or more road lists meet and groups the roads' preview points into
 * bundles. Each road list is stored with the fraction of its length, its t from 0 to 1, where the
 * meeting happens. Positions and directions a given distance past the meeting come from that t
 * plus the distance divided by the list's length. BundleIntersectionPoints first finds one shared
 * advance distance at which roads 0 and 1 are far enough apart. It then places each previewable
 * road's point there and merges points that fall close together into a RoadIntersectionBundle.
 * Merge folds another intersection's roads into this one.
 */
using System.Collections.Generic;
using UnityEngine;

using Assets.Code.Math;

namespace Assets.Code.Map.Generation.Row
{
    public class RoadIntersection
    {
        private Vector3 m_intersectionPos;

        /// <summary>
        /// Parallel to m_roadListRatios: entry i of each belongs to the same road, so both are
        /// always added together to keep indexes aligned.
        /// </summary>
        private List<RoadList> m_roadLists = new List<RoadList>();
        private List<float> m_roadListRatios = new List<float>();

        private List<RoadIntersectionBundle> m_bundles = new List<RoadIntersectionBundle>();

        public RoadIntersection(RoadList firstRoadList, float firstRatio, RoadList secondRoadList, float secondRatio, Vector3 intersectionPos)
        {
            m_roadLists.Add(firstRoadList);
            m_roadLists.Add(secondRoadList);
            m_roadListRatios.Add(firstRatio);
            m_roadListRatios.Add(secondRatio);

            m_intersectionPos = intersectionPos;
        }

        public Vector3 GetPosition()
        {
            return m_intersectionPos;
        }

        public int GetNumberOfRoads()
        {
            return m_roadLists.Count;
        }

        /// <summary>
        /// Converts the distance to t by dividing by this list's length, then adds it to the
        /// meeting t. For example, a 50-long list met at t 0.2 and advanced 10 samples t 0.4.
        /// </summary>
        public Vector3 GetPosition(int roadIndex, float distToAdvance = 0)
        {
            RoadList roadList = m_roadLists[roadIndex];
            float roadListLength = roadList.GetLength();

            float roadListTAtNode = m_roadListRatios[roadIndex];
            float roadListTToAdvance = distToAdvance / roadListLength;

            return roadList.GetPoint(roadListTAtNode + roadListTToAdvance);
        }

        public NodeType GetNodeType(int roadIndex)
        {
            return m_roadLists[roadIndex].GetEndNodeType();
        }

        public MapObjectNode GetNode(int roadIndex)
        {
            return m_roadLists[roadIndex].GetEndNode();
        }

        /// <summary>
        /// Uses the same sample as GetPosition, and gives the perpendicular of the road tangent
        /// taken against world up.
        /// </summary>
        public Vector3 GetOffsetDir(int roadIndex, float distToAdvance = 0)
        {
            RoadList roadList = m_roadLists[roadIndex];
            float roadListLength = roadList.GetLength();

            float roadListTAtNode = m_roadListRatios[roadIndex];
            float roadListTToAdvance = distToAdvance / roadListLength;

            var dir = roadList.GetTangeant(roadListTAtNode + roadListTToAdvance);
            return Vector3Utils.GetNormalizedPerp(dir, Vector3.up);
        }

        /// <summary>
        /// Only roads 0 and 1 are measured. Starting at the range minimum, it steps forward by
        /// moveIncrement until their points are at least seperationDist apart, comparing squared
        /// distances. The max is checked before each step, so the result can pass it by one
        /// increment. With range 5..20 and step 1, two roads that never separate return 21.
        /// </summary>
        public float GetMoveForwardDist(float seperationDist, Range moveForwardDistRange, float moveIncrement)
        {
            float dist = 0;
            float sqrTotalSeperationDist = MathUtils.Squared(seperationDist);

            float currDistToAdvance = moveForwardDistRange.m_min;
            var posA = GetPosition(0, currDistToAdvance);
            var posB = GetPosition(1, currDistToAdvance);
            dist = Vector3Utils.DistanceSqr(posA, posB);

            while (dist < sqrTotalSeperationDist && currDistToAdvance <= moveForwardDistRange.m_max)
            {
                currDistToAdvance += moveIncrement;

                posA = GetPosition(0, currDistToAdvance);
                posB = GetPosition(1, currDistToAdvance);
                dist = Vector3Utils.DistanceSqr(posA, posB);
            }

            return currDistToAdvance;
        }

        /// <summary>
        /// Rebuilds the bundles from scratch. A road whose end node type has m_spawnPreview off
        /// gets no bundle. Each other road's point joins the first bundle whose stored position
        /// lies within mergeDist; otherwise it starts a new bundle, so bundle order follows road
        /// order. A bundle keeps its first road's position, so later roads are compared against
        /// that point, not an average.
        /// </summary>
        public void BundleIntersectionPoints(float mergeDist, float seperationDist, Range moveForwardDistRange, float moveIncrement)
        {
            m_bundles.Clear();

            float sqrMergeDist = MathUtils.Squared(mergeDist);
            float distToAdvance = GetMoveForwardDist(seperationDist, moveForwardDistRange, moveIncrement);

            int numRoadLists = m_roadLists.Count;
            for (int i = 0; i < numRoadLists; ++i)
            {
                if (GetNodeType(i).m_spawnPreview == false)
                    continue;

                var pos = GetPosition(i, distToAdvance);
                bool foundBundle = false;
                foreach (var bundle in m_bundles)
                {
                    var offsetPos = bundle.GetPosition();
                    var sqrDist = Vector3Utils.DistanceSqr(offsetPos, pos);
                    if (sqrDist < sqrMergeDist)
                    {
                        foundBundle = true;
                        var node = GetNode(i);
                        bundle.AddNode(node);
                        break;
                    }
                }

                if (foundBundle == false)
                {
                    var startNode = GetNode(i);
                    var offsetDir = GetOffsetDir(i, distToAdvance);
                    m_bundles.Add(new RoadIntersectionBundle(startNode, pos, offsetDir));
                }
            }
        }

        public IReadOnlyList<RoadList> GetRoadLists()
        {
            return m_roadLists;
        }

        public IReadOnlyList<float> GetRatios()
        {
            return m_roadListRatios;
        }

        public int GetNumberOfBundles()
        {
            return m_bundles.Count;
        }

        /// <summary>
        /// An index at or past the bundle count returns null instead of indexing the list.
        /// </summary>
        public RoadIntersectionBundle GetBundleAtIndex(int bundleAtIndex)
        {
            RoadIntersectionBundle res = null;
            if (bundleAtIndex < m_bundles.Count)
            {
                res = m_bundles[bundleAtIndex];
            }

            return res;
        }

        /// <summary>
        /// Roads are matched by end node, so a road from o that leads to a node already reached
        /// here is skipped. Each added road takes its ratio from o at the same index, which keeps
        /// the two lists aligned. Existing bundles are left as they were until
        /// BundleIntersectionPoints runs again.
        /// </summary>
        public void Merge(RoadIntersection o)
        {
            int numRoadLists = o.m_roadLists.Count;
            for (int i = 0; i < numRoadLists; ++i)
            {
                var roadList = o.m_roadLists[i];

                bool hasRoad = false;
                var endNode = roadList.GetEndNode();
                foreach (var existingRoadList in m_roadLists)
                {
                    if (existingRoadList.GetEndNode() == endNode)
                    {
                        hasRoad = true;
                        break;
                    }
                }

                if (hasRoad == false)
                {
                    m_roadLists.Add(roadList);
                    m_roadListRatios.Add(o.m_roadListRatios[i]);
                }
            }
        }
    }

    /// <summary>
    /// A cluster of intersection roads whose preview points lie close together. It holds the nodes
    /// those roads lead to, in the order added, with each node's type kept alongside. Its position
    /// and sideways direction are fixed by the first road.
    /// </summary>
    public class RoadIntersectionBundle
    {
        private Vector3 m_pos;
        private Vector3 m_offsetDir;

        private List<MapObjectNode> m_nodes = new List<MapObjectNode>();
        private List<NodeType> m_nodeTypes = new List<NodeType>();

        public RoadIntersectionBundle(MapObjectNode node, Vector3 pos, Vector3 offsetDir)
        {
            m_nodes.Add(node);
            m_nodeTypes.Add(node.GetNodeType());

            m_pos = pos;
            m_offsetDir = offsetDir.normalized;
        }

        public Vector3 GetPosition()
        {
            return m_pos;
        }

        public void AddNode(MapObjectNode node)
        {
            m_nodes.Add(node);
            m_nodeTypes.Add(node.GetNodeType());
        }

        /// <summary>
        /// Counts node types, which matches the node count because both lists only grow together.
        /// </summary>
        public int GetNumberOfNodes()
        {
            return m_nodeTypes.Count;
        }

        public IReadOnlyList<MapObjectNode> GetNodes()
        {
            return m_nodes;
        }

        public IReadOnlyList<NodeType> GetNodeTypes()
        {
            return m_nodeTypes;
        }

        public Vector3 GetOffsetDir()
        {
            return m_offsetDir;
        }
    }
}
