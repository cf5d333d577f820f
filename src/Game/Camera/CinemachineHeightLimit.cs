/*
 * Keeps the camera at least m_MinimumHeightFromRoad above the nearest road by raising its
 * corrected position after the Body stage; it never lowers it.
 */
using Assets.Code.Map;
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game.Camera {
    public class CinemachineHeightLimit : CinemachineExtension {
        [SerializeField] private float m_MinimumHeightFromRoad = 0.5f;

        private Vector3 m_CameraRoadPos;

        protected override void PostPipelineStageCallback( CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime ) {
            if ( stage != CinemachineCore.Stage.Body ) {
                return;
            }

            if ( MapUtils.TryGetNearestRoadPosition( transform.position, true, out m_CameraRoadPos ) ) {
                float heightLimit = m_CameraRoadPos.y + m_MinimumHeightFromRoad;

                if ( state.CorrectedPosition.y < heightLimit ) {
                    Vector3 correctedPos = state.PositionCorrection;
                    // Example: road y 10 and minimum 0.5 give a limit of 10.5, so a corrected y of
                    // 10.2 gets +0.3.
                    correctedPos.y += heightLimit - state.CorrectedPosition.y;
                    state.PositionCorrection = correctedPos;
                }
            }
        }
    }
}
