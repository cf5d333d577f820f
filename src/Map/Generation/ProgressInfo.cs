/*
 * Records where a world position sits within a biome's row layout, so callers can query it later
 * without the live map objects. One constructor records a position standing on a node tile. The
 * other works out the same facts from the path segments under the position, choosing between node
 * and lane and computing the fraction covered along the lane. The row index and lane ratio then
 * feed the minimap ratios and the lane range checks, and every range check answers false while at
 * a node.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Map.Generation 
{
    public readonly struct ProgressInfo
    {
        /// <summary>
        /// Both constructors set this to true, so it is false only for a default-initialized value.
        /// </summary>
        public readonly bool IsValid;
        readonly int   m_biomeIndex;
        readonly bool  m_isAtNode;
        readonly int   m_rowIndex;
        readonly int   m_biomeRowCount;
        readonly int   m_nodeOrLaneIndex;
        readonly float m_ratio;
        readonly float m_travelRatio;

        public ProgressInfo(Biome.Biome biome, BiomeRow row, int biomeRowCount, TileNodeBhv node, Vector3 pos)
        {
            IsValid         = true;
            m_biomeIndex    = biome.GetBiomeIndex();
            m_isAtNode      = true;
            m_rowIndex      = row.GetRowIndex();
            m_nodeOrLaneIndex = node.GetIndexInRow();
            m_ratio         = 0;
            m_biomeRowCount = biomeRowCount;
            m_travelRatio   = biome.GetTravelRatio(pos);
        }
        public ProgressInfo(Biome.Biome biome, BiomeRow row, int biomeRowCount, HashSet<PathSegment> paths, Vector3 pos)
        {
            m_nodeOrLaneIndex = 0;
            m_ratio           = 0;
            IsValid           = true;
            m_biomeIndex      = biome.GetBiomeIndex();
            m_rowIndex        = row.GetRowIndex();
            m_isAtNode        = false;
            m_biomeRowCount   = biomeRowCount;
            m_travelRatio     = biome.GetTravelRatio(pos);

            // With no paths the error is logged and the value stays valid, describing a lane
            // position with index 0 and ratio 0.
            if (paths.Count == 0)
            {
                Debug.LogError("Progress Info found no paths where player currently is");
                return;
            }

            int rowIndex = paths.First().GetLane().GetIndex();

            // A lane index that differs from the first segment's means the segments span several
            // lanes, and the position is then treated as being at a node.
            foreach (PathSegment path in paths)
            {
                int pathLaneIndex = path.GetLane().GetIndex();
                if (pathLaneIndex != rowIndex)
                    m_isAtNode = true;
            }

            if (m_isAtNode)
            {
                // When the first segment does not run from node to lane, the node reached is
                // counted in the following row.
                if(!paths.First().IsNodeToLane())
                    m_rowIndex++;
                m_nodeOrLaneIndex = paths.First().GetNodeTile().GetIndexInRow();
                m_ratio = 0;
                return;
            }

            m_nodeOrLaneIndex = paths.First().GetLane().GetIndex();
            // Each lane is split into halves: the node-to-lane segment maps to 0 to 0.5 and the
            // other to 0.5 to 1. A birds-eye ratio of 0.4 gives 0.2 on the first and 0.7 on the
            // second.
            m_ratio = paths.First().GetBirdsEyeRatio(pos)*0.5f;
            if (!paths.First().IsNodeToLane())
                m_ratio += 0.5f;
        }

        public bool IsAtNode()
        {
            return m_isAtNode;
        }

        /// <summary>
        /// Both ends are inclusive, and the result is false while at a node.
        /// </summary>
        public bool IsWithinRatioRangeOfLane(Math.Range ratioRange)
        {
            return !m_isAtNode && m_ratio >= ratioRange.m_min && m_ratio <= ratioRange.m_max;
        }

        public bool IsBeforeRatioOfLane(float ratio)
        {
            return !m_isAtNode && m_ratio <= ratio;
        }

        public bool IsPastRatioOfLane(float ratio)
        {
            return !m_isAtNode && m_ratio >= ratio;
        }

        public int GetRowIndex() { return m_rowIndex; }
        public int GetBiomeIndex() { return m_biomeIndex; }
        public int GetIndex() { return m_nodeOrLaneIndex; }
        public float GetBiomeTravelRatio() { return m_travelRatio; }
        public float GetMinimapRatioBetweenRows() { return m_ratio; }
        public float GetMinimapRatioBetweenBiomes()
        {
            // Each row takes an equal share of the biome, and Max keeps a zero row count from
            // dividing by zero. With 4 rows, row 2 and ratio 0.5 give 0.25 × 2.5 = 0.625.
            float biomeRatio = 1f / Mathf.Max(1, m_biomeRowCount);
            return biomeRatio * m_rowIndex +
                   m_ratio * biomeRatio;
        }

        public int GetRowCount()
        {
            return m_biomeRowCount;
        }
    }
}
