/*
 * Keeps the camera on this object in step with a target camera, by default the main camera. Before
 * every frame the render pipeline renders, it copies field of view, clip planes and transform, in
 * edit mode as well as play mode. UpdateTargetCam is the virtual hook subclasses use to choose
 * another target.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Updates the camera to match another camera.
    /// </summary>
    [ExecuteInEditMode]
    public class CopyCameraFrustumBhv : MonoBehaviour
    {
        private Camera m_camera;
        protected Camera m_targetCam;
        private bool m_IsInitailized;

        private void OnEnable()
        {
            Initialize();
            RenderPipelineManager.beginFrameRendering += OnBeginFrameRendering;
        }

        private void OnDisable()
        {
            RenderPipelineManager.beginFrameRendering -= OnBeginFrameRendering;
        }

        private void Initialize()
        {
            m_camera = gameObject.GetComponent<Camera>();
            // The subclass picks the target here, and the copy runs straight after. The copy does
            // nothing if either camera is missing.
            UpdateTargetCam();

            CopyCameraValues(m_targetCam, m_camera);
            m_IsInitailized = true;
        }

        private void OnBeginFrameRendering (ScriptableRenderContext context, Camera[] cameras)
        {
            if (m_IsInitailized == false)
            {
                Initialize();
            }

            // A lost target falls back to the main camera rather than to the subclass's choice.
            if( m_targetCam == null )
                m_targetCam = Camera.main;

            CopyCameraValues(m_targetCam,m_camera);  
        }

        private void CopyCameraValues(Camera source, Camera dest)
        {
            if( source != null && dest != null )
            {
                dest.fieldOfView = source.fieldOfView;
                dest.nearClipPlane = source.nearClipPlane;
                dest.farClipPlane = source.farClipPlane;
                dest.transform.position = source.transform.position;
                dest.transform.rotation = source.transform.rotation;
                dest.transform.localScale = source.transform.localScale;
            }
        }

        protected virtual void UpdateTargetCam()
        {
            m_targetCam = Camera.main;
        }
    }
}
