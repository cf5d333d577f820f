/*
 * Holds selected world axes of the object at the values they had when it was last enabled, while
 * the other axes follow the transform. It runs in LateUpdate so it acts after Update has moved the
 * object or its parent.
 */
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class HoldWorldPositionBhv : MonoBehaviour
    {
        private bool m_isDirty;
        private Vector3 m_desiredWorldPosition;

        [SerializeField]
        private bool m_holdX;

        [SerializeField]
        private bool m_holdY;

        [SerializeField]
        private bool m_holdZ;

        private void OnEnable()
        {
            // Makes the next LateUpdate capture a fresh position, so each re-enable resets the
            // held values.
            m_isDirty = true;
        }

        private void LateUpdate()
        {
            if (m_isDirty)
            {
                m_desiredWorldPosition = transform.position;
                m_isDirty = false;
            }
            else
            {
                // With m_holdY set, a parent lift that moves the object from y 1 to y 3 is undone
                // every frame back to 1, while x and z keep following.
                if (!m_holdX)
                {
                    m_desiredWorldPosition.x = transform.position.x;
                }

                if (!m_holdY)
                {
                    m_desiredWorldPosition.y = transform.position.y;
                }

                if (!m_holdZ)
                {
                    m_desiredWorldPosition.z = transform.position.z;
                }
            }

            transform.position = m_desiredWorldPosition;
        }
    }
}
