// Stand-in for Unity.RenderPipelines.Universal: the camera's pipeline settings (renderer index, volume mask, camera stack, antialiasing) kept as set.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// Only None here; URP's AntialiasingMode also has FXAA, SMAA and TAA modes, and
    /// AntialiasingQuality has Medium and High.
    /// </summary>
    public enum AntialiasingMode { None }
    public enum AntialiasingQuality { Low }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private int m_RendererIndex = -1;
        [SerializeField] private LayerMask m_VolumeLayerMask = 1;
        [SerializeField] private List<Camera> m_Cameras = new List<Camera>();

        public void SetRenderer(int index) => m_RendererIndex = index;

        public LayerMask volumeLayerMask { get => m_VolumeLayerMask; set => m_VolumeLayerMask = value; }

        public List<Camera> cameraStack => m_Cameras;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
