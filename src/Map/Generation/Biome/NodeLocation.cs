/*
 * A read-only pair of row and node index that locates a node, with a weighted Manhattan distance
 * and equality by value.
 */
using Assets.Code.Map.Generation;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    public class NodeLocation
    {
        public readonly int m_row;
        public readonly int m_nodeIndex;

        public NodeLocation(int row, int nodeIndex)
        {
            m_row = row;
            m_nodeIndex = nodeIndex;
        }

        /// <summary>
        /// A weighted sum of absolute differences. With the default weights, going from row 2,
        /// index 1 to row 4, index 3 gives 2*1 + 2*10 = 22, so a row step counts ten times as much
        /// as a step within a row.
        /// </summary>
        public int Distance(NodeLocation o, int nodeWeight = 1, int rowWeight = 10)
        {
            return Mathf.Abs(o.m_nodeIndex - m_nodeIndex) * nodeWeight + Mathf.Abs(o.m_row - m_row) * rowWeight;
        }

        public override bool Equals(object obj)
        {
            // A null argument returns false.
            NodeLocation other = (NodeLocation) obj;
            return other != null && other.IsSame(this);
        }

        public bool IsSame(NodeLocation o)
        {
            return m_row == o.m_row && m_nodeIndex == o.m_nodeIndex;
        }
    }
}
