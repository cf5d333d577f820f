/*
 * Keeps a transform resting on the ground below it and tilted to match it, every frame. Update
 * calls UpdatePosition, which asks GetGroundRotation to cast three downward rays from the left,
 * right and forward probe transforms. When all three rays hit, that method snaps the object's
 * height to the ground and returns a rotation from world up to the ground normal. UpdatePosition
 * then combines this tilt with the object's current heading.
 */
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Utils
{
    public class FollowGroundElevationBhv : MonoBehaviour
    {
        [SerializeField]
        Transform m_leftRaycastPos;
        [SerializeField]
        Transform m_rightRaycastPos;
        [SerializeField]
        Transform m_forwardRaycastPos;
        [SerializeField]
        LayerMask m_groundLayer;

        private Vector3 m_targetPos;
        private Vector3 m_prevPos;
        private Vector3 m_leftRayHitPos;
        private Vector3 m_rightRayHitPos;
        private Vector3 m_forwardRayHitPos;
        private Vector3 m_newUp;

        void Awake()
        {
            m_prevPos = transform.position;
        }

        void Update()
        {
            UpdatePosition();
        }

        /// <summary>
        /// Ground tilt is applied on top of a level facing built from the current forward with that
        /// tilt taken off, so yaw is kept while pitch and roll come from the ground.
        /// </summary>
        public void UpdatePosition()
        {
            m_targetPos = transform.position;
            m_prevPos = m_targetPos;
            var fromToRotation = GetGroundRotation();
            // Rotating forward by the inverse tilt expresses it in the untilted frame, and the
            // projection then removes its pitch there. When the tilt is identity, this simply
            // levels the object.
            fromToRotation *= Quaternion.LookRotation(Vector3.ProjectOnPlane(Quaternion.Inverse(fromToRotation) * transform.forward, Vector3.up), Vector3.up);
            transform.rotation = fromToRotation;
        }

        private Quaternion GetGroundRotation()
        {
            var fromToRotation = Quaternion.identity;
            // Each ray starts 5 units above its probe and is 10 units long, so ground is found
            // only between 5 units above and 5 units below a probe.
            var offset = Vector3.up * 5;
            var leftRay = new Ray(m_leftRaycastPos.position + offset, Vector3.down);
            var rightRay = new Ray(m_rightRaycastPos.position + offset, Vector3.down);
            var forwardRay = new Ray(m_forwardRaycastPos.position + offset, Vector3.down);
            RaycastHit leftRayHit = new RaycastHit();
            RaycastHit rightRayHit = new RaycastHit();
            RaycastHit forwardRayHit = new RaycastHit();

            // The && chain stops at the first miss. On any miss, identity is returned and the
            // position is left unchanged, so UpdatePosition levels the object and keeps only its
            // yaw.
            if (Physics.Raycast(leftRay, out leftRayHit, 10.0f, m_groundLayer) &&
                Physics.Raycast(rightRay, out rightRayHit, 10.0f, m_groundLayer) &&
                Physics.Raycast(forwardRay, out forwardRayHit, 10.0f, m_groundLayer))
            {
                m_leftRayHitPos = leftRayHit.point;
                m_rightRayHitPos = rightRayHit.point;
                m_forwardRayHitPos = forwardRayHit.point;
                Vector3 toLeft = m_leftRayHitPos - m_forwardRayHitPos;
                Vector3 toRight = m_rightRayHitPos - m_forwardRayHitPos;
                // Both vectors run from the forward hit to a side hit, and the Vector3Utils.Cross
                // result is used as the new up.
                m_newUp = Vector3Utils.Cross(toRight, toLeft);

                fromToRotation = Quaternion.FromToRotation(Vector3.up, m_newUp);

                var pos = transform.position;
                // Only the left hit sets the height. Example: with the left probe at y 2.0 and its
                // hit at 1.5, the object moves down by 0.5.
                pos.y += (m_leftRayHitPos.y - m_leftRaycastPos.position.y);
                transform.position = pos;
                m_targetPos.y = pos.y;
            }
            return fromToRotation;
        }
    }
}
