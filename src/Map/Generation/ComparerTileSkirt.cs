/*
 * Sorts coordinates in ascending order of the placement value their EvaluationSkirt currently
 * reports. Values are read through the shared dictionary at each comparison, and both coordinates
 * must have entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class ComparerTileSkirt : IComparer<Vector2Int>
    {
        private IReadOnlyDictionary<Vector2Int, EvaluationSkirt> m_tileEvaluationsRef;

        public ComparerTileSkirt( IReadOnlyDictionary<Vector2Int, EvaluationSkirt> tileEvaluations )
        {
            m_tileEvaluationsRef = tileEvaluations;
        }

        public int Compare( Vector2Int a, Vector2Int b )
        {
            return m_tileEvaluationsRef[a].GetTilePlacementValue()
                .CompareTo( m_tileEvaluationsRef[b].GetTilePlacementValue() );
        }
    }
}
