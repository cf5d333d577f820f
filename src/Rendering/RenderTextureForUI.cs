using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Renders this Camera to a RenderTexture and assigns it to the RawImage assigned here.
    /// The RenderTextures resolution is based on SizingBehaviour.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class RenderTextureForUI : MonoBehaviour
    {
        [SerializeField] private int m_RenderTextureWidth = 2048;
        [SerializeField] private int m_RenderTextureHeight = 2048;
        [SerializeField, Range(0.1f, 1.0f)] private float m_ResolutionScaling = 1.0f;

        [SerializeField] private RawImage m_RawImageTarget;

        [SerializeField] private RenderTextureSetting m_renderTextureSetting;

        public enum SizeBehaviour
        {
            FitScreen,          //Render Texture is resized based on width and height to fit the screen
            FitRawImage,        //Render Texture is based on the RawImages size on screen
            MatchScreen,        //Render Texture matches the current aspect ratio of the screen
            RawImagePowerOf2,   //Render Texture will be a power of 2 numer and the same size as the RawImage on Screen
            ScreenPowerOf2      //Render Texture will be a power of 2 numbver and the same size as the Screen
        };
        [SerializeField] private SizeBehaviour m_SizingBehaviour;

        private Camera m_CachedCamera;
        //Cache the current resolution, so we can work out when it changed
        private int m_LastScreenWidth;
        private int m_LastScreenHeight;
        private RenderTexture m_RenderTexture;

        private const RenderTextureFormat k_PlatformRenderTextureFormat = RenderTextureFormat.ARGB64;
        private const float k_PlatformRenderTextureFactor = 1f;

        private void Start()
        {
            m_CachedCamera = GetComponent<Camera>();
            m_RenderTexture = m_CachedCamera.targetTexture;

            ClearTargetsAndReleaseRenderTexture();
        }

        private void OnDisable()
        {
            ClearTargetsAndReleaseRenderTexture();
        }

        /// <summary>
        /// Detaches the camera and RawImage first so neither keeps referencing the texture once it
        /// is released.
        /// </summary>
        private void ClearTargetsAndReleaseRenderTexture()
        {
            if (m_RawImageTarget != null)
            {
                m_RawImageTarget.texture = null;
            }

            m_CachedCamera.targetTexture = null;
            m_RenderTexture?.Release();
            m_RenderTexture = null;
        }

        private void Update()
        {
            //check for screen resolution changed.
            if (m_RenderTexture == null || Screen.width != m_LastScreenWidth || Screen.height != m_LastScreenHeight)
            {
                m_RenderTexture = CreateRenderTexture();
            }
        }

        private RenderTexture CreateRenderTexture()
        {
            switch (m_SizingBehaviour)
            {
                case SizeBehaviour.FitScreen:
                    // Keeps the configured aspect ratio at screen height. Example: 2048x1024 on a
                    // 1080-high screen gives 2160x1080, then clamped to the screen width by
                    // CreateRenderTexture.
                    float ratio = 1.0f * m_RenderTextureWidth / m_RenderTextureHeight;

                    float width = Screen.height * ratio;
                    float height = (float)Screen.height;
                    return CreateRenderTexture(Mathf.FloorToInt(width), Mathf.FloorToInt(height));
                case SizeBehaviour.FitRawImage:
                    if(GetRawImageScreenSize(out float rawImageWidth, out float rawImageHeight))
                    {
                        return CreateRenderTexture(Mathf.FloorToInt(rawImageWidth), Mathf.FloorToInt(rawImageHeight));
                    }
                    // When the RawImage size is unavailable, falls through to the screen-size
                    // texture at the end.
                    break;
                case SizeBehaviour.MatchScreen:
                    return CreateRenderTexture(Screen.width, Screen.height);
                case SizeBehaviour.ScreenPowerOf2:
                    int sceenHeightPowerOf2 = Mathf.ClosestPowerOfTwo(Screen.height);
                    return CreateRenderTexture(sceenHeightPowerOf2, sceenHeightPowerOf2);
                case SizeBehaviour.RawImagePowerOf2:
                    if(GetRawImageScreenSize(out float rawImageScreenWidth, out float rawImageScreenHeight))
                    {                  
                        // Square texture sized from the larger side of the image, rounded to the
                        // closest power of two, e.g. 700 becomes 512.
                        int imagePowerOf2 = Mathf.ClosestPowerOfTwo(Mathf.FloorToInt(Mathf.Max(rawImageScreenWidth, rawImageScreenHeight)));

                        return CreateRenderTexture(imagePowerOf2, imagePowerOf2);
                    }
                    break;
                default:
                    Debug.LogWarning(string.Format("{0} is not implemented", m_SizingBehaviour), gameObject);
                    break;
            }

            return CreateRenderTexture(Screen.width, Screen.height); 
        }

        /// <summary>
        /// Size is clamped to the screen, then to a height of 2048 keeping the ratio, then
        /// multiplied by the inspector scaling and the quality-level scale.
        /// </summary>
        private RenderTexture CreateRenderTexture(int width, int height)
        {
            //Platform Scaling
            width = Mathf.FloorToInt(Mathf.Min(width, Screen.width) * k_PlatformRenderTextureFactor);
            height = Mathf.FloorToInt(Mathf.Min(height, Screen.height) * k_PlatformRenderTextureFactor);

            if (height > 2048)
            {
                float ratio = 1.0f * width / height;
                height = 2048;
                width = Mathf.FloorToInt(height * ratio);
            }

            float finalScaling = m_ResolutionScaling;

            // Render texture setting to be able to change the scale at runtime depending on the quality level.
            // ex: low quality = 0.5 scale
            if(m_renderTextureSetting != null)
            {
                finalScaling *= m_renderTextureSetting.GetScaleForCurrentQualityLevel();
            }

            // On a zero size or zero scale the previous texture is kept and returned unchanged.
            if (width != 0 && height != 0 && finalScaling > 0f)
            {
                m_CachedCamera.targetTexture = null;

                if (m_RawImageTarget != null)
                {
                    m_RawImageTarget.texture = null;
                }

                m_RenderTexture?.Release();

                RenderTextureDescriptor renderTextureDescriptor = new RenderTextureDescriptor(width, height, k_PlatformRenderTextureFormat, depthBufferBits: 24, mipCount: 0);
                renderTextureDescriptor.useMipMap = false;
                // The descriptor is built at the unscaled size, then width and height are
                // overwritten with the scaled values. Example: 1920x1080 at 0.5 gives 960x540.
                renderTextureDescriptor.width = Mathf.FloorToInt(width * finalScaling);
                renderTextureDescriptor.height = Mathf.FloorToInt(height * finalScaling);

                m_RenderTexture = new RenderTexture(renderTextureDescriptor);
                m_RenderTexture.name = name;

                m_RenderTexture.Create();

                m_CachedCamera.targetTexture = m_RenderTexture;

                if (m_RawImageTarget != null)
                {
                    m_RawImageTarget.texture = m_RenderTexture;
                }
            }

            // Recorded even when no texture was made, so Update retries only through the null
            // check.
            m_LastScreenWidth = Screen.width;
            m_LastScreenHeight = Screen.height;

            return m_RenderTexture;
        }

        private bool GetRawImageScreenSize(out float width, out float height)
        {
            width = 0;
            height = 0;

            if (m_RawImageTarget != null)
            {
                //Need CanvasScaler to make sure the RawImage is in canvas space and not world space.
                if (m_RawImageTarget.GetComponentInParent<CanvasScaler>() == null)
                {
                    //This raw image does not use CanvasScaling
                    return false;
                }

                // Forces a layout pass so the rect corners reflect the current frame's size.
                Canvas.ForceUpdateCanvases();

                //Get Raw Image size in screen space.
                Vector3[] corners = new Vector3[4];
                m_RawImageTarget.rectTransform.GetLocalCorners(corners);
                // Local rect size times lossy scale approximates its size in screen pixels under a
                // scaled canvas.
                width = (corners[2].x - corners[0].x) * m_RawImageTarget.transform.lossyScale.x;
                height = (corners[2].y - corners[0].y) * m_RawImageTarget.transform.lossyScale.y;

                return true;
            }

            return false;
        }

    }
}
