/*
 * Marks a single grid cell as blocked by an obstacle. It has no tile, uses a fixed one-by-one
 * shape and attaches to its cell as soon as it is constructed.
 */
using Assets.Code.Grid;
using UnityEngine;

namespace Assets.Code.Map.Generation {
    public class MapObjectObstacle : MapObject {
        private static readonly GridShapeDescription OBSTACLE_GRID_SHAPE_DESCRIPTION = new GridShapeDescription(
            GridShape.ONE_BY_ONE, GridShape.ONE_BY_ONE.GetDefaultMainCell()
        );

        public MapObjectObstacle(Vector2Int coords, Grid<MapObject> gridRef) : base(null, gridRef.GetCell(coords), OBSTACLE_GRID_SHAPE_DESCRIPTION, MapObjectType.OBSTACLE) {
            Attach();
        }

        protected override Color GetGizmoColor() => Color.cyan;
    }
}
