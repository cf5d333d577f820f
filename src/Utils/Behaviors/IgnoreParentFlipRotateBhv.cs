using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    // Ignores the scale transformation of a parent object. Useful if you need to flip the train, but
    // want to ignore the parent scale transformation on certain objects
    public class IgnoreParentFlipRotateBhv : MonoBehaviour
    {
        /// <summary>
        /// Keeps the rotation from Awake and mirrors the local X scale if a parent flips X between
        /// Awake and Start.
        /// </summary>
        private Vector3 m_targetRotation;
        private Vector3 m_targetScale;
        private Vector3 m_lossyScale;

        private void Awake()
        {
            m_targetRotation = transform.eulerAngles;
            m_targetScale = transform.localScale;
            m_lossyScale = transform.lossyScale;
        }

        private void Start()
        {
            transform.eulerAngles = m_targetRotation;
            // A negative product means the lossy X scale changed sign, for example 1 then -1.
            if (m_lossyScale.x * transform.lossyScale.x < 0)
            {
                m_targetScale.x *= -1f;
                transform.localScale = m_targetScale;
            }
        }
    }
}
