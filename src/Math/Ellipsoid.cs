using System;
using UnityEngine;

namespace Assets.Code.Math
{
    /// <summary>
    /// Represents a area/volume in the shape of an ellipsoid, with 3 radi from its center
    /// </summary>
    public class Ellipsoid : IShape, IArea, IVolume, ICloneable
    {
        private Vector3 m_pos; // Position of this ellipsoids center

        private Vector3 m_forward; // The forward vector direction
        private Vector3 m_right; // The right vector direction

        private Vector3 m_radii; // Radii to determine the shape & volume

        public Ellipsoid(Vector3 pos, Vector3 forward, Vector3 right, float forwardRadius, float rightRadius, float upRadius)
        {
            m_pos = pos;
            m_forward = forward.normalized;
            m_right = right.normalized;
            SetForwardRadius(forwardRadius);
            SetRightRadius(rightRadius);
            SetUpRadius(upRadius);
        }

        public object Clone()
        {
            // The radii argument order is forward, right, up, which maps to the z, x and y
            // components of m_radii.
            return new Ellipsoid(m_pos, m_forward, m_right, m_radii.z, m_radii.x, m_radii.y);
        }

        public Vector3 Up
        {
            // Up is always rebuilt from forward and right, so it is only perpendicular to both
            // when they are not parallel; parallel or zero vectors give a zero Up.
            get { return Vector3Utils.Cross(m_forward, m_right).normalized; }
        }

        public void SetForwardRadius(float radius)
        {
            m_radii.z = radius;
        }
        public void SetRightRadius(float radius)
        {
            m_radii.x = radius;
        }
        public void SetUpRadius(float radius)
        {
            m_radii.y = radius;
        }

        public float GetForwardRadius()
        {
            return m_radii.z;
        }
        public float GetRightRadius()
        {
            return m_radii.x;
        }
        public float GetUpRadius()
        {
            return m_radii.y;
        }

        public void SetPosition(Vector3 pos)
        {
            m_pos = pos;
        }
        public Vector3 GetPosition()
        {
            return m_pos;
        }

        public void SetForward(Vector3 dir)
        {
            m_forward = dir.normalized;
        }
        public Vector3 GetForward()
        {
            return m_forward;
        }

        public void SetRight(Vector3 dir)
        {
            m_right = dir.normalized;
        }

        public Vector3 GetRight()
        {
            return m_right;
        }

        /// <summary>
        /// The box spans the center plus and minus all three axis offsets, so for rotated axes it
        /// encloses the ellipsoid but is not its tightest box.
        /// </summary>
        public Bounds GetBounds()
        {
            Vector3 offsetZ = m_forward * GetForwardRadius();
            Vector3 offsetX = m_right * GetRightRadius();
            Vector3 offsetY = Up * GetUpRadius();

            Vector3 maxBound = (m_pos + Vector3.Max(offsetZ, -offsetZ) + Vector3.Max(offsetX, -offsetX) + Vector3.Max(offsetY, -offsetY));
            Vector3 minBound = (m_pos - Vector3.Max(offsetZ, -offsetZ) - Vector3.Max(offsetX, -offsetX) - Vector3.Max(offsetY, -offsetY));

            // Min and Max make the size positive even when a radius or offset component is
            // negative.
            Vector3 minBoundBound = Vector3.Min(maxBound, minBound);
            Vector3 extents = Vector3.Max(maxBound, minBound) - minBoundBound;

            // Bounds takes a full size, not half extents, so this value is twice the absolute
            // offset sum per axis.
            return new Bounds(m_pos, extents);
        }
        
        public Vector3 TransformToLocal(Vector3 pos)
        {
            // B = ( ax * X, ay * Y, az * Z )
            //  a = Local space
            //  B = Point referenced object
            var offset = pos - m_pos;
            // Projecting onto the axes gives local x, y and z only while right, Up and forward are
            // unit length and perpendicular to each other.
            return new Vector3(Vector3Utils.Dot(offset, m_right), // x
                Vector3Utils.Dot(offset, Up), // y
                Vector3Utils.Dot(offset, m_forward)); // z
        }

        public Vector2 TransformToLocal(Vector2 pos)
        {
            // B = ( ax * X, ay * Y, az * Z )
            //  a = Local space
            //  B = Point referenced object
            var offset = Vector3Utils.ToXZ(m_right);
            // Both axes are flattened onto the XZ plane without renormalising, so a tilted forward
            // or right vector shortens the projected local coordinates.
            var offsetb = Vector3Utils.ToXZ(m_forward);

            var offsetc = pos - Vector3Utils.ToXZ(m_pos);
            return new Vector2(Vector2Utils.Dot(offsetc, offset), // x
                Vector2Utils.Dot(offsetc, offsetb)); // z
        }

        /// <summary>
        /// A point is inside when (x/rx)^2 + (y/ry)^2 + (z/rz)^2 &lt;= 1; for radii 2, 1, 1 the
        /// point at local x = 2 gives exactly 1 and counts as inside. A zero radius divides by
        /// zero.
        /// </summary>
        public bool Contains(Vector3 pos)
        {
            // Transform the given point to the ellipsoids local space, since we only care about shape of this ellipsoid
            var posLocal = TransformToLocal(pos);

            // Evaluate shape
            var x = MathUtils.Squared(posLocal.x / GetRightRadius());
            var y = MathUtils.Squared(posLocal.y / GetUpRadius());
            var z = MathUtils.Squared(posLocal.z / GetForwardRadius());

            return (x + y + z) <= 1.0f;
        }

        public bool Contains(Vector2 pos)
        {
            // Transform the given point to the ellipsoids local space, since we only care about shape of this ellipsoid
            var posLocal = TransformToLocal(pos);

            // Evaluate shape
            var x = MathUtils.Squared(posLocal.x / GetRightRadius());
            // In the flat test the second local coordinate is the forward axis, so it is divided
            // by the forward radius.
            var y = MathUtils.Squared(posLocal.y / GetForwardRadius());

            return (x + y) <= 1.0f;
        }
    }
}
