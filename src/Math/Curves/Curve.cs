/*
 * Abstract base for curves parameterized by t from 0 to 1. Subclasses supply position, tangent and
 * closest-parameter search, and the base derives approximate length and closest point from them.
 */
using System;

using UnityEngine;

namespace Assets.Code.Math.Curves {
    [System.Serializable]
    public abstract class Curve : ICurve {

        protected Curve(Vector3 start, Vector3 end) { }

        [SerializeField]
        protected Vector3 m_start;

        [SerializeField]
        protected Vector3 m_end;

        /// <summary>
        /// Sums chord lengths over precision equal steps, starting at m_start. Precision 2 measures
        /// start to GetValue(0.5) to GetValue(1); 0 or less returns 0.
        /// </summary>
        public float GetApproxLength(int precision = 50) {

            float length = 0.0f;
            Vector3 lastPoint = m_start;
            for (int pointId = 1; pointId <= precision; ++pointId) {
                Vector3 nextPoint = GetValue((float)pointId / (float)precision);
                length += Vector3Utils.Distance(lastPoint, nextPoint);
                lastPoint = nextPoint;
            }

            return length;
        }

        public Vector3 GetClosestValue(Vector3 point) {
            return GetValue(GetClosestT(point));
        }

        public abstract Vector3 GetValue(float t);

        public abstract Vector3 GetTangent(float t);

        public abstract float GetClosestT(Vector3 point);
    }
}
