/*
 * Holds a shape's tile offsets around a center cell and turns them in place so each orientation of
 * the shape can be tested, listed and applied on a grid. Create, drawing from a shared pool,
 * copies the offsets, flip flag and rotation type from a GridShapeDescription. Rotate and Flip
 * then rewrite the offsets list itself, so every query (Fits, AddCoords, CollectCells, neighbor
 * lookups) answers for whatever orientation the selector is currently in. AddPermutations walks
 * all orientations and ends in the one it started from. ApplyPermutation turns from the current
 * orientation, so its result depends on any earlier turn.
 */
using System.Collections.Generic;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using UnityEngine;

namespace Assets.Code.Grid
{
public class GridCellSelector : ICellSelector, IFreeable
{
    /// <summary>
    /// Shared by all selectors: Free returns an instance here and Create takes one out, so an
    /// instance can still carry a previous shape's state.
    /// </summary>
    public static Pool<GridCellSelector> Pool = new Pool<GridCellSelector>(100);
    public static GridCellSelector Create(GridShapeDescription shapeDesc)
    {
        // A pooled instance may still hold an earlier shape's data, so every field is reset below,
        // and the offsets are cleared before the description adds its own.
        GridCellSelector cellSelector = Pool.Create();
        cellSelector.m_shapeDesc = shapeDesc;
        cellSelector.m_canFlip = shapeDesc.CanFlip();
        cellSelector.m_rotationType = shapeDesc.GetRotationType();
        cellSelector.m_tilePositions.Clear();
        shapeDesc.AddTilePositions(cellSelector.m_tilePositions);
        // The count is how many single Rotate steps make one full cycle: four quarter turns for
        // R_90, two half turns for R_180, and one for NONE or any other value, where Rotate
        // changes nothing.
        switch (cellSelector.m_rotationType)
        {
        case GridRotationType.R_90: cellSelector.m_rotationCount = 4; break;
        case GridRotationType.R_180: cellSelector.m_rotationCount = 2; break;
        default:
        case GridRotationType.NONE: cellSelector.m_rotationCount = 1; break;
        }
        return cellSelector;
    }

    // List of cell coordinates relative to the center cell
    private List<Vector2Int> m_tilePositions = new List<Vector2Int>();
    private GridShapeDescription m_shapeDesc;
    private bool m_canFlip;
    private GridRotationType m_rotationType;
    private int m_rotationCount;
    

    /// <summary>
    /// Flips before rotating, matching AddPermutations, where flipped entries come from flipping
    /// first and then rotating i times. The change is applied on top of the current offsets, so
    /// applying two permutations in a row compounds them.
    /// </summary>
    public void ApplyPermutation(ShapePermutation permutation)
    {
        if (permutation.m_flipped)
            Flip();
        Rotate(permutation.m_angle);
    }

    public void AddPermutations(List<ShapePermutation> returnPermutations)
    {
        // Each pass records the current orientation as index i and then turns one step; after
        // m_rotationCount steps the offsets are back where they started. With R_90 and flipping
        // allowed this adds 8 entries, with R_180 and no flipping 2.
        for (int i=0;i<m_rotationCount;++i)
        {
            returnPermutations.Add(ShapePermutation.Create(m_shapeDesc, 
                RotationAngle.FromGridRotationType(m_rotationType, i),false));
            Rotate();
        }
        if (m_canFlip)
        {
            Flip();
            for (int i=0;i<m_rotationCount;++i)
            {
                returnPermutations.Add(ShapePermutation.Create(m_shapeDesc, 
                    RotationAngle.FromGridRotationType(m_rotationType, i),true));
                Rotate();
            }
            // Flips back so the selector leaves in the unflipped orientation it came in with.
            Flip();
        }
    }
    /// <summary>
    /// Same walk as the overload above, but an orientation is added only when every one of its
    /// cells passes canPlaceOnCell at centerCell. The selector still turns through every step, so
    /// it ends in its starting orientation even when nothing fits.
    /// </summary>
    public void AddPermutations<T>(Cell<T> centerCell, System.Func<Cell<T>, bool> canPlaceOnCell, 
        List<ShapePermutation> returnPermutations) where T : GridObject<T>
    {
        for (int i=0;i<m_rotationCount;++i)
        {
            if (Fits(centerCell, canPlaceOnCell))
                returnPermutations.Add(ShapePermutation.Create(m_shapeDesc,
                    RotationAngle.FromGridRotationType(m_rotationType, i),false));
            Rotate();
        }
        if (m_canFlip)
        {
            Flip();
            for (int i=0;i<m_rotationCount;++i)
            {
                if (Fits(centerCell, canPlaceOnCell))
                returnPermutations.Add(ShapePermutation.Create(m_shapeDesc,
                    RotationAngle.FromGridRotationType(m_rotationType, i),true));
                Rotate();
            }
            Flip();
        }
    }

    public List<ShapePermutation> GetPermutations<T>(Cell<T> centerCell, 
        System.Func<Cell<T>, bool> canPlaceOnCell) where T : GridObject<T>
    {
        List<ShapePermutation> returnPermutations = new List<ShapePermutation>();
        AddPermutations(centerCell, canPlaceOnCell, returnPermutations);
        return returnPermutations;
    }

