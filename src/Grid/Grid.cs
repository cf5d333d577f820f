/*
 * Base for rectangular grids of Cell<T> laid out on the world XZ plane. The constructor creates
 * every cell, centers the grid on a given point and links each cell to its side neighbors. World
 * positions map to integer coordinates by flooring their offset from the bottom-left corner, and
 * coordinates map back to cell centers. Looking up a cell by coordinates is left to subclasses
 * through the abstract GetCell overloads, which every coordinate-based query here goes through.
 * Shape queries, neighbor coordinate lists and occupancy checks build on these two mappings.
 */
using Assets.Code.Math;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Grid
{
    public abstract class Grid<T> where T : GridObject<T>
    {
        /// <summary>
        /// Stored column by column: the cell at (col, row) is at index col * rows + row.
        /// </summary>
        protected List<Cell<T>> m_cells = new List<Cell<T>>();

        /// <summary>
        /// Bottom-left corner of the whole grid, not the first cell's center.
        /// </summary>
        protected Vector2 m_startPos;
        protected float m_cellSize;
        protected int m_cols;
        protected int m_rows;

        public Grid(Vector2 centerPos, float cellSize, int cols, int rows)
        {
            // Shifts the center back by half the grid's extent. Example: center (0,0), cellSize 2,
            // 3 columns and 2 rows give a start of (-3,-2), and cell (0,0) is centered at (-2,-1).
            m_startPos = centerPos - new Vector2(cols, rows) * cellSize * .5f;
            m_cellSize = cellSize;
            m_cols = cols;
            m_rows = rows;

            Vector2 centerOffset = new Vector2(cellSize, cellSize) * .5f;
            Vector2 offset = m_startPos + centerOffset;

            for (int col = 0; col < cols; col++)
            {
                // Index of the same row in the previous column. It is negative for column 0 but is
                // only read when col > 0.
                int prevColFirst = col * rows - rows;
                Cell<T> prev = null;

                for (int row = 0; row < rows; row++)
                {
                    Cell<T> cell = new Cell<T>(this, offset + new Vector2(col, row) * cellSize, col, row);

                    // The previous column is already complete, so the left neighbor is already in
                    // m_cells.
                    if (col > 0)
                    {
                        Cell<T> left = m_cells[prevColFirst + row];

                        cell.m_left = left;
                        left.m_right = cell;
                    }

                    // prev is the cell just below in this column. It is reset for each column, so
                    // the top of one column never links to the bottom of the next.
                    if (row > 0)
                    {
                        cell.m_down = prev;
                        prev.m_up = cell;
                    }

                    prev = cell;
                    m_cells.Add(cell);
                }
            }
        }

        public float GetCellSize()
        {
            return m_cellSize;
        }

        public virtual Cell<T> GetCell(Vector3 pos)
        {
            Vector2Int coords = this.GetCoords(pos);

            return this.GetCell(coords.x, coords.y);
        }

        public virtual Vector2Int GetCoords(Vector3 pos)
        {
            // Uses world x and z as grid x and y. Flooring sends positions left of or below the
            // grid to negative coordinates, and handling out-of-range coordinates is up to the
            // subclass GetCell.
            return ((pos.ToXZ() - m_startPos) / m_cellSize).GetFloorToInt();
        }

        public virtual IReadOnlyList<Cell<T>> GetCells()
        {
            return m_cells;
        }

        public virtual List<Cell<T>> GetCells(IShape shape)
        {
            List<Cell<T>> returnCells = new List<Cell<T>>();

            GetCells(shape, ref returnCells);

            return returnCells;
        }

        /// <summary>
        /// Appends to outCells without clearing it, and tests cells by their centers. For each
        /// column of the shape's bounding box, the first loop finds the lowest contained cell and
        /// the second the highest one above it. Everything in between is added without a Contains
        /// test, so each column's inside cells are taken to form one unbroken run. Example: if
        /// centers at y = 2..5 are inside, the order added is 2, then 3, 4 and 5.
        /// </summary>
        public virtual void GetCells(IShape shape, ref List<Cell<T>> outCells)
        {
            Bounds worldBounds = shape.GetBounds();

            Vector2Int cellMin = this.GetCoords(worldBounds.min);
            Vector2Int cellMax = this.GetCoords(worldBounds.max);

            for (int x = cellMin.x; x <= cellMax.x; ++x)
            {
                int firstYInserted = -1;

                for (int y = cellMin.y; y <= cellMax.y; ++y)
                {
                    Cell<T> cell = this.GetCell(x, y);

                    if (cell != null && shape.Contains(this.GetPosition(x, y)))
                    {
                        firstYInserted = y;
                        outCells.Add(cell);
                        break;
                    }
                }

                for (int y = cellMax.y; y > firstYInserted; --y)
                {
                    Cell<T> cell = this.GetCell(x, y);

                    if (cell != null && shape.Contains(this.GetPosition(x, y)))
                    {
                        for (int added_y = firstYInserted + 1; added_y < y; ++added_y)
                        {
                            outCells.Add(this.GetCell(x, added_y));
                        }

                        outCells.Add(cell);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Get real position from coordinates
        /// </summary>
        /// <param name="x">x coords</param>
        /// <param name="y">y coords</param>
        /// <returns>Real position</returns>
        public virtual Vector2 GetPosition(int x, int y)
        {
            // Returns the cell center: the coordinate plus half a cell, times the cell size,
            // offset from the corner.
            return new Vector2(m_startPos.x + (.5f + x) * m_cellSize, m_startPos.y + (.5f + y) * m_cellSize);
        }

        public virtual Vector2 GetPosition(Vector2Int coords)
        {
            return GetPosition(coords.x, coords.y);
        }

        public Vector3 GetPosition3(int x, int y)
        {
            // The same center on the XZ plane at height 0.
            return new Vector3(m_startPos.x + (.5f + x) * m_cellSize, 0, m_startPos.y + (.5f + y) * m_cellSize);
        }

        public Vector3 GetPosition3(Vector2Int coords)
        {
            return GetPosition3(coords.x, coords.y);
        }

        public abstract Cell<T> GetCell(Vector2Int coords);

        public abstract Cell<T> GetCell(int col, int row);

        /// <summary>
        /// Calls GetElevation directly on the GetCell result, so a null cell throws
        /// NullReferenceException.
        /// </summary>
        public int GetElevation(Vector2Int coords)
        {
            return this.GetCell(coords).GetElevation();
        }

        public List<Cell<T>> GetCells(List<Vector2Int> coords)
        {
            var cells = new List<Cell<T>>();

            foreach (var coord in coords)
            {
                cells.Add(this.GetCell(coord));
            }

            return cells;
        }

        /// <summary>
        /// Adds a neighbor coordinate only where the cell has a link, so border cells return fewer.
        /// The order is right, left, up, down.
        /// </summary>
        public List<Vector2Int> GetAdjacentCoords(Vector2Int coords)
        {
            var returnCoords = new List<Vector2Int>();

            Cell<T> cell = this.GetCell(coords);

            if (cell.m_right != null)
            {
                returnCoords.Add(coords + Vector2Int.right);
            }

            if (cell.m_left != null)
            {
                returnCoords.Add(coords + Vector2Int.left);
            }

            if (cell.m_up != null)
            {
                returnCoords.Add(coords + Vector2Int.up);
            }

            if (cell.m_down != null)
            {
                returnCoords.Add(coords + Vector2Int.down);
            }

            return returnCoords;
        }

        public List<Vector2Int> GetVerticalCoords(Vector2Int coords)
        {
            var returnCoords = new List<Vector2Int>();

            Cell<T> cell = this.GetCell(coords);

            if (cell.m_up != null)
            {
                returnCoords.Add(coords + Vector2Int.up);
            }

            if (cell.m_down != null)
            {
                returnCoords.Add(coords + Vector2Int.down);
            }

            return returnCoords;
        }

        public List<Vector2Int> GetHorizontalCoords(Vector2Int coords)
        {
            var returnCoords = new List<Vector2Int>();

            Cell<T> cell = this.GetCell(coords);

            if (cell.m_right != null)
            {
                returnCoords.Add(coords + Vector2Int.right);
            }

            if (cell.m_left != null)
            {
                returnCoords.Add(coords + Vector2Int.left);
            }

            return returnCoords;
        }

        /// <summary>
        /// Adds up to eight coordinates; diagonals are checked only through an existing up or down
        /// link. The HashSet drops coordinates that are already present, such as those added by a
        /// call for another cell.
        /// </summary>
        public void AddNeighboringCoords(Vector2Int coords, HashSet<Vector2Int> returnCoords)
        {
            Cell<T> cell = this.GetCell(coords);

            if (cell.m_right != null)
            {
                returnCoords.Add(coords + Vector2Int.right);
            }

            if (cell.m_left != null)
            {
                returnCoords.Add(coords + Vector2Int.left);
            }

            if (cell.m_up != null)
            {
                returnCoords.Add(coords + Vector2Int.up);

                if (cell.m_up.m_right != null)
                {
                    returnCoords.Add(coords + Vector2Int.right + Vector2Int.up);
                }

                if (cell.m_up.m_left != null)
                {
                    returnCoords.Add(coords + Vector2Int.left + Vector2Int.up);
                }
            }

            if (cell.m_down != null)
            {
                returnCoords.Add(coords + Vector2Int.down);

                if (cell.m_down.m_right != null)
                {
                    returnCoords.Add(coords + Vector2Int.down + Vector2Int.right);
                }

                if (cell.m_down.m_left != null)
                {
                    returnCoords.Add(coords + Vector2Int.down + Vector2Int.left);
                }
            }
        }

        public int GetCols()
        {
            return m_cols;
        }

        public int GetRows()
        {
            return m_rows;
        }

        /// <summary>
        /// Both corners are inclusive. If start exceeds end on either axis, the loops do not run
        /// and the result is true.
        /// </summary>
        public bool CheckEmpty(Vector2Int startCoords, Vector2Int endCoords)
        {
            for (int x = startCoords.x; x <= endCoords.x; x++)
            {
                for (int y = startCoords.y; y <= endCoords.y; y++)
                {
                    if (this.GetCell(x, y).GetGridObject() != null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public virtual void OnDrawGizmos()
        {
            foreach (Cell<T> c in m_cells)
            {
                c.OnDrawGizmos(this.m_cellSize);
            }

            Gizmos.color = Color.gray;

            Vector3 startPos = new Vector3(m_startPos.x, 0, m_startPos.y);
            Vector3 horiStep = new Vector3(m_cellSize, 0f, 0f);
            Vector3 vertStep = new Vector3(0f, 0f, m_cellSize);

            Vector3 vertDir = new Vector3(0, 0, m_cellSize * m_rows);
            Vector3 horiDir = new Vector3(m_cellSize * m_cols, 0, 0);

            for (int col = 0; col < m_cols; ++col)
            {
                var pos = startPos + horiStep * col;

                Gizmos.DrawLine(pos, pos + vertDir);
            }

            for (int row = 0; row < m_rows; ++row)
            {
                var pos = startPos + vertStep * row;

                Gizmos.DrawLine(pos, pos + horiDir);
            }

            // Collected into a set so an object attached to several cells is drawn only once.
            HashSet<T> gridObjects = new HashSet<T>();

            foreach (Cell<T> cell in m_cells)
            {
                T obj = cell.GetGridObject();

                if (obj != null)
                {
                    gridObjects.Add(obj);
                }
            }

            foreach (T obj in gridObjects)
            {
                obj.OnDrawGizmos();
            }
        }
    }
}
