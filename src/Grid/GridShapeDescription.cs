/*
 * Pairs a GridShape with a chosen main cell given in the shape's offset space. It re-expresses the
 * shape's tiles and neighbor ring relative to that cell by subtracting it from each offset.
 * Equality needs the same shape instance and main cell, while ordering looks only at the shape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Grid
{
    public class GridShapeDescription : IComparable<GridShapeDescription>
    {
        private readonly GridShape m_shape;
        private readonly Vector2Int m_mainCell;


        /// <summary>
        /// The main cell is not checked against the shape's tiles here.
        /// </summary>
        public GridShapeDescription(GridShape shape, Vector2Int mainCellCoords)
        {
            m_shape = shape;
            m_mainCell = mainCellCoords;
        }

        public GridShape GetShape()
        {
            return m_shape;
        }

        /// <summary>
        /// Index of the main cell in the shape's tile list, or -1 if the main cell is not one of
        /// its tiles.
        /// </summary>
        public int GetMainCellIndex()
        {
            return m_shape.GetCoordIndex(m_mainCell);
        }

        public int GetNumberOfCells()
        {
            return m_shape.GetNumberOfCells();
        }

        /// <summary>
        /// Gets the grid relative position of the cells based on the main cell position as the origin
        /// </summary>
        public void AddTilePositions(List<Vector2Int> returnPositions)
        {
            // Appends to the caller's list without clearing it, so several results can be gathered
            // into one list. With main cell (0,1), tile (0,1) becomes (0,0) and (0,0) becomes
            // (0,-1).
            var tilePositions = m_shape.GetTilePositions();
            foreach (var position in tilePositions)
            {
                returnPositions.Add(position - m_mainCell);
            }
        }

        public List<Vector2Int> GetTilePositions()
        {
            var returnPositions = new List<Vector2Int>();
            AddTilePositions(returnPositions);
            return returnPositions;
        }

        /// <summary>
        /// The shape's own offsets, not shifted by the main cell.
        /// </summary>
        public IReadOnlyList<Vector2Int> GetDefaultTilePositions()
        {
            return m_shape.GetTilePositions();
        }

        public bool CanFlip()
        {
            return m_shape.CanFlip();
        }

        public GridRotationType GetRotationType()
        {
            return m_shape.GetRotationType();
        }

        public GridCellSelector CreateSelector()
        {
            return GridCellSelector.Create(this);
        }

        public Vector2Int GetMainCell()
        {
            return m_mainCell;
        }

        public override int GetHashCode()
        {
            // Equal descriptions share the shape instance and main cell, so the AND of the two
            // hashes matches as well.
            return m_shape.GetHashCode() & m_mainCell.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Delegates to the typed overload, which compares shapes by reference; shapes only
            // exist as the static instances created in GridShape.
            if (obj is GridShapeDescription other)
            {
                return other.Equals(this);
            }

            return false;
        }

        public bool Equals(GridShapeDescription o)
        {
            return ReferenceEquals(m_shape, o.m_shape) && m_mainCell == o.m_mainCell;
        }

        public HashSet<Vector2Int> GetNeighborTilePositions()
        {
            var returnPositions = new HashSet<Vector2Int>();
            // Shifts the shape-space neighbor ring by the main cell into a new set.
            foreach (var position in m_shape.GetNeighborTilePositions())
            {
                returnPositions.Add(position - m_mainCell);
            }
            return returnPositions;
        }

        public int CompareTo(GridShapeDescription o)
        {
            // Compares only the shapes, so two descriptions of one shape with different main cells
            // compare as 0 even though Equals returns false.
            return m_shape.CompareTo(o.m_shape);
        }


        public override string ToString()
        {
            return m_shape.ToString() + " c:" + m_mainCell.ToString();
        }
        
    }
}
