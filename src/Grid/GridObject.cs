/*
 * Base for an object that occupies a set of grid cells, with T as the derived type itself so cells
 * can be handed the concrete object. Construction resolves a shape permutation against a main cell
 * into the occupied coordinates and cells. Attach and Detach then register or unregister the
 * object with each of those cells, each doing nothing if already in the requested state.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.Math;

namespace Assets.Code.Grid
{
public class GridObject<T> where T : GridObject<T>
{
    /// <summary>
    /// The result of this as T, null if the runtime type is not T; passed to cells on attach and
    /// detach.
    /// </summary>
    private T m_castedThis;
    private int m_mainCellIndex;
    private bool m_isAttaching = false;
    private bool m_isAttached = false;
    private bool m_isFlipped = false;
    private List<Vector2Int> m_coords = new List<Vector2Int>();
    private List<Cell<T>> m_cells = new List<Cell<T>>();

    public GridObject(Cell<T> mainCell, ShapePermutation permutation)
    {
        Initialize(mainCell, permutation);
    }

    public GridObject(Cell<T> mainCell, GridShapeDescription shape)
    {
        // The temporary permutation goes back to its pool once Initialize has read from it.
        var permutation = ShapePermutation.Create(shape);
        Initialize(mainCell, permutation);
        permutation.Free();
    }

    private void Initialize(Cell<T> mainCell, ShapePermutation permutation)
    {
        m_castedThis = this as T;
        m_mainCellIndex = permutation.GetMainCellIndex();
        m_coords = permutation.GetCoords(mainCell.GetCoords());
        m_cells = permutation.CollectCells<T>(mainCell);
        m_isFlipped = permutation.m_flipped;
    }

    public bool IsAttaching() { return m_isAttaching; }
    public bool IsAttached() { return m_isAttached; }
    public bool IsFlipped() { return m_isFlipped; }

    public void Attach()
    {
        if (!m_isAttached)
        {
            // Stays true while cells are being notified, so code reached from AttachGridObject can
            // see a partly finished attach through IsAttaching.
            m_isAttaching = true;
            foreach (var cell in m_cells)
                cell.AttachGridObject(m_castedThis);
            m_isAttaching = false;
            m_isAttached = true;
        }
    }
    public void Detach()
    {
        if (m_isAttached)
        {
            foreach (var cell in m_cells)
                cell.DetachGridObject(m_castedThis);
            m_isAttached = false;
        }
    }
    
    public IReadOnlyList<Cell<T>> GetOccupyingCells() { return m_cells; }
    /// <summary>
    /// Returns the stored list itself; changes made through it alter which cells Attach and Detach
    /// visit.
    /// </summary>
    public List<Cell<T>> GetOccupyingCellsRef() { return m_cells; }
    public IReadOnlyList<Vector2Int> GetOccupyingCoords() { return m_coords; }
    public List<Vector2Int> GetOccupyingCoordsRef() { return m_coords; }

    public Vector2Int GetMainCellCoords() { return m_coords[m_mainCellIndex]; }
    public Cell<T> GetMainCell()
    {
        return m_cells[m_mainCellIndex];
    }

    public Vector3 GetMainCellPosition() { return Assets.Code.Utils.ListUtils.First(m_cells).GetGrid().GetPosition3(GetMainCellCoords()); }

    protected virtual Color GetGizmoColor() { return Color.green; }

    public virtual void OnDrawGizmos()
    {
        if (m_cells.Count > 0)
        {
            float cellSize = m_cells[0].GetCellSize(); 
            foreach (var cell in m_cells)
            {
                Vector3 position = cell.GetPosition().ToX0Y();
                Gizmos.color = GetGizmoColor();
                // Scaled to 95% of a cell so neighbouring outlines leave a gap; the zero Y size
                // draws a flat square.
                Gizmos.DrawWireCube(position, new Vector3(1, 0, 1)*cellSize*0.95f);
            }
        }
    }
}

} // namespace Assets.Code.Grid
