/*
 * After the Body stage, adds a fixed offset scaled per axis by the object's world scale; it runs
 * in the editor too.
 */
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game.Camera {
    [ExecuteAlways]
    public class SimpleCameraOffset : CinemachineExtension {
        public Vector3 Offset = Vector3.zero;

        protected override void PostPipelineStageCallback( CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime ) {
            if ( stage != CinemachineCore.Stage.Body ) {
                return;
            }

            // Example: Offset (1, 0, 0) with scale (-1, 1, 1) moves the camera by (-1, 0, 0).
            state.PositionCorrection += Vector3.Scale( Offset, transform.lossyScale );
        }
    }
}
