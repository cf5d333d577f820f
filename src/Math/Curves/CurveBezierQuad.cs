/*
 * Represents a quadratic Bezier curve from start, control and end points. It caches the
 * start-to-control and control-to-end differences that GetValue and GetTangent use, and Reset and
 * each setter refresh the differences that involve the point they change.
 */
using Assets.Code.Math;

using UnityEngine;

namespace Assets.Code.Math.Curves
{
    [System.Serializable]
    public class CurveBezierQuad : Curve {

        [SerializeField]
        private Vector3 m_startToCtrl;

        [SerializeField]
        private Vector3 m_control;

        [SerializeField]
        private Vector3 m_ctrlToEnd;

        public static Vector3 GetValue(Vector3 start, Vector3 end, Vector3 control, float t) {
            float invT = 1 - t;
            return MathUtils.Squared(invT) * start + 2 * invT * t * control + MathUtils.Squared(t) * end;
        }

        public CurveBezierQuad(Vector3 start, Vector3 end, Vector3 control) : base(start, end) {
            Reset(start, end, control);
        }

        public void Reset(Vector3 start, Vector3 end, Vector3 control) {
            m_start = start;
            m_startToCtrl = control - start;
            m_control = control;
            m_ctrlToEnd = end - control;
            m_end = end;
        }

        public void SetStart(Vector3 start) {
            m_start = start;
            m_startToCtrl = m_control - m_start;
        }

        public Vector3 GetStart() {
            return m_start;
        }

        public void SetEnd(Vector3 end) {
            m_end = end;
            m_ctrlToEnd = m_end - m_control;
        }

        public Vector3 GetEnd() {
            return m_end;
        }

        public void SetCtrl(Vector3 control) {
            m_control = control;
            m_startToCtrl = m_control - m_start;
            m_ctrlToEnd = m_end - m_control;
        }

        public Vector3 GetCtrl() {
            return m_control;
        }

        /// <summary>
        /// Equal to the Bernstein form (1 - t)^2 start + 2t(1 - t) control + t^2 end; at t = 0.5 it
        /// gives 0.25 start + 0.5 control + 0.25 end.
        /// </summary>
        public override Vector3 GetValue(float t) {
            float t_sqrd = MathUtils.Squared(t);
            return m_start + m_startToCtrl * (t + t - t_sqrd) + m_ctrlToEnd * t_sqrd;
        }

        public override float GetClosestT(Vector3 point) {
            // Returns 0 for any point, so GetClosestValue yields the start point.
            return 0.0f;
        }

        /// <summary>
        /// Unnormalized derivative; at t = 0 it is 2(control - start), and at t = 1 it is 2(end -
        /// control).
        /// </summary>
        public override Vector3 GetTangent(float t) {
            float twoT = 2 * t;
            return (2 - twoT) * m_startToCtrl + (twoT) * m_ctrlToEnd;
        }
    }
}
