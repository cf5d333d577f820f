// Stand-in for UnityEngine (CoreModule, UnityEngine.Rendering): command buffers that apply their global settings when executed, the render pipeline's events and settings; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier : IEquatable<RenderTargetIdentifier>
    {
        internal Texture m_Texture;
        public RenderTargetIdentifier(Texture tex) { m_Texture = tex; }
        public bool Equals(RenderTargetIdentifier o) => ReferenceEquals(m_Texture, o.m_Texture);
        public override bool Equals(object o) => o is RenderTargetIdentifier r && Equals(r);
        public override int GetHashCode() => m_Texture?.GetHashCode() ?? 0;
    }

    // Records commands; executing it applies the global shader values it sets (drawing does nothing).
    public class CommandBuffer : IDisposable
    {
        readonly List<Action> m_Commands = new List<Action>();
        public string name { get; set; } = "";
        public CommandBuffer() { }

        public void Clear() => m_Commands.Clear();
        public void Release() => m_Commands.Clear();
        public void Dispose() => Release();
        internal void Execute() { foreach (var c in m_Commands) c(); }

        public void SetGlobalVector(string name, Vector4 value) => m_Commands.Add(() => Shader.SetGlobalVector(name, value));
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) => SetGlobalTexture(Shader.PropertyToID(name), value);
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => m_Commands.Add(() => Shader.SetGlobalTexture(nameID, value.m_Texture));
        /// <summary>
        /// Records nothing, so later commands in this buffer see no change of matrices, unlike
        /// Unity.
        /// </summary>
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
    }

    public struct ScriptableRenderContext
    {
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer) => commandBuffer?.Execute();
        /// <summary>
        /// Does nothing because ExecuteCommandBuffer above already ran the buffer at once, unlike
        /// Unity, where scheduled buffers run only on Submit.
        /// </summary>
        public void Submit() { }
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public sealed class GraphicsSettings : Object
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        /// <summary>
        /// Always the default pipeline, unlike Unity, which also honours a pipeline set for the
        /// current quality level.
        /// </summary>
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
        public static event Action<ScriptableRenderContext, Camera[]> endFrameRendering;
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        // Called once per frame by the player loop: raises the frame and camera events for every enabled camera.
        internal static void RenderFrame()
        {
            var ctx = new ScriptableRenderContext();
            Camera[] cams = Camera.allCameras;
            beginFrameRendering?.Invoke(ctx, cams);
            foreach (var c in cams)
            {
                Camera.current = c;
                beginCameraRendering?.Invoke(ctx, c);
                endCameraRendering?.Invoke(ctx, c);
            }
            Camera.current = null;
            endFrameRendering?.Invoke(ctx, cams);
        }
    }
}
