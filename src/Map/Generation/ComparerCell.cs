/*
 * Orders grid coordinates for a best-first path search by an estimated total cost: the stored cost
 * to reach the cell plus its Manhattan distance to the target. The two totals are compared with
 * CompareUtils.CompareFloats. For example, a cell at (2,0) with stored cost 3 and target (5,4)
 * scores 3 + 3 + 4 = 10.
 */
using System.Collections.Generic;
using Assets.Code.Math;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class ComparerCell : IComparer<Vector2Int>
    {
        private Vector2Int m_targetCoords;
        /// <summary>
        /// Read through this reference at every comparison, so costs the caller changes later are
        /// used. Each compared coordinate needs an entry, or the indexer throws.
        /// </summary>
        private IReadOnlyDictionary<Vector2Int, float> m_cellGValRef;

        public ComparerCell( IReadOnlyDictionary<Vector2Int, float> cellGValRef, Vector2Int targetCoords )
        {
            m_targetCoords = targetCoords;
            m_cellGValRef = cellGValRef;
        }

        public int Compare( Vector2Int a, Vector2Int b )
        {
            float valProgressA = m_cellGValRef[a] + Vector2Utils.GetManhattanDist( a, m_targetCoords );
            float valProgressB = m_cellGValRef[b] + Vector2Utils.GetManhattanDist( b, m_targetCoords );
            return CompareUtils.CompareFloats( valProgressA, valProgressB );
        }
    }
}