    public bool Fits<T>(Cell<T> centerCell) where T : GridObject<T>
    {
        var coords = centerCell.GetCoords();
        return Fits(centerCell.GetGrid(), coords.x, coords.y);
    }
    /// <summary>
    /// Checks each offset from (col,row); a null cell, such as one outside the grid, or a cell that
    /// is not free ends the check with false at once. A shape with no offsets fits anywhere.
    /// </summary>
    public bool Fits<T>(Grid<T> gridRef, int col, int row) where T : GridObject<T>
    {
        var coords = new Vector2Int(col, row);
        foreach (var localCoords in m_tilePositions)
        {
            var selectedCoords = coords + localCoords;
            var cell = gridRef.GetCell(selectedCoords);
            if (cell == null || !cell.IsFree())
                return false;
        }
        return true;
    }

    public bool Fits<T>(Cell<T> centerCell, System.Func<Cell<T>, bool> condition) where T : GridObject<T>
    {
        var coords = centerCell.GetCoords();
        return Fits(centerCell.GetGrid(), coords.x, coords.y, condition);
    }
    /// <summary>
    /// Same as the overload above except the caller's condition replaces IsFree, so a caller can
    /// accept occupied cells or reject free ones.
    /// </summary>
    public bool Fits<T>(Grid<T> gridRef, int col, int row, System.Func<Cell<T>, bool> condition) where T : GridObject<T>
    {
        var coords = new Vector2Int(col, row);
        foreach (var localCoords in m_tilePositions)
        {
            var selectedCoords = coords + localCoords;
            var cell = gridRef.GetCell(selectedCoords);
            if (cell == null || !condition(cell))
                return false;
        }
        return true;
    }

    public List<Vector2Int> GetCoords(Vector2Int centerCoords)
    {
        var returnCoords = new List<Vector2Int>();
        AddCoords(centerCoords, returnCoords);
        return returnCoords;
    }

    /// <summary>
    /// Adds the offsets shifted to centerCoords without any bounds check, so offset (-1,0) at
    /// center (0,2) gives (-1,2), which lies left of column 0.
    /// </summary>
    public void AddCoords(Vector2Int centerCoords, ICollection<Vector2Int> returnCoords)
    {
        foreach (var localCoords in m_tilePositions)
        {
            returnCoords.Add(localCoords + centerCoords);
        }
    }

    public List<Cell<T>> CollectCells<T>(Cell<T> centerCell) where T : GridObject<T>
    {
        return CellSelectorUtils.CollectCells(centerCell, m_tilePositions);
    }
    public List<Cell<T>> CollectCells<T>(Vector2Int coords, Grid<T> grid) where T : GridObject<T>
    {
        return CollectCells(grid.GetCell(coords));
    }

    public HashSet<Vector2Int> GetNeighborCoords(Vector2Int coords)
    {
        return CellSelectorUtils.GetNeighborCoords(coords, m_tilePositions);
    }
    
    public List<Cell<T>> CollectNeighboringCells<T>(Cell<T> centerCell) where T : GridObject<T>
    {
        return CellSelectorUtils.CollectNeighboringCells(centerCell, m_tilePositions);
    }

    public bool CanFlip() { return m_canFlip; }
    public int GetRotationCount() { return m_rotationCount; }

    /// <summary>
    /// Turns the offsets by one step of the shape's own rotation type; with NONE no case matches
    /// and the offsets stay as they are.
    /// </summary>
    public void Rotate()
    {
        int count = m_tilePositions.Count;
        switch (m_rotationType)
        {
        case GridRotationType.R_90:
            for (int i=0;i<count;++i)
                m_tilePositions[i] = m_tilePositions[i].GetNegPerp();
            break; // I.e. Rotate by 90 deg.
        case GridRotationType.R_180:
            for (int i=0;i<count;++i)
                m_tilePositions[i] = m_tilePositions[i].GetNeg();
            break; // I.e. Rotate by 180 deg.
        }
    }
    
    /// <summary>
    /// Turns by an absolute angle in a single step instead of repeated Rotate calls; an angle
    /// matching none of the three cases leaves the offsets unchanged.
    /// </summary>
    private void Rotate(RotationAngle angle)
    {
        int count = m_tilePositions.Count;
        if (angle == RotationAngle.Rotate_90)
        {
            for (int i=0;i<count;++i)
                m_tilePositions[i] = m_tilePositions[i].GetNegPerp();
            return;
        }
        if (angle == RotationAngle.Rotate_180)
        {
            for (int i=0;i<count;++i) 
                m_tilePositions[i] = m_tilePositions[i].GetNeg();
            return;
        }
        if (angle == RotationAngle.Rotate_270)
        {
            for (int i=0;i<count;++i) 
                m_tilePositions[i] = m_tilePositions[i].GetPerp();
        }
    }

    /// <summary>
    /// Does nothing when the shape cannot flip, so ApplyPermutation with a flipped permutation
    /// leaves such a shape unmirrored.
    /// </summary>
    public void Flip()
    {
        if (m_canFlip)
        {
            int count = m_tilePositions.Count;
            for (int i=0;i<count;++i) 
                m_tilePositions[i] = m_tilePositions[i].GetFlipX();
        }
    }
    
    /// <summary>
    /// Only returns the instance to the pool; the offsets are kept until the next Create clears
    /// them.
    /// </summary>
    public void Free()
    {
        Pool.Free(this);
    }
}

} // namespace Assets.Code.Grid
