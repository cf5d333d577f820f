/*
 * Inspector selection of a grid shape whose choices are filtered by GetSelectionNames. It walks
 * every GridShape below SIZE and keeps the names of shapes whose tile positions contain the centre
 * (0,0) but neither (0,1) nor (0,-1). A shape covering the tile directly above or below the centre
 * is therefore never offered.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Grid;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    [System.Serializable]
    public class SelectionNodeGridShape : SelectionGridShape
    {
        //center
        public static readonly Vector2Int ZERO = Vector2Int.zero;
        public static readonly Vector2Int UP = Vector2Int.up;
        public static readonly Vector2Int DOWN = Vector2Int.down;

        public SelectionNodeGridShape() { }
        public SelectionNodeGridShape(GridShape shape) : base(shape) { }
        public override List<string> GetSelectionNames()
        {
            List<string> nodeGridShapes = new List<string>();
            for (int i = 0; i < GridShape.SIZE.EnumValue; i++)
            {
                GridShape gShape = CustomEnum<GridShape>.Cast(i);
                IReadOnlyList<Vector2Int> tilePositions = gShape.GetTilePositions();

                if (tilePositions.Contains(ZERO) && !tilePositions.Contains(UP) && !tilePositions.Contains(DOWN))
                {
                    nodeGridShapes.Add(gShape.GetName());
                }
            }
            return nodeGridShapes;
        }
    }
}
