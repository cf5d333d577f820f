/*
 * Welds this object to a rigidbody it collides with, using a FixedJoint set up at the contact
 * point. In LateUpdate the joint is removed once this object has drifted far enough from that
 * contact point, or from an optional check point. Only one joint exists at a time, so a new one
 * can form only after the old one is gone.
 */
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Gfx.Physics
{
    /// <summary>
    /// Attaches a fixed joint onto this game object when another collider with a rigidbody
    /// enters this object's collision box.  The joint is destroyed after the 
    /// <see cref="m_BreakingDistance"/> has been surpassed.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class AttachJointOnContact : MonoBehaviour
    {
        #region FIELDS
        /// <summary>
        /// The infinite default means physics never breaks the joint by force, which leaves removal
        /// to the distance check.
        /// </summary>
        [SerializeField]
        private float m_BreakingForce = float.PositiveInfinity;
        [SerializeField]
        private float m_BreakingDistance = 2;

        private FixedJoint m_Joint;
        /// <summary>
        /// World-space contact point at attach time; LateUpdate measures drift from it.
        /// </summary>
        private Vector3 m_OriginialJointPos;

        [SerializeField]
        private bool m_CheckDistanceFromPoint = false;
        [SerializeField, Conditional("m_CheckDistanceFromPoint")] private Transform m_CheckPoint;
        #endregion

        private void OnCollisionEnter(Collision collision)
        {
            if (m_Joint == null)
            {
                Rigidbody rb = collision.gameObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    m_Joint = gameObject.AddComponent<FixedJoint>();
                    m_Joint.connectedBody = rb;
                    m_Joint.connectedAnchor = transform.InverseTransformPoint(collision.contacts[0].point);
                    m_Joint.breakForce = m_BreakingForce;

                    m_OriginialJointPos = collision.contacts[0].point;
                }
            }
        }

        private void LateUpdate()
        {
            if (m_Joint != null)
            {
                Vector3 checkDistance;
                if (m_CheckDistanceFromPoint && m_CheckPoint != null)
                {
                    checkDistance = m_CheckPoint.position - transform.position;
                }
                else
                {
                    checkDistance = m_OriginialJointPos - transform.position;
                }

                // Squared lengths avoid a square root. A breaking distance of 2 gives a threshold
                // of 4, so an offset of 1.5 (squared 2.25) keeps the joint.
                if (checkDistance.sqrMagnitude >= (m_BreakingDistance * m_BreakingDistance))
                {
                    Destroy(m_Joint);
                    // Clearing the reference lets the next OnCollisionEnter attach a fresh joint.
                    m_Joint = null;
                }
            }
        }
    }
}
