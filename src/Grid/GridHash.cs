/*
 * Grid whose rows wrap around: the constructor links each column's first and last cells through
 * m_down and m_up, and GetCell folds a row past either end back into range, while an out-of-range
 * column still yields null.
 */
using Assets.Code.Utils.Interfaces;
using UnityEngine;

namespace Assets.Code.Grid
{
public class GridHash<T> : Grid<T> where T : GridObject<T>
{
    public GridHash(Vector2 centerPos, float cellSize, int cols, int rows) : base(centerPos, cellSize, cols, rows) 
    {
        for (int col=0; col<cols;++col)
        {
            // Cells are stored column by column, so a column's cells start at col*rows.
            int colIndex = col*rows;
            int topCellIndex = colIndex + rows - 1;
            m_cells[colIndex].m_down = m_cells[topCellIndex];
            m_cells[topCellIndex].m_up = m_cells[colIndex];
        }
    }

    public override Cell<T> GetCell(Vector2Int coords) 
    { 
        if (!(coords.x >= 0 && coords.x < m_cols))
            return null;
        // Adds m_rows, then subtracts whole multiples of it; with 10 rows, row -3 becomes 7 and
        // row 12 becomes 2.
        coords.y += m_rows;
        coords.y -= coords.y/m_rows*m_rows;
        return m_cells[coords.x*m_rows + coords.y];
    }
    public override Cell<T> GetCell(int col, int row)
    {
        if (!(col >= 0 && col < m_cols))
            return null;
        row += m_rows;
        row -= row/m_rows*m_rows;
        return m_cells[col*m_rows + row];
    }
}

} // namespace Assets.Code.Grid
