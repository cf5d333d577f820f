/*
 * Sorts coordinates in ascending order of the placement value their EvaluationDecor currently
 * reports, so a sorted list ends with the highest value. Values are read through the shared
 * dictionary at each comparison, and both coordinates must have entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class ComparerTileDecor : IComparer<Vector2Int>
    {
        private IReadOnlyDictionary<Vector2Int, EvaluationDecor> m_tileEvaluationsRef;

        public ComparerTileDecor( IReadOnlyDictionary<Vector2Int, EvaluationDecor> tileEvaluations )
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
