/*
 * Pooled, mutable point where a road meets a cell edge: a cell coordinate, a facing direction and
 * an elevation. Instances come from Create and go back through Free, and flip, rotation and
 * permutation change them in place. Equality, hashing and ordering use only coords and direction.
 */
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using System;
using UnityEngine;

namespace Assets.Code.Map.Generation.Row
{
    public class RoadConnectionPoint : IEquatable<RoadConnectionPoint>, IFreeable
    {
        private Vector2Int m_coords;
        private int m_elevation;
        private ConnectionDirection m_dir;

        public static Pool<RoadConnectionPoint> s_Pool = new Pool<RoadConnectionPoint>(preallocation: 500);
        public static RoadConnectionPoint Create(Vector2Int coords, ConnectionDirection dir, int elevation)
        {
            var support = s_Pool.Create();
            support.Construct(coords,dir, elevation);
            return support;
        }

        /// <summary>
        /// Orders by x, then y, then the direction's enum value; for example (1,5) sorts before
        /// (2,0) whatever the directions.
        /// </summary>
        public static int CompareRoadConnectionPoints(RoadConnectionPoint a, RoadConnectionPoint b)
        {
            if (a.m_coords.x == b.m_coords.x)
                if(a.m_coords.y == b.m_coords.y)
                    return a.m_dir.EnumValue - b.m_dir.EnumValue;
                else
                    return a.m_coords.y - b.m_coords.y;
            else
                return a.m_coords.x - b.m_coords.x;
        }

        private void Construct(Vector2Int coords, ConnectionDirection dir, int elevation)
        {
            m_coords = coords;
            m_dir = dir;
            m_elevation = elevation;
        }

        public Vector3 GetPosition()
        {
            // Offsets the cell coords half a tile along the direction's vector before scaling by
            // TILE_SIZE, giving a point on the side the direction faces.
            return (m_coords.ToX0Y() + m_dir.GetDir().ToX0Y() * .5f) * GameConstants.TILE_SIZE;
        }

        public Vector2Int GetCoords()
        {
            return m_coords;
        }

        public ConnectionDirection GetDir()
        {
            return m_dir;
        }

        public int GetElevation()
        {
            return m_elevation;
        }

        public void SetElevation(int elevation)
        {
            m_elevation = elevation;
        }

        public void LowerElevation(int amount)
        {
            m_elevation -= amount;
        }


        public void Flip()
        {
            m_coords.x = -m_coords.x;
            m_dir = m_dir.GetFlipped();
        }

        public void Rotate(RotationAngle angle)
        {
            m_coords = m_coords.GetRotation(angle);
            m_dir = m_dir.GetRotation(angle);
        }

        public void ApplyPermutation(Vector2Int offset, ShapePermutation permutation)
        {
            // Moves the shape's main cell to the origin so flip and rotation pivot about it. It
            // flips before rotating, since the two do not commute, then places the result at
            // offset.
            m_coords -= permutation.m_shape.GetMainCell();
            if (permutation.m_flipped == true)
                Flip();
            Rotate(permutation.m_angle);
            m_coords += offset;
        }

        /// <summary>
        /// Elevation is not compared, so changing it leaves equality and the hash unchanged.
        /// </summary>
        public bool Equals(RoadConnectionPoint o)
        {
            return m_dir == o.m_dir && m_coords == o.m_coords;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RoadConnectionPoint);
        }

        public override int GetHashCode()
        {
            return m_coords.GetHashCode() + m_dir.GetHashCode();
        }

        public override string ToString()
        {
            return m_dir.ToString() + " " + m_coords.ToString();
        }

        /// <summary>
        /// Returns the instance to the shared pool, where a later Create may hand it out again with
        /// new values.
        /// </summary>
        public void Free()
        {
            s_Pool.Free(this);
        }


    }
}
