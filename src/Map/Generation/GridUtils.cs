/*
 * Grid elevation helpers. Elevations are integers that step by ELEVATION_INCREMENTS per level, so
 * even values are flat levels and odd values mark transition cells between them. Build elevation
 * takes the lowest usable height around transition cells. The position conversions map world
 * height to these integers and back using ELEVATION_HEIGHT scaled by the tile size.
 */
using UnityEngine;
using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Game;

namespace Assets.Code.Map.Generation
{
    public static class GridUtils
    {
        /// <summary>
        /// With increments of 2 and transition 1, elevation 4 is a level, 5 is the slope between
        /// levels, and 6 is the next level.
        /// </summary>
        public static readonly int TRANSITION_INCREMENTS = 1;
        public static readonly int ELEVATION_INCREMENTS = 2;
        /// <summary>
        /// World height of one level as a fraction of GameConstants.TILE_SIZE.
        /// </summary>
        public static readonly float ELEVATION_HEIGHT = 0.05f;
        public static bool IsElevationChange<T>(this Cell<T> cell)
            where T : GridObject<T>
        {
            // An elevation is a change when its remainder by 2 is 1, e.g. 5 gives 1 and 4 gives 0.
            return MathUtils.PositiveMod(cell.GetElevation(), ELEVATION_INCREMENTS) == TRANSITION_INCREMENTS;
        }

        /// <summary>
        /// Get the lowest elevation of the provided cells
        /// </summary>
        public static int GetBuildElevation<T>(this ICellSelector selector, Cell<T> centerCell)
            where T : GridObject<T>
        {
            // If the selector collects no cells, the result stays int.MaxValue.
            var cells = selector.CollectCells(centerCell);

            int lowestElevation = int.MaxValue;
            foreach (Cell<T> cell in cells)
            {
                lowestElevation = MathUtils.Min(lowestElevation, cell.GetBuildElevation());
            }
            return lowestElevation;
        }

        /// <summary>
        /// Get the lowest elevation of the cell and its touching neighbors
        /// </summary>
        public static int GetBuildElevation<T>(this Cell<T> cell)
            where T : GridObject<T>
        {
            // Transition cells build at the lowest of themselves and their neighbors, and a
            // neighbor that is also a transition is averaged with this cell first. Example: cell 5
            // with neighbors 4 and 7 gives min(5, 4, (7+5)/2 = 6) = 4. Non-transition cells use
            // their own elevation.
            if (cell.IsElevationChange())
            {
                int elevation = cell.GetElevation();
                var adjacentCells = cell.GetAdjacentCells();
                foreach (Cell<T> adjacentCell in adjacentCells)
                {
                    int elevationForComparison = adjacentCell.GetElevation();
                    if (adjacentCell.IsElevationChange())
                    {
                        elevationForComparison = (elevationForComparison + cell.GetElevation()) / 2;
                    }
                    elevation = MathUtils.Min(elevation, elevationForComparison);
                }

                return elevation;
            }
            return cell.GetElevation();
        }

        public static int GetElevationAtEdge<T>(this Cell<T> cell, ConnectionDirection dir)
            where T : GridObject<T>
        {
            int elevation = 0;


            return elevation;
        }

        public static int GetElevation(Vector3 pos)
        {
            // The result is always even, a flat level: a height of 2.5 level heights floors to 2
            // and becomes elevation 4.
            return Mathf.FloorToInt(pos.y / (ELEVATION_HEIGHT * GameConstants.TILE_SIZE)) * ELEVATION_INCREMENTS;
        }
        public static Vector3 ElevationToPos(int elevation)
        {
            // Inverse of GetElevation for even values; an odd elevation gives a half-level height,
            // e.g. 3 gives 1.5 level heights.
            float pos = elevation * (ELEVATION_HEIGHT * GameConstants.TILE_SIZE) / ELEVATION_INCREMENTS;
            return Vector3.up * pos;
        }
    }
}
