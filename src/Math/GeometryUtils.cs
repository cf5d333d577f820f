using UnityEngine;

namespace Assets.Code.Math
{
    /// <summary>
    /// A set of utilities for geometrical equations
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Returns the angle in radians, since arc length = radius * angle; a zero radius divides
        /// by zero.
        /// </summary>
        public static float GetRotationFromArcLength(float circleRadius, float arcLength)
        {
            // http://www.mathopenref.com/arclength.html
            return arcLength / circleRadius;
        }
    }
}
