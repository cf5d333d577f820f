/*
 * Adds a shake offset to a virtual camera's position at the Aim stage. CameraShakePlayable
 * instances register and unregister here. The list is kept in descending priority, and each frame
 * the first shaker with a non-zero offset is used. That offset is scaled by gain times the camera
 * shake option, or by an editor-prefs override, and its X is mirrored when the camera's scale is
 * negative.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using Assets.Code.Options;
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.UI.Options;

namespace Assets.Code.Gfx.Timeline
{
    [ExecuteAlways]
    public class CameraShakeListener : CinemachineExtension
    {
        [Tooltip("Gain to apply to the shake Track.  1 is normal strength.  Setting this to 0 completely mutes the signal.")]
        public float m_Gain = 1.0f;

        private List<CameraShakePlayable> m_CameraShakers = new List<CameraShakePlayable>();

        protected override void OnEnable()
        {
            // Shakers that were registered before a disable are dropped on re-enable.
            m_CameraShakers.Clear();
        }

        public void AddCameraShaker(CameraShakePlayable playable)
        {
            m_CameraShakers.Add(playable);
            // Highest priority comes first after every add. List.Sort is unstable, so equal
            // priorities have no fixed order.
            m_CameraShakers.Sort(delegate (CameraShakePlayable a, CameraShakePlayable b) { return b.Priority.CompareTo(a.Priority); });
        }

        public void RemoveCameraShaker(CameraShakePlayable playable)
        {
            m_CameraShakers.Remove(playable);
        }

        public bool ContainsCameraShaker(CameraShakePlayable playable)
        {
            return m_CameraShakers.Contains(playable);
        }

        protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            // Outside play mode the option check is skipped, so shakes still show in edit mode.
            bool isCameraShakeEnabled = (!Application.isPlaying || OptionsGame.Instance.ProfileOptions.IsCameraShakeEnabled());
            if (m_CameraShakers.Count == 0 || !isCameraShakeEnabled)
            {
                return;
            }

            if (stage == CinemachineCore.Stage.Aim)
            {
                Vector3 cameraOffset = Vector3.zero;
                for (int i = 0; i < m_CameraShakers.Count; ++i)
                {
                    cameraOffset = m_CameraShakers[i].CurrentOffset;
                    // A higher-priority shaker whose curve is at zero this frame gives way to the
                    // next one.
                    if (cameraOffset.sqrMagnitude != 0)
                    {
                        break;
                    }
                }

                float cameraShakeValue = m_Gain * OptionsGame.Instance.ProfileOptions.GetFloatValue(OptionsValue.CAMERA_SHAKE);
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS))
                {
                    cameraShakeValue = m_Gain * TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_CAMERA_SHAKE);
                }
                cameraOffset *= cameraShakeValue;
                if (transform.lossyScale.x < 0)
                {
                    // E.g. (0.2,0.1,0) becomes (-0.2,0.1,0) under a negative X scale.
                    cameraOffset.x *= -1;
                }
                state.PositionCorrection += cameraOffset;
            }
        }
    }
}
