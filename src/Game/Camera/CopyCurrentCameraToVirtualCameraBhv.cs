/*
 * While its virtual camera is neither live nor blending, copies each frame what the brain is
 * outputting: the blend result, or the active camera's state. Once the camera becomes active,
 * copying stops and the Body-stage callback overrides its position, orientation and lens with the
 * last copy. The camera therefore starts from exactly what was on screen at the moment it took
 * over.
 */
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game.Camera {
    [RequireComponent( typeof( CinemachineVirtualCamera ) )]
    public class CopyCurrentCameraToVirtualCameraBhv : CinemachineExtension {
        private CinemachineVirtualCamera m_ThisCamera;
        private CameraState? m_CopiedCameraState;
        private int m_LastFrameUpdated = -1;

        private void CopyFromBrain() {
            CinemachineBrain cinemachineBrain = Utils.CinemachineHelperUtil.GetMainCinemachineBrain();
            if ( cinemachineBrain == null ) {
                return;
            }

            // During a blend, copies the blended result rather than either camera.
            if ( cinemachineBrain.IsBlending ) {
                // Null when there is no active blend, which leaves no state to apply.
                m_CopiedCameraState = cinemachineBrain.ActiveBlend?.State;
            }
            else {
                m_CopiedCameraState = cinemachineBrain.ActiveVirtualCamera?.State;
            }
        }      


        protected override void OnEnable() {
            base.OnEnable();
            m_ThisCamera = GetComponent<CinemachineVirtualCamera>();
        }

        protected override void PostPipelineStageCallback( CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime ) {
            // Only overrides while this camera is live or part of a blend.
            if ( !Utils.CinemachineHelperUtil.IsActiveCamera( m_ThisCamera, Utils.CinemachineHelperUtil.CameraActiveOptions.Active |
                        Utils.CinemachineHelperUtil.CameraActiveOptions.BlendFrom | Utils.CinemachineHelperUtil.CameraActiveOptions.BlendTo) ) {
                return;
            }

            if ( stage != CinemachineCore.Stage.Body ) {
                return;
            }

            if ( !m_CopiedCameraState.HasValue ) {
                return;
            }

            // Corrected position is raw plus correction, so this makes it the copied final
            // position.
            state.PositionCorrection = m_CopiedCameraState.Value.FinalPosition - state.RawPosition;
            // Corrected orientation is raw times correction, so this makes it the copied final
            // orientation.
            state.OrientationCorrection = Quaternion.Inverse( state.RawOrientation ) * m_CopiedCameraState.Value.FinalOrientation;
            state.Lens = m_CopiedCameraState.Value.Lens;

            m_LastFrameUpdated = Time.frameCount;
        }

        private void Update() {
            if ( !Utils.CinemachineHelperUtil.IsActiveCamera( m_ThisCamera, Utils.CinemachineHelperUtil.CameraActiveOptions.Active |
                        Utils.CinemachineHelperUtil.CameraActiveOptions.BlendFrom | Utils.CinemachineHelperUtil.CameraActiveOptions.BlendTo) ) {
                // Copies only while inactive, so the snapshot taken just before activation is the
                // one applied.
                CopyFromBrain();
            }
        }
    }
}
