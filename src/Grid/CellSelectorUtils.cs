/*
 * Grid helpers that turn a list of offsets around a center cell into cells, or into the ring of
 * coordinates touching those cells. Neighbors are the eight positions around each offset,
 * collected in a set so that shared ones appear once. The shape's own positions are then removed
 * from the set.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils;

namespace Assets.Code.Grid
{
  public static class CellSelectorUtils
  {
    public static List<Cell<T>> CollectCells<T>( Cell<T> centerCell, List<Vector2Int> relativePositions ) where T : GridObject<T>
    {
      List<Cell<T>> cells = new List<Cell<T>>();
      Grid<T>       grid  = centerCell.GetGrid();
      Vector2Int    coords = centerCell.GetCoords();
      foreach ( Vector2Int pos in relativePositions )
      {
        // One entry per offset, in order; coordinates are not checked here, so out-of-range
        // handling is left to GetCell.
        cells.Add( grid.GetCell( coords + pos ) );
      }
      return cells;
    }

    public static HashSet<Vector2Int> GetNeighborCoords<T>( Cell<T> centerCell, List<Vector2Int> relativePositions ) where T : GridObject<T>
    {
      return GetNeighborCoords( centerCell.GetCoords(), relativePositions );
    }

    public static HashSet<Vector2Int> GetNeighborCoords( Vector2Int cellCoords, List<Vector2Int> relativePositions )
    {
      HashSet<Vector2Int> neighborCoords = new HashSet<Vector2Int>();
      Vector2Int          coords         = cellCoords;
      foreach ( Vector2Int pos in relativePositions )
      {
        // Example: center (5,5) with offsets (0,0) and (1,0) gives the 4x3 block from (4,4) to
        // (7,6), minus (5,5) and (6,5), which is ten coordinates.
        Vector2Int neighbor = coords + pos;
        neighborCoords.Add( neighbor + Vector2Int.up );
        neighborCoords.Add( neighbor + Vector2Int.down );
        neighborCoords.Add( neighbor + Vector2Int.left );
        neighborCoords.Add( neighbor + Vector2Int.right );
        neighborCoords.Add( neighbor + Vector2Int.one );
        neighborCoords.Add( neighbor + ( -Vector2Int.one ) );
        neighborCoords.Add( neighbor + new Vector2Int( 1, -1 ) );
        neighborCoords.Add( neighbor + new Vector2Int( -1, 1 ) );
      }

      foreach ( Vector2Int pos in relativePositions )
      {
        // Removal runs only after all additions, because a shape cell can also be a neighbor of
        // another shape cell.
        neighborCoords.Remove( coords + pos );
      }
      return neighborCoords;
    }

    public static List<Cell<T>> CollectNeighboringCells<T>( Cell<T> centerCell, List<Vector2Int> relativePositions ) where T : GridObject<T>
    {
      List<Cell<T>> neighborObjects = new List<Cell<T>>();
      Grid<T>       grid            = centerCell.GetGrid();
      // The order follows HashSet enumeration and is not tied to the offset order.
      foreach ( Vector2Int neighborCoords in GetNeighborCoords( centerCell, relativePositions ) )
      {
        neighborObjects.Add( grid.GetCell( neighborCoords ) );
      }
      return neighborObjects;
    }
  }
}
