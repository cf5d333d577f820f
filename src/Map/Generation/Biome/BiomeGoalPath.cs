/*
 * Represents a path through generated rows as one chosen node index per row, and picks node
 * locations on it. RollGoalConformingNodeLocations compares the path with another one row by row,
 * so the picked set always includes a node the other path does not share. Contains and
 * GetNodeTypeCount read the same per-row indices.
 */
using System.Collections.Generic;
using Assets.Code.Math;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeGoalPath
    {
        private readonly List<int> m_nodeIndices;

        public BiomeGoalPath(List<int> nodeIndices)
        {
            // Copies the list so that later changes to the caller's list leave the path unchanged.
            m_nodeIndices = new List<int>(nodeIndices);
        }

        public List<NodeLocation> RollGoalConformingNodeLocations(int goalQty, BiomeGoalPath o, IRandomIdentifierContainer randomId)
        {
            var sameIndices = new List<int>();
            var differenceIndices = new List<int>();
            {
                var count = m_nodeIndices.Count;
                // Assumes the other path has at least as many rows as this one.
                for (var i = 0; i < count; i++)
                {
                    if (m_nodeIndices[i] == o.m_nodeIndices[i])
                    {
                        sameIndices.Add(i);
                    }
                    else
                    {
                        differenceIndices.Add(i);
                    }
                }
            }
            // For example, indices [0,1,2,1] against [0,2,2,0] give same rows 0 and 2 and
            // different rows 1 and 3. The first pick is row 1 or row 3, and a goalQty of 3 adds
            // two of the remaining three rows. A goalQty of 0 or 1 still returns exactly one
            // location.
            var nodeLocations = new List<NodeLocation>();
            //must unsafe remove the differences because it is the only guaranteed unique index
            var row = differenceIndices.PopRandomValueWithLastSwap(randomId);
            nodeLocations.Add(new NodeLocation(row, m_nodeIndices[row]));

            //add the remaining requested qty
            for (var j = 1; j < goalQty; j++)
            {
                // Each further row is drawn uniformly, without replacement, from the same and
                // different lists taken together as one range.
                var rollCount = RandomContainer.UpTo(randomId, sameIndices.Count + differenceIndices.Count);
                int index;
                if (rollCount < sameIndices.Count)
                {
                    index = sameIndices[rollCount];
                    sameIndices.RemoveAtWithLastSwap(rollCount);
                }
                else
                {
                    var differenceRollCount = rollCount - sameIndices.Count;
                    index = differenceIndices[differenceRollCount];
                    differenceIndices.RemoveAtWithLastSwap(differenceRollCount);
                }

                nodeLocations.Add(new NodeLocation(index, m_nodeIndices[index]));
            }

            return nodeLocations;
        }

        public bool Contains(NodeLocation location)
        {
            return m_nodeIndices[location.m_row] == location.m_nodeIndex;
        }

        public int GetNodeTypeCount(List<List<NodeType>> nodeTypes, NodeType countNodeType)
        {
            var count = 0;
            for (var i = 0; i < m_nodeIndices.Count; i++)
            {
                var nodeTypesInRow = nodeTypes[i];
                var nodeIndex = m_nodeIndices[i];
                // Rows whose chosen index lies beyond that row's node list are skipped rather than
                // counted.
                if (nodeIndex < nodeTypesInRow.Count && (nodeTypesInRow[nodeIndex] == countNodeType))
                    ++count;
            }

            return count;
        }
    }
}
