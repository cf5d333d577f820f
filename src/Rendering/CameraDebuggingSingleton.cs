/*
 * Draws a debug overlay in the top-left corner of the screen while the DEBUG_CAMERA_INFO
 * preference is on. It shows the active Cinemachine virtual camera or blend, the main camera's
 * position and field of view, and the virtual camera's final position and lens field of view.
 * Other objects can append lines by subscribing to OnAddDebugText, which receives the pooled
 * builder before it is drawn.
 */
using Assets.Code.Utils;
using Cinemachine;
using System.Text;
using UnityEngine;
using Cinemachine.Utility;

namespace Assets.Code.Rendering
{
    public class CameraDebuggingSingleton : SingletonMonoBehaviour<CameraDebuggingSingleton>
    {
        public LightweightAction<StringBuilder> OnAddDebugText = new LightweightAction<StringBuilder>();

        private CinemachineBrain m_DebugCinemachineBrain;

        private void OnGUI()
        {
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_CAMERA_INFO) == false)
                return;

            if (UnityEngine.Camera.main == null)
                return;

            UnityEngine.Camera cam = UnityEngine.Camera.main;
            // The brain is looked up only while the cached reference is null, so it is not
            // refreshed if the main camera changes while the cached brain still exists.
            if (m_DebugCinemachineBrain == null)
                m_DebugCinemachineBrain = cam.GetComponent<CinemachineBrain>();

            if (m_DebugCinemachineBrain == null || m_DebugCinemachineBrain.ActiveVirtualCamera == null)
                return;

            // The builder is borrowed from Cinemachine's pool and is cleared and returned at the
            // end of this call.
            StringBuilder sb = CinemachineDebug.SBFromPool();
            sb.Clear();
            sb.Append("CM : ");
            if (m_DebugCinemachineBrain.IsBlending)
                sb.AppendLine(m_DebugCinemachineBrain.ActiveBlend.Description);
            else
                sb.AppendLine("[" + m_DebugCinemachineBrain.ActiveVirtualCamera.Name + "]");

            sb.AppendLine(string.Format("{0}:{1} Fov: {2}", cam.name, cam.transform.position, cam.fieldOfView));
            sb.AppendLine(string.Format("{0}:{1} Fov: {2}",
                m_DebugCinemachineBrain.ActiveVirtualCamera.Name,
                m_DebugCinemachineBrain.ActiveVirtualCamera.State.FinalPosition,
                m_DebugCinemachineBrain.CurrentCameraState.Lens.FieldOfView));

            // allow other objects to contribute to this text buffer
            OnAddDebugText.Invoke(sb);
            GUIContent content = new GUIContent(sb.ToString());
            // The label rect is sized from the box style's measurement of the full text, so it
            // grows with any contributed lines.
            Vector2 size = GUI.skin.box.CalcSize(content);
            Rect r = new Rect(0, 0, size.x, size.y);
            GUI.Label(r, content);
            sb.Clear();
            CinemachineDebug.ReturnToPool(sb);
        }
    }
}
