/*
 * Describes which grid cells around a skirt tile placement hold decor and which may hold it, so a
 * candidate skirt tile can be checked against the map. One constructor moves a tile's decor and
 * wildcard cells into grid space with a permutation. The other scans the shape's neighbours in the
 * live grid and records those holding road objects. Matches checks the two descriptions against
 * each other in both directions.
 */
using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class ShapeConstraintsSkirt
    {
        List<Vector2Int> m_decorCellPositions;
        /// <summary>
        /// Holds the decor cells plus the wildcard cells. The other side's decor cells must all
        /// fall in this set for a match.
        /// </summary>
        HashSet<Vector2Int> m_totalPotentialDecorCellPositions = new HashSet<Vector2Int>();

        public ShapeConstraintsSkirt(Vector2Int coords, TileSkirtBhv tile, ShapePermutation permutation)
        {
            m_decorCellPositions = ListUtils.Copy(tile.GetDecorPositions());
            List<Vector2Int> wildcardCellPositions = ListUtils.Copy(tile.GetWildCardPositions());

            ApplyPermutationToPositions(m_decorCellPositions, coords, permutation);
            ApplyPermutationToPositions(wildcardCellPositions, coords, permutation);

            ListUtils.AddRange(m_totalPotentialDecorCellPositions, m_decorCellPositions);
            ListUtils.AddRange(m_totalPotentialDecorCellPositions, wildcardCellPositions);
        }

        public ShapeConstraintsSkirt(Vector2Int coords, Grid.Grid<MapObject> gridRef, ShapePermutation permutation)
        {
            // A cell is recorded only when its object is of type ROAD. The grid-built description
            // has no wildcards, so its potential set equals these cells.
            m_decorCellPositions = new List<Vector2Int>();
            List<Vector2Int> neighborCoords = new List<Vector2Int>(permutation.GetNeighborCoords(coords));
            for (int i = 0, iMax = neighborCoords.Count; i < iMax; i++)
            {
                Vector2Int c = neighborCoords[i];
                Grid.Cell<MapObject> cell = gridRef.GetCell(c);

                if (cell != null)
                {
                    MapObject m = cell.GetGridObject();
                    if (m != null && m.GetMapObjType() == MapObjectType.ROAD)
                    {
                        m_decorCellPositions.Add(c);
                    }
                }
            }

            ListUtils.AddRange(m_totalPotentialDecorCellPositions, m_decorCellPositions);
        }

        /// <summary>
        /// Requires containment both ways: each side's decor cells must all lie in the other side's
        /// decor-or-wildcard set. For example, a tile decor cell at a neighbour with no road makes
        /// the match fail.
        /// </summary>
        public bool Matches(ShapeConstraintsSkirt o)
        {
            int m_decorCellPositionsCount  = m_decorCellPositions.Count;
            int o_decorCellPositionsCount  = o.m_decorCellPositions.Count;

            // Rejects early when one side lists more decor cells than the other side's set can
            // hold, given distinct positions.
            if (m_decorCellPositionsCount <= o.m_totalPotentialDecorCellPositions.Count &&
                o_decorCellPositionsCount <= m_totalPotentialDecorCellPositions.Count)
            {
                for (int i = 0; i < m_decorCellPositionsCount; i++)
                {
                    if (!o.m_totalPotentialDecorCellPositions.Contains(m_decorCellPositions[i]))
                    {
                        return false;
                    }
                }
                
                for (int i = 0; i < o_decorCellPositionsCount; i++)
                {
                    if (!m_totalPotentialDecorCellPositions.Contains(o.m_decorCellPositions[i]))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps tile-local offsets to grid coordinates in place. Each offset is mirrored on X first
        /// when the permutation is flipped, then rotated by its angle, then offset by coords.
        /// </summary>
        void ApplyPermutationToPositions(List<Vector2Int> positions, Vector2Int coords, ShapePermutation permutation)
        {
            for (int i = positions.Count, I = 0; I < i; ++I)
            {
                Vector2Int connectPt = positions[I];

                if (permutation.m_flipped)
                {
                    connectPt = connectPt.GetFlipX();
                }

                positions[I] = coords + RotationAngleUtils.GetRotation(connectPt, permutation.m_angle);
            }
        }
    }
}
