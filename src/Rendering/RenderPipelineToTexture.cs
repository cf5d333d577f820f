using UnityEngine;

//Used to render Scene from a different POV onto the texture and assign this texture to a shaders global variable.
//Used for mirrors, monitors in game, teleporitng ect


namespace Assets.Code.Rendering
{

    /// <summary>
    /// Copies the target camera's position, rotation and field of view every frame and exposes the
    /// result as a global shader texture.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class RenderPipelineToTexture : MonoBehaviour
    {
        [SerializeField] private string m_GlobalTextureName = "_MyRenderTexture";         //Name of global texture in shader

        [SerializeField, Range(0f,1f)] private float m_RenderScaling = 1f;              //Optional scaling of the original texture

        private Camera m_LocalCamera;
        private RenderTexture m_RenderTexture;
        private Vector2 m_LastResolution;

        [SerializeField] private Camera m_TargetCam;         //Target to render from


        void LateUpdate()
        {
            //Need to refresh render texture (i.e. resolution of screen changed)
            if (m_LocalCamera == null || m_LastResolution.x != Screen.width || m_LastResolution.y != Screen.height)
            {

                m_LocalCamera = GetComponent<Camera>();

                //we have a target, create render texture (or adjust if needs to be)
                if (m_TargetCam != null && m_TargetCam.pixelWidth != 0 && m_TargetCam.pixelHeight != 0 && m_RenderScaling > 0)
                {
                    // Example: a 1920x1080 target at scaling 0.5 gives a 960x540 texture with a
                    // 16-bit depth buffer.
                    if (m_RenderTexture != null)
                    {
                        m_LocalCamera.targetTexture = null;
                        if (Application.isPlaying) Destroy(m_RenderTexture); else DestroyImmediate(m_RenderTexture);
                    }
                    m_RenderTexture = new RenderTexture(Mathf.FloorToInt( m_TargetCam.pixelWidth*m_RenderScaling), Mathf.FloorToInt(m_TargetCam.pixelHeight*m_RenderScaling), 16, RenderTextureFormat.Default);
                    m_RenderTexture.name = m_GlobalTextureName;


                    //set camera to target texture and allow local shaders access to the render texture
                    m_LocalCamera.targetTexture = m_RenderTexture;
                    Shader.SetGlobalTexture(m_GlobalTextureName, m_RenderTexture);
                    m_LocalCamera.enabled = true;


                }
                else
                {
                    m_LocalCamera.targetTexture = null;
                    m_LocalCamera.enabled = false;
                }

                m_LastResolution = new Vector2(Screen.width, Screen.height);
            }

            //have a target, sync positions
            if(m_TargetCam != null)
            {
                m_LocalCamera.transform.position = m_TargetCam.transform.position;
                m_LocalCamera.transform.rotation = m_TargetCam.transform.rotation;
                m_LocalCamera.fieldOfView = m_TargetCam.fieldOfView;
            }

          
        }

        private void OnValidate()
        {
            m_LocalCamera = null;
        }
    }
}
