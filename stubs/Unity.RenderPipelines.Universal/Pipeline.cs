// Stand-in for Unity.RenderPipelines.Universal: the pipeline asset, renderer data and features, and render passes with the frame data they are given; passes are configured and kept, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// Render passes store the target and clear settings given to them, renderer data hands out its
    /// serialized feature list itself, and RenderingUtils builds the fullscreen quad once and
    /// caches it, and replaces a render handle only when the old one no longer matches.
    /// </summary>
    public enum RenderPassEvent { AfterRenderingOpaques, BeforeRenderingTransparents }

    public struct CameraData
    {
        public Camera camera;
        public RenderTextureDescriptor cameraTargetDescriptor;
    }

    public struct RenderingData
    {
        public CameraData cameraData;
    }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; } = RenderPassEvent.AfterRenderingOpaques;
        public RTHandle colorAttachmentHandle { get; private set; }
        public ClearFlag clearFlag { get; private set; }
        public Color clearColor { get; private set; }

        public void ConfigureTarget(RTHandle colorAttachment) => colorAttachmentHandle = colorAttachment;

        public void ConfigureClear(ClearFlag clearFlag, Color clearColor)
        {
            this.clearFlag = clearFlag;
            this.clearColor = clearColor;
        }

        public virtual void OnCameraSetup(CommandBuffer cmd, ref RenderingData renderingData) { }
        public virtual void Configure(CommandBuffer cmd, RenderTextureDescriptor cameraTextureDescriptor) { }
        public abstract void Execute(ScriptableRenderContext context, ref RenderingData renderingData);
        // Draws the camera's colour through the material: nothing is drawn here.
        public void Blit(CommandBuffer cmd, ref RenderingData renderingData, Material material, int passIndex = 0) { }
    }

    public abstract class ScriptableRendererFeature : ScriptableObject { }

    public abstract class ScriptableRendererData : ScriptableObject
    {
        [SerializeField] internal List<ScriptableRendererFeature> m_RendererFeatures = new List<ScriptableRendererFeature>();
        public List<ScriptableRendererFeature> rendererFeatures => m_RendererFeatures;
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] private ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[0];
    }

    public static class RenderingUtils
    {
        private static Mesh s_FullscreenMesh;

        /// <summary>A quad covering the viewport: corners at -1..1 in clip space.</summary>
        public static Mesh fullscreenMesh
        {
            get
            {
                if (s_FullscreenMesh != null) return s_FullscreenMesh;
                s_FullscreenMesh = new Mesh { name = "Fullscreen Quad" };
                s_FullscreenMesh.vertices = new[] { new Vector3(-1f, -1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(1f, 1f, 0f) };
                s_FullscreenMesh.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 0f), new Vector2(1f, 1f) };
                s_FullscreenMesh.triangles = new[] { 0, 1, 2, 2, 1, 3 };
                return s_FullscreenMesh;
            }
        }

        /// <summary>Allocates a new handle when there is none or its texture no longer matches the request; true when it did.</summary>
        public static bool ReAllocateIfNeeded(ref RTHandle handle, ref RenderTextureDescriptor descriptor, FilterMode filterMode = FilterMode.Point,
            TextureWrapMode wrapMode = TextureWrapMode.Repeat, bool isShadowMap = false, int anisoLevel = 1, float mipMapBias = 0, string name = "")
        {
            // isShadowMap, anisoLevel and mipMapBias are ignored in this stub, unlike URP, which
            // passes them on to the allocation.
            if (handle != null && handle.Matches(descriptor, filterMode, wrapMode, name)) return false;
            handle?.Release();
            handle = RTHandles.Alloc(descriptor, filterMode, wrapMode, name);
            return true;
        }
    }
}
