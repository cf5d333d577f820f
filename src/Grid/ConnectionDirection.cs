/*
 * Defines a closed set of nine grid directions as shared instances: four sides, four diagonals and
 * DISCONNECTED. Each has a unit offset, and a map looks offsets back up as directions. Static
 * initialization creates the instances in declaration order and registers each offset in the map.
 * The last instance, SIZE, then fills in every direction's opposite and quarter-turn links in its
 * constructor. Rotation, flipping and orthogonality queries only read those precomputed links, and
 * the Vector2Int extension turns a coordinate difference into a direction.
 */
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Grid
{
    public static class ConnectionDirectionUtils
    {
        /// <summary>
        /// Works only when the two coordinates are at most one step apart on each axis. Any other
        /// difference is not in the map, and the lookup throws KeyNotFoundException.
        /// </summary>
        public static ConnectionDirection GetDirectionTo(this Vector2Int from, Vector2Int to)
        {
            return ConnectionDirection.GetDirFromVector2Int(to - from);
        }
    }

    public class ConnectionDirection : CustomEnum<ConnectionDirection>
    {
        /// <summary>
        /// Must stay declared above the instances. Static initializers run in textual order, and
        /// each instance constructor adds itself to this map.
        /// </summary>
        private static readonly Dictionary<Vector2Int, ConnectionDirection> VectorToDirMap = new Dictionary<Vector2Int, ConnectionDirection>();

        [StaticInitializer]
        public static readonly ConnectionDirection LEFT = new ConnectionDirection("LEFT", Vector2Int.left);
        public static readonly ConnectionDirection RIGHT = new ConnectionDirection("RIGHT", Vector2Int.right);
        public static readonly ConnectionDirection UP = new ConnectionDirection("UP", Vector2Int.up);
        public static readonly ConnectionDirection DOWN = new ConnectionDirection("DOWN", Vector2Int.down);
        public static readonly ConnectionDirection UP_LEFT = new ConnectionDirection("UP_LEFT", Vector2Int.up + Vector2Int.left);
        public static readonly ConnectionDirection UP_RIGHT = new ConnectionDirection("UP_RIGHT", Vector2Int.up + Vector2Int.right);
        public static readonly ConnectionDirection DOWN_LEFT = new ConnectionDirection("DOWN_LEFT", Vector2Int.down + Vector2Int.left);
        public static readonly ConnectionDirection DOWN_RIGHT = new ConnectionDirection("DOWN_RIGHT", Vector2Int.down + Vector2Int.right);
        /// <summary>
        /// Zero offset, so a coordinate difference of (0,0) maps here.
        /// </summary>
        public static readonly ConnectionDirection DISCONNECTED = new ConnectionDirection("DISCONNECTED", Vector2Int.zero);
        /// <summary>
        /// Must stay last, because its constructor wires the links of all instances above, which
        /// already exist by then. It passes a null name and is not in the offset map.
        /// </summary>
        public static readonly ConnectionDirection SIZE = new ConnectionDirection();

        private ConnectionDirection m_opposite;
        /// <summary>
        /// Rotated 90 degrees clockwise: for LEFT this is UP, and for UP_LEFT it is UP_RIGHT.
        /// </summary>
        private ConnectionDirection m_orthoCW;
        private ConnectionDirection m_orthoCCW;
        private Vector2Int m_dir;

        /// <summary>
        /// Snaps the angle of pos relative to tileCenter to the nearest of eight 45-degree sectors;
        /// the case table treats that angle as degrees counter-clockwise from the right. Example:
        /// offset (0,1) is 90 degrees, index 2, which gives UP. An angle of -90 gives -2, which
        /// wraps to 6 and gives DOWN. An index of 8, a full turn, falls to the default, which is
        /// also RIGHT.
        /// </summary>
        public static ConnectionDirection GetDirectionFromTileCenter(Vector2 tileCenter, Vector2 pos)
        {
            int index = Mathf.RoundToInt((pos - tileCenter).GetOrientation() / 45f);

            if (index < 0)
            {
                index += 8;
            }

            switch (index)
            {
                case 0:
                    return RIGHT;
                case 1:
                    return UP_RIGHT;
                case 2:
                    return UP;
                case 3:
                    return UP_LEFT;
                case 4:
                    return LEFT;
                case 5:
                    return DOWN_LEFT;
                case 6:
                    return DOWN;
                case 7:
                    return DOWN_RIGHT;
                default:
                    return RIGHT;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for any offset other than the nine registered unit offsets.
        /// </summary>
        public static ConnectionDirection GetDirFromVector2Int(Vector2Int dir)
        {
            return VectorToDirMap[dir];
        }

        private ConnectionDirection(string name, Vector2Int vectorDir) : base(name)
        {
            this.m_dir = vectorDir;
            VectorToDirMap.Add(vectorDir, this);
        }

        private ConnectionDirection() : base(null)
        {
            LEFT.m_opposite = RIGHT;
            LEFT.m_orthoCW = UP;
            LEFT.m_orthoCCW = DOWN;

            RIGHT.m_opposite = LEFT;
            RIGHT.m_orthoCW = DOWN;
            RIGHT.m_orthoCCW = UP;

            UP.m_opposite = DOWN;
            UP.m_orthoCW = RIGHT;
            UP.m_orthoCCW = LEFT;

            DOWN.m_opposite = UP;
            DOWN.m_orthoCW = LEFT;
            DOWN.m_orthoCCW = RIGHT;

            UP_LEFT.m_opposite = DOWN_RIGHT;
            UP_LEFT.m_orthoCW = UP_RIGHT;
            UP_LEFT.m_orthoCCW = DOWN_LEFT;

            UP_RIGHT.m_opposite = DOWN_LEFT;
            UP_RIGHT.m_orthoCW = DOWN_RIGHT;
            UP_RIGHT.m_orthoCCW = UP_LEFT;

            DOWN_RIGHT.m_opposite = UP_LEFT;
            DOWN_RIGHT.m_orthoCW = DOWN_LEFT;
            DOWN_RIGHT.m_orthoCCW = UP_RIGHT;

            DOWN_LEFT.m_opposite = UP_RIGHT;
            DOWN_LEFT.m_orthoCW = UP_LEFT;
            DOWN_LEFT.m_orthoCCW = DOWN_RIGHT;

            DISCONNECTED.m_opposite = DISCONNECTED;
            DISCONNECTED.m_orthoCW = DISCONNECTED;
            DISCONNECTED.m_orthoCCW = DISCONNECTED;
        }

        public Vector2Int GetDir()
        {
            return this.m_dir;
        }

        public float GetOrientation()
        {
            return this.m_dir.GetOrientation();
        }

        public ConnectionDirection GetOpposite()
        {
            return this.m_opposite;
        }

        public ConnectionDirection GetOrthoCW()
        {
            return this.m_orthoCW;
        }

        public ConnectionDirection GetOrthoCCW()
        {
            return this.m_orthoCCW;
        }

        public bool IsOrthogonal(ConnectionDirection dir)
        {
            return dir == this.m_orthoCW || dir == this.m_orthoCCW;
        }

        public bool IsOpposite(ConnectionDirection dir)
        {
            return dir == this.m_opposite;
        }

        /// <summary>
        /// Mirrors across the vertical axis by negating x. LEFT becomes RIGHT and UP_LEFT becomes
        /// UP_RIGHT, while UP, DOWN and DISCONNECTED stay the same.
        /// </summary>
        public ConnectionDirection GetFlipped()
        {
            Vector2Int flippedVector = new Vector2Int(-this.m_dir.x, this.m_dir.y);

            return VectorToDirMap[flippedVector];
        }

        /// <summary>
        /// Each quarter turn reads a precomputed link: 90 gives clockwise, 180 the opposite and 270
        /// counter-clockwise. Any other value returns this direction unchanged, and DISCONNECTED
        /// rotates to itself.
        /// </summary>
        public ConnectionDirection GetRotation(RotationAngle rotation)
        {
            if (rotation == RotationAngle.Rotate_90)
            {
                return this.m_orthoCW;
            }
            else if (rotation == RotationAngle.Rotate_180)
            {
                return this.m_opposite;
            }
            else if (rotation == RotationAngle.Rotate_270)
            {
                return this.m_orthoCCW;
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// Pads names shorter than five characters with spaces. Longer names such as UP_LEFT are
        /// returned unchanged.
        /// </summary>
        public string ToMonospaceString()
        {
            string name = this.GetName();

            while (name.Length < 5)
            {
                name += ' ';
            }

            return name;
        }
    }
}
