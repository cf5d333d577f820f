/*
 * Draws an editor gizmo as a scale reference: the outline of one tile centred on this object, two
 * lines marking the road's width inside it, and a text label.
 */
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class RoadSizeIndicatorBhv : MonoBehaviour
    {
        public void OnDrawGizmos()
        {
            var tileSize = GameConstants.TILE_SIZE;
            var roadHalfLength = GameConstants.ROAD_SIZE * .5f;
            // Grid coordinate zero maps to the origin, so the position comes out as this object's
            // world position.
            var position = new Vector2Int(0, 0).ToX0Y() * tileSize + transform.position;

            Gizmos.color = Map.Generation.TileBhv<Grid.SelectionGridShape>.TILE_BORDER_COLOR;
            Gizmos.DrawWireCube(position, new Vector3(1f, 0f, 1f) * tileSize);

            // Halved so the road lines run from the tile's near edge to its far edge along Z; for
            // example, a tile size of 10 gives lines from z -5 to 5.
            tileSize *= .5f;

            Gizmos.color = Map.Generation.Row.RoadDefinition.ROAD_GIZMO_COLOR;
            Gizmos.DrawLine(position
                + new Vector3(-roadHalfLength, 0f, -tileSize),
                position + new Vector3(-roadHalfLength, 0f, tileSize));
            Gizmos.DrawLine(position
                + new Vector3(roadHalfLength, 0f, -tileSize),
                position + new Vector3(roadHalfLength, 0f, tileSize));

            // Places the label beyond the far edge, at 1.25 times the half tile, and shifted left
            // by 0.55 of it.
            GizmoUtils.DrawText(position
                + new Vector3(-tileSize * .55f, 0f, tileSize * 1.25f), "Road for scale",
                Map.Generation.Row.RoadDefinition.ROAD_GIZMO_COLOR);
        }
    }
}
