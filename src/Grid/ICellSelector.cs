/*
 * Selects cells of a generic grid around a center cell. Neighbor coordinates come back as a
 * HashSet, so each coordinate appears only once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Grid
{
    public interface ICellSelector
    {
        List<Cell<T>> CollectCells<T>(Cell<T> centerCell) where T : GridObject<T>;
        HashSet<Vector2Int> GetNeighborCoords(Vector2Int coords);
        List<Cell<T>> CollectNeighboringCells<T>(Cell<T> centerCell) where T : GridObject<T>;
    }
}
