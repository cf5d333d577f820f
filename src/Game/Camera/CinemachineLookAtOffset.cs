/*
 * After the Body stage, writes a configured offset into the tracked-object offset of the composer
 * found in children, mirrored on x when the object has negative x scale. It does not touch the
 * camera state itself.
 */
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game.Camera {
    [ExecuteAlways]
    public class CinemachineLookAtOffset : CinemachineExtension {
        // Offset to apply to the LookAt position of the camera.
        [SerializeField]
        Vector3 m_LookAtOffset;

        // Caching the composer for repeated access.
        private CinemachineComposer m_CachedComposer;

        protected override void PostPipelineStageCallback( CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime ) {
            if ( stage != CinemachineCore.Stage.Body ) {
                return;
            }
            Vector3 offset = m_LookAtOffset;
            // Negative x scale means the rig is mirrored: an offset of (1, 0, 0) becomes (-1, 0,
            // 0).
            if ( transform.lossyScale.x < 0 ) {
                offset.x *= -1;
            }

            // Looks up the composer again when none is cached, it was destroyed, or it belongs to
            // another camera.
            if ( m_CachedComposer == null || m_CachedComposer.VirtualCamera != vcam ) {
                m_CachedComposer = GetComponentInChildren<CinemachineComposer>();
            }
            if ( m_CachedComposer == null )
                return;

            m_CachedComposer.m_TrackedObjectOffset = offset;
        }
    }
}
