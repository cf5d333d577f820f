/*
 * One square of a grid. It holds its world position, its column and row coordinates, an elevation,
 * at most one attached grid object, and direct links to its four side neighbors. Grid<T> creates
 * every cell and fills those links, so every neighbor query here relies on that wiring, including
 * diagonals reached in two hops. Side links at the grid border stay null, which is why each query
 * checks for null and returns fewer cells there. A cell is occupied exactly when its object slot
 * is non-null.
 */
using Assets.Code.Math;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Grid
{
    public class Cell<T> where T : GridObject<T>
    {
        /// <summary>
        /// Side links set by the Grid constructor: up is row + 1, down is row - 1, right is column
        /// + 1 and left is column - 1. Each is null at the grid border.
        /// </summary>
        public Cell<T> m_up;
        public Cell<T> m_down;
        public Cell<T> m_left;
        public Cell<T> m_right;

        private Grid<T> m_gridRef;

        private Vector2 m_pos;
        private Vector2Int m_coords;
        private T m_obj = null;

        /// <summary>
        /// Stays 0 by default and after Reset; only nonzero values are labelled in OnDrawGizmos.
        /// </summary>
        private int m_elevation = 0;

        public Cell(Grid<T> gridRef, Vector2 pos, int col, int row)
        {
            m_gridRef = gridRef;
            m_pos = pos;
            m_coords.x = col;
            m_coords.y = row;
        }

        public Grid<T> GetGrid() { return m_gridRef; }
        public Vector2Int GetCoords() { return m_coords; }
        public Vector2 GetPosition() { return m_pos; }
        public float GetCellSize() { return m_gridRef.GetCellSize(); }
        public T GetGridObject()
        {
            return m_obj;
        }

        /// <summary>
        /// Only the elevation is cleared; an attached object stays in place.
        /// </summary>
        public void Reset()
        {
            m_elevation = 0;
        }

        public int GetElevation()
        {
            return this.m_elevation;
        }

        public void SetElevation(int height)
        {
            this.m_elevation = height;
        }

        /// <summary>
        /// The cell has a single slot, so this overwrites any previously attached object.
        /// </summary>
        public void AttachGridObject(T obj)
        {
            m_obj = obj;
        }

        public void DetachGridObject(T obj)
        {
            m_obj = null;
        }

        public bool IsFree()
        {
            return m_obj == null;
        }

        /// <summary>
        /// Checks the four side links first, then the diagonals reached through the left or right
        /// neighbor's vertical links. Any cell outside these eight, including this cell itself,
        /// gives DISCONNECTED. Passing null matches the first missing side link in check order, so
        /// at the left border it returns LEFT.
        /// </summary>
        public ConnectionDirection GetDirectionTo(Cell<T> o)
        {
            if (m_left == o)
            {
                return ConnectionDirection.LEFT;
            }

            if (m_right == o)
            {
                return ConnectionDirection.RIGHT;
            }

            if (m_up == o)
            {
                return ConnectionDirection.UP;
            }

            if (m_down == o)
            {
                return ConnectionDirection.DOWN;
            }

            // Diagonals are reached through the horizontal neighbor here, while GetAdjacentCell
            // goes through the vertical one. On the rectangular lattice that Grid builds, both
            // paths reach the same cell.
            if (m_left != null)
            {
                if (m_left.m_up == o)
                {
                    return ConnectionDirection.UP_LEFT;
                }

                if (m_left.m_down == o)
                {
                    return ConnectionDirection.DOWN_LEFT;
                }
            }

            if (m_right != null)
            {
                if (m_right.m_up == o)
                {
                    return ConnectionDirection.UP_RIGHT;
                }

                if (m_right.m_down == o)
                {
                    return ConnectionDirection.DOWN_RIGHT;
                }
            }

            return ConnectionDirection.DISCONNECTED;
        }

        /// <summary>
        /// Returns null for a direction that leads off the grid, and for DISCONNECTED or any other
        /// unlisted direction.
        /// </summary>
        public Cell<T> GetAdjacentCell(ConnectionDirection dir)
        {
            if (dir == ConnectionDirection.LEFT)
            {
                return m_left;
            }

            if (dir == ConnectionDirection.RIGHT)
            {
                return m_right;
            }

            if (dir == ConnectionDirection.UP)
            {
                return m_up;
            }

            if (dir == ConnectionDirection.DOWN)
            {
                return m_down;
            }

            // A diagonal takes two hops through the up or down neighbor, so a missing vertical
            // link also gives null.
            if (dir == ConnectionDirection.UP_LEFT)
            {
                if (m_up != null)
                {
                    return m_up.m_left;
                }
            }
            else if (dir == ConnectionDirection.UP_RIGHT)
            {
                if (m_up != null)
                {
                    return m_up.m_right;
                }
            }
            else if (dir == ConnectionDirection.DOWN_LEFT)
            {
                if (m_down != null)
                {
                    return m_down.m_left;
                }
            }
            else if (dir == ConnectionDirection.DOWN_RIGHT)
            {
                if (m_down != null)
                {
                    return m_down.m_right;
                }
            }

            return null;
        }

        public List<Cell<T>> GetVerticalCells()
        {
            List<Cell<T>> returnCells = new List<Cell<T>>();

            if (m_up != null)
            {
                returnCells.Add(m_up);
            }

            if (m_down != null)
            {
                returnCells.Add(m_down);
            }

            return returnCells;
        }

        public List<Cell<T>> GetHorizontalCells()
        {
            List<Cell<T>> returnCells = new List<Cell<T>>();

            if (m_right != null)
            {
                returnCells.Add(m_right);
            }

            if (m_left != null)
            {
                returnCells.Add(m_left);
            }

            return returnCells;
        }

        /// <summary>
        /// Adds in the order right, left, up, down. An edge cell yields 3 cells, a corner 2, and a
        /// 1x1 grid none.
        /// </summary>
        public List<Cell<T>> GetAdjacentCells()
        {
            List<Cell<T>> returnCells = new List<Cell<T>>();

            if (m_right != null)
            {
                returnCells.Add(m_right);
            }

            if (m_left != null)
            {
                returnCells.Add(m_left);
            }

            if (m_up != null)
            {
                returnCells.Add(m_up);
            }

            if (m_down != null)
            {
                returnCells.Add(m_down);
            }

            return returnCells;
        }

        /// <summary>
        /// Appends the same side neighbors as GetAdjacentCells into a caller-owned collection
        /// instead of a new list. Nothing is cleared first, so with a List the same cell can appear
        /// twice across calls.
        /// </summary>
        public void AddAdjacentCells(ICollection<Cell<T>> returnCells)
        {
            if (m_right != null)
            {
                returnCells.Add(m_right);
            }

            if (m_left != null)
            {
                returnCells.Add(m_left);
            }

            if (m_up != null)
            {
                returnCells.Add(m_up);
            }

            if (m_down != null)
            {
                returnCells.Add(m_down);
            }
        }

        /// <summary>
        /// Adds up to eight cells: the side neighbors plus the diagonals, which are reached only
        /// through an existing up or down link. The collection type decides whether cells repeated
        /// from earlier calls are kept.
        /// </summary>
        public void AddNeighboringCells(ICollection<Cell<T>> returnCells)
        {
            if (m_right != null)
            {
                returnCells.Add(m_right);
            }

            if (m_left != null)
            {
                returnCells.Add(m_left);
            }

            if (m_up != null)
            {
                returnCells.Add(m_up);

                if (m_up.m_right != null)
                {
                    returnCells.Add(m_up.m_right);
                }

                if (m_up.m_left != null)
                {
                    returnCells.Add(m_up.m_left);
                }
            }

            if (m_down != null)
            {
                returnCells.Add(m_down);

                if (m_down.m_right != null)
                {
                    returnCells.Add(m_down.m_right);
                }

                if (m_down.m_left != null)
                {
                    returnCells.Add(m_down.m_left);
                }
            }
        }

        /// <summary>
        /// Uses grid coordinates, not world positions: (1,2) to (4,0) gives 3 + 2 = 5. A null
        /// argument throws.
        /// </summary>
        public int GetManhattanDist(Cell<T> o)
        {
            return Mathf.Abs(m_coords.x - o.m_coords.x) + Mathf.Abs(m_coords.y - o.m_coords.y);
        }

        public int GetManhattanDist(Vector2Int coords)
        {
            return Mathf.Abs(m_coords.x - coords.x) + Mathf.Abs(m_coords.y - coords.y);
        }

        public override string ToString()
        {
            return m_coords.ToString();
        }

        public void OnDrawGizmos(float cellSize)
        {
            if (this.m_elevation != 0)
            {
                Utils.GizmoUtils.DrawText(this.m_pos.ToX0Y(), this.m_elevation.ToString(), Color.white, TextAnchor.MiddleCenter, 12);
            }
        }
    }
}
