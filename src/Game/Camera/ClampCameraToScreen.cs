/*
 * In the Finalize stage, rebuilds the camera's projection and view matrices from the current state
 * and projects the m_MaxPosition marker. When the marker lies left of the right screen edge, it
 * finds the point on that edge at the marker's depth. The view-space x difference between the two
 * is added to the position correction.
 */
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game.Camera {
    public class ClampCameraToScreen : CinemachineExtension {
        [SerializeField] private Transform m_MaxPosition;

        protected override void PostPipelineStageCallback( CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime ) {
            if ( stage != CinemachineCore.Stage.Finalize ) {
                return;
            }

            Vector3 clampPositionCorrection = Vector3.zero;
            Matrix4x4 projMatrix = Matrix4x4.Perspective( state.Lens.FieldOfView, state.Lens.Aspect, state.Lens.NearClipPlane, state.Lens.FarClipPlane );
            // The -1 z scale turns the camera transform into a view space where the camera looks
            // down negative z, matching Matrix4x4.Perspective.
            Matrix4x4 cameraView = Matrix4x4.TRS( state.CorrectedPosition, state.CorrectedOrientation, new Vector3( 1.0f, 1.0f, -1.0f ) );
            Matrix4x4 viewMatrix = projMatrix * cameraView.inverse;

            if ( m_MaxPosition != null ) {
                Vector4 positionWorld = new Vector4( m_MaxPosition.position.x, m_MaxPosition.position.y, m_MaxPosition.position.z, 1.0f );
                Vector4 positionClipSpace = viewMatrix * positionWorld;
                Vector4 positionViewSpace = cameraView.inverse * positionWorld;

                Vector3 viewportPos = ClipSpaceToViewport( positionClipSpace );
                // Corrects only when the marker is left of the right edge (viewport x below 1);
                // past the edge nothing changes.
                if ( viewportPos.x < 1 ) {
                    Vector3 fullscreenPos = viewportPos;
                    fullscreenPos.x = 1;

                    Vector4 fullscreenClipSpace = ViewportToClipSpace( fullscreenPos, positionClipSpace.w );
                    // z and w keep their clip-space values, so the inverse projection gives the
                    // point on the right edge at the marker's depth.
                    Vector4 fullscreenViewSpace = projMatrix.inverse * fullscreenClipSpace;

                    clampPositionCorrection.x += positionViewSpace.x - fullscreenViewSpace.x;
                }
            }

            state.PositionCorrection += clampPositionCorrection;
        }

        public static Vector3 ClipSpaceToViewport( Vector4 aPos ) {
            // Convert from clip space to screen space
            aPos.x /= aPos.w;
            aPos.y /= aPos.w;

            // Convert from screen space to viewport space
            aPos.x = ( aPos.x + 1.0f ) * 0.5f;
            aPos.y = ( aPos.y + 1.0f ) * 0.5f;

            return (Vector3)aPos;
        }

        public static Vector4 ViewportToClipSpace( Vector3 aPos, float w ) {
            // Convert from viewport space to screen space
            aPos.x = ( aPos.x / 0.5f - 1.0f ) * w;
            aPos.y = ( aPos.y / 0.5f - 1.0f ) * w;

            // Convert from screen space to clip space
            return new Vector4( aPos.x, aPos.y, aPos.z, w );
        }
    }
}
