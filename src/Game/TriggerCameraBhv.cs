/*
 * Switches the view to a Cinemachine virtual camera while its trigger is executing. Execute
 * activates the camera's object and takes the brain from the main camera, and EndExecution
 * deactivates the object and drops the brain. IsExecutionBlocking keeps blocking until the blend
 * progress reaches m_BlockExecutionTillBlendValue. Awake finds a child camera if none is assigned
 * and starts it inactive.
 */
using Assets.Code.Utils;
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game
{
    public class TriggerCameraBhv : TriggerPresentationBhv
    {
        [SerializeField]
        private CinemachineVirtualCamera m_VirtualCamera;

        /// <summary>
        /// Example: 0.5 keeps execution blocked while the reported blend progress is below 0.5.
        /// </summary>
        [SerializeField, Tooltip("How far into the camera blend should this block execution of the TileNode?"), Range(0f, 1f)]
        private float m_BlockExecutionTillBlendValue;
        private CinemachineBrain m_CinemachineBrain;

        public override void Execute(Collider other)
        {
            m_VirtualCamera.gameObject.SetActive(true);
            // The brain is looked up on each execute rather than cached in Awake, and it is
            // cleared again in EndExecution.
            m_CinemachineBrain = UnityEngine.Camera.main.GetComponent<CinemachineBrain>();
        }

        public override void EndExecution(Collider other)
        {
            m_VirtualCamera.gameObject.SetActive(false);
            m_CinemachineBrain = null;
        }

        public override bool IsExecutionBlocking()
        {
            return CinemachineHelperUtil.GetCameraBlendProgress(m_VirtualCamera, m_CinemachineBrain) < m_BlockExecutionTillBlendValue;
        }

        protected override void Awake()
        {
            base.Awake();

            if (m_VirtualCamera == null)
            {
                m_VirtualCamera = GetComponentInChildren<CinemachineVirtualCamera>();
            }

            // Kept inactive from Awake so the virtual camera does not take over the view until
            // Execute turns it on.
            m_VirtualCamera.gameObject.SetActive(false);
        }
    }
}
