/*
 * Sorts coordinates by the placement value of each one's EvaluationRoad, highest first. The values
 * are read at each comparison from a dictionary that must hold both keys.
 */
using System.Collections.Generic;
using Assets.Code.Map.Generation.Row;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class ComparerTileRoad : IComparer<Vector2Int>
    {
        private IReadOnlyDictionary<Vector2Int, EvaluationRoad> m_tileEvaluationsRef;

        public ComparerTileRoad( IReadOnlyDictionary<Vector2Int, EvaluationRoad> tileEvaluations )
        {
            m_tileEvaluationsRef = tileEvaluations;
        }

        public int Compare( Vector2Int a, Vector2Int b )
        {
            // Calling CompareTo on b's value flips the order: a value of 5 for a and 2 for b gives
            // a negative result, so a comes first.
            return m_tileEvaluationsRef[b].GetTilePlacementValue()
                .CompareTo( m_tileEvaluationsRef[a].GetTilePlacementValue() ); // Invert order
        }
    }
}
