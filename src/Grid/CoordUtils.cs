/*
 * Steps a coordinate one cell by adding the direction's unit offset; DISCONNECTED leaves it
 * unchanged.
 */
using UnityEngine;

namespace Assets.Code.Grid
{
    public static class CoordUtils
    {
        public static Vector2Int GetAdjacentCoord(this Vector2Int coords, ConnectionDirection dir)
        {
            return coords + dir.GetDir();
        }
    }
}
