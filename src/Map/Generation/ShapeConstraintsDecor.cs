/*
 * Describes which grid cells around a decor tile placement must be road and which may be road, so
 * a candidate tile can be checked against the map. One constructor builds the description from a
 * tile's road and wildcard cells, moved into grid space by a permutation. The other reads the live
 * grid and records the shape's neighbours that hold road objects. Matches then compares two
 * descriptions in both directions.
 */
using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class ShapeConstraintsDecor
    {
        List<Vector2Int> m_roadCellPositions;
        List<int>        m_elevationShift                  = new List<int>(ConnectionDirection.SIZE.EnumValue);
        /// <summary>
        /// Holds the required road cells plus the wildcard cells. A road cell from the other side
        /// must fall in this set for the two to match.
        /// </summary>
        HashSet<Vector2Int> m_totalPotentialRoadCellPositions = new HashSet<Vector2Int>();

        public ShapeConstraintsDecor(Vector2Int coords, TileDecorBhv tile, ShapePermutation permutation)
        {
            m_roadCellPositions = ListUtils.Copy(tile.GetRoadCellPositions());
            List<Vector2Int> wildcardCellPositions = ListUtils.Copy(tile.GetWildCardPositions());

            ApplyPermutationToPositions(m_roadCellPositions, coords, permutation);
            ApplyPermutationToPositions(wildcardCellPositions, coords, permutation);

            ListUtils.AddRange(m_totalPotentialRoadCellPositions, m_roadCellPositions);
            ListUtils.AddRange(m_totalPotentialRoadCellPositions, wildcardCellPositions);
        }

        /// <summary>
        /// Constraints built from the grid have no wildcards, so their potential set equals the
        /// road cells found.
        /// </summary>
        public ShapeConstraintsDecor(Vector2Int coords, Grid.Grid<MapObject> gridRef, ShapePermutation permutation)
        {
            m_roadCellPositions = new List<Vector2Int>();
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
                        m_roadCellPositions.Add(c);
                    }
                }
            }

            ListUtils.AddRange(m_totalPotentialRoadCellPositions, m_roadCellPositions);
        }

        /// <summary>
        /// Two descriptions match when each side's required road cells all lie within the other
        /// side's required-or-wildcard set. A wildcard can absorb a road from either side, but a
        /// required road cell absent from the other side's set fails the match.
        /// </summary>
        public bool Matches(ShapeConstraintsDecor o)
        {
            int m_roadCellPositionsCount   = m_roadCellPositions.Count;
            int o_roadCellPositionsCount = o.m_roadCellPositions.Count;

            // This rejects early: with distinct positions, a road list longer than the other
            // side's potential set cannot fit inside it.
            if (m_roadCellPositionsCount <= o.m_totalPotentialRoadCellPositions.Count &&
                o_roadCellPositionsCount <= m_totalPotentialRoadCellPositions.Count)
            {
                for (int i = 0; i < m_roadCellPositionsCount; i++)
                {
                    if (!o.m_totalPotentialRoadCellPositions.Contains(m_roadCellPositions[i]))
                    {
                        return false;
                    }
                }
                
                for (int i = 0; i < o_roadCellPositionsCount; i++)
                {
                    if (!m_totalPotentialRoadCellPositions.Contains(o.m_roadCellPositions[i]))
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
        /// Converts tile-local cell offsets into grid coordinates in place. Each offset is mirrored
        /// on X when the permutation is flipped, then rotated by its angle, then offset by coords.
        /// The flip comes before the rotation; swapping the two changes the result for quarter
        /// turns.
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
