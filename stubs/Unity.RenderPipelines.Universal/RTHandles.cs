// Stand-in for Unity.RenderPipelines.Universal (render-pipeline core): render target handles sized from their descriptors and the handle system's reference size, command buffer pool, and clear flags.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only None here; the render-pipeline core's ClearFlag also has Color, Depth, Stencil and All.
    /// </summary>
    public enum ClearFlag { None }

    public class RTHandle
    {
        internal RenderTextureDescriptor m_Descriptor;
        internal FilterMode m_FilterMode;
        internal TextureWrapMode m_WrapMode;

        public string name { get; internal set; }
        public RenderTexture rt { get; internal set; }
        public Vector2Int referenceSize { get; internal set; }

        internal bool Matches(RenderTextureDescriptor d, FilterMode filter, TextureWrapMode wrap, string n) =>
            rt != null && m_Descriptor.width == d.width && m_Descriptor.height == d.height && m_Descriptor.colorFormat == d.colorFormat
            && m_Descriptor.depthBufferBits == d.depthBufferBits && m_Descriptor.msaaSamples == d.msaaSamples
            && m_Descriptor.useDynamicScale == d.useDynamicScale && m_FilterMode == filter && m_WrapMode == wrap && name == n;

        public void Release()
        {
            if (rt != null) rt.Release();
            rt = null;
        }

        public static implicit operator RenderTargetIdentifier(RTHandle handle) => handle?.rt != null ? new RenderTargetIdentifier(handle.rt) : default;
    }

    /// <summary>
    /// Only the current viewport size here; the render-pipeline core's struct also carries render
    /// target sizes and the RTHandle scale.
    /// </summary>
    public struct RTHandleProperties
    {
        public Vector2Int currentViewportSize;
    }

    public static class RTHandles
    {
        private static RTHandleProperties s_Properties;

        public static RTHandleProperties rtHandleProperties => s_Properties;

        public static void Initialize(int width, int height) => s_Properties.currentViewportSize = new Vector2Int(width, height);
        public static void SetReferenceSize(int width, int height) => s_Properties.currentViewportSize = new Vector2Int(width, height);

        public static RTHandle Alloc(RenderTextureDescriptor descriptor, FilterMode filterMode = FilterMode.Point, TextureWrapMode wrapMode = TextureWrapMode.Repeat, string name = "")
        {
            var rt = new RenderTexture(descriptor) { name = name, filterMode = filterMode, wrapMode = wrapMode };
            return new RTHandle
            {
                m_Descriptor = descriptor, m_FilterMode = filterMode, m_WrapMode = wrapMode, name = name, rt = rt,
                referenceSize = new Vector2Int(descriptor.width, descriptor.height),
            };
        }
    }

    public static class CommandBufferPool
    {
        private static readonly Stack<CommandBuffer> s_Pool = new Stack<CommandBuffer>();

        public static CommandBuffer Get(string name)
        {
            var cmd = s_Pool.Count > 0 ? s_Pool.Pop() : new CommandBuffer();
            cmd.name = name;
            return cmd;
        }

        public static void Release(CommandBuffer buffer)
        {
            buffer.Clear();
            s_Pool.Push(buffer);
        }
    }
}
