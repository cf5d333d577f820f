/*
 * While its virtual camera is live or blending, overrides its Body-stage result with the state of
 * another virtual camera found by tag. The target is looked up lazily and cached once found. With
 * m_UpdateEveryFrame set, the copied state is refreshed every frame. Otherwise it is taken on
 * first use or after a gap of more than one frame without an override, and held as a frozen
 * snapshot in between.
 */
using Cinemachine;
using Cinemachine.Utility;
using UnityEngine;

namespace Assets.Code.Game.Camera {
    [ExecuteAlways]
    [RequireComponent( typeof( CinemachineVirtualCamera ) )]
    /// <summary>
    /// For some absurd reason Cinemachine does not want to let you remote control
    /// another camera. So instead we copy the values
    /// </summary>
    public class CopyVirtualCameraByTagBhv : CinemachineExtension {
        [SerializeField]
        [TagField]
        private string m_CameraTag;
        [SerializeField]
        private bool m_UpdateEveryFrame = false;

        private CinemachineVirtualCamera m_ThisCamera;
        private CinemachineVirtualCamera m_TargetCamera;
        private CameraState? m_SavedState;
        private int m_LastFrameUpdated = int.MinValue;

        /// <summary>
        /// Searches only while no target is cached; a destroyed target compares equal to null and
        /// is searched for again.
        /// </summary>
        private void TryUpdateTarget() {
            if ( m_TargetCamera != null ) {
                return;
            }

            if ( string.IsNullOrEmpty( m_CameraTag ) ) {
                return;
            }

            // FindWithTag returns one active object with the tag. If that object has no virtual
            // camera, the search repeats on the next call.
            GameObject targetObject = GameObject.FindWithTag( m_CameraTag );
            if ( targetObject != null ) {
                m_TargetCamera = targetObject.GetComponent<CinemachineVirtualCamera>();
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            m_ThisCamera = GetComponent<CinemachineVirtualCamera>();
        }

        protected override void PostPipelineStageCallback( CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime ) {
            if ( !Utils.CinemachineHelperUtil.IsActiveCamera( m_ThisCamera, Utils.CinemachineHelperUtil.CameraActiveOptions.Active |
                        Utils.CinemachineHelperUtil.CameraActiveOptions.BlendFrom | Utils.CinemachineHelperUtil.CameraActiveOptions.BlendTo) ) {
                return;
            }

            if ( stage != CinemachineCore.Stage.Body ) {
                return;
            }

            TryUpdateTarget();

            if ( m_TargetCamera == null ) {
                return;
            }

            // Example: with m_UpdateEveryFrame off, overrides on frames 10 and 11 share the
            // frame-10 snapshot. If the next one comes on frame 13, 13 - 11 = 2 > 1, so a fresh
            // state is taken.
            if ( m_UpdateEveryFrame || !m_SavedState.HasValue || ( ( Time.frameCount - m_LastFrameUpdated ) > 1 ) ) {
                m_SavedState = m_TargetCamera.State;
            }

            // Correction chosen so that raw plus correction equals the target's final position.
            state.PositionCorrection = m_SavedState.Value.FinalPosition - state.RawPosition;
            // Raw times this correction yields the target's final orientation.
            state.OrientationCorrection = Quaternion.Inverse( state.RawOrientation ) * m_SavedState.Value.FinalOrientation;
            state.Lens = m_SavedState.Value.Lens;

            m_LastFrameUpdated = Time.frameCount;
        }

        /// <summary>
        /// Writes the source's lens (field of view and clip planes) and final pose onto the
        /// destination camera, then updates the destination and forces a manual brain update.
        /// </summary>
        private void CopyCameraValues( CinemachineVirtualCamera source, CinemachineVirtualCamera dest ) {
            if ( source != null && dest != null ) {
                CinemachineBrain cinemachineBrain = Utils.CinemachineHelperUtil.GetMainCinemachineBrain();

                dest.m_Lens.FieldOfView = source.State.Lens.FieldOfView;
                dest.m_Lens.NearClipPlane = source.State.Lens.NearClipPlane;
                dest.m_Lens.FarClipPlane = source.State.Lens.FarClipPlane;

                dest.transform.position = source.State.FinalPosition;
                dest.transform.rotation = source.State.FinalOrientation;

                dest.UpdateCameraState( Vector3.up, 0f );
                cinemachineBrain.ManualUpdate();
            }
        }

        private CameraState CopyState( CinemachineVirtualCamera source ) {
            return default( CameraState );
        }
    }
}
