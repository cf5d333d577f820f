/*
 * Switches the blended camera between a default virtual camera and other cameras, using one blend
 * definition when leaving the default and another when returning to it. Enabling the component,
 * and entering a game mode while it is active, both snap back to the default with no transition.
 */
using Cinemachine;
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.CommonLogic.Presentation
{
    public class BlendActiveCameraBhv : BlendCameraBaseBhv, IGameModeEnterStart
    {
        private Coroutine m_DelayCoroutine;

        [SerializeField]
        private CinemachineBlendDefinition m_BlendSettings;

        [SerializeField]
        private CinemachineBlendDefinition m_BlendBackSettings;

        [SerializeField]
        private CinemachineVirtualCameraBase m_DefaultCamera;
        
        protected override void Initialize()
        {
            base.Initialize();

            if (m_DefaultCamera == null)
            {
                Debug.LogError(name + " BlendActiveCameraBhv needs a default camera", gameObject);
                return;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ResetCamera(true);
        }

        public void SetActiveCamera(CinemachineVirtualCameraBase camera)
        {
            // The target decides the blend: moving to the default uses m_BlendBackSettings, and
            // moving to any other camera uses m_BlendSettings.
            CinemachineBlendDefinition blendSettings = (camera == m_DefaultCamera) ? m_BlendBackSettings : m_BlendSettings;
            SetCamera(camera, blendSettings);
        }

        public void ResetCamera(bool skipTransition)
        {
            if (skipTransition)
            {
                // Null blend settings make SetCamera switch at once.
                SetCamera(m_DefaultCamera, null);
            }
            else
            {
                SetActiveCamera(m_DefaultCamera);
            }
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (isActiveAndEnabled)
            {
                ResetCamera(true);
            }
        }
    }
}
