/*
 * Component with no behaviour of its own; it exposes one inspector-set flag, IsLookAtTarget, that
 * other code can only read.
 */
using UnityEngine;

namespace Assets.Code.Animation
{
    public class CameraFollowTarget : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private bool m_IsLookAtTarget;

        #endregion
        
        #region Properties

        public bool IsLookAtTarget
        {
            get
            {
                return m_IsLookAtTarget;
            }
        }

        #endregion
    }
}
