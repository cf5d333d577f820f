/*
 * Applies a full-screen post-processing material whose strength comes from one contribution value
 * in its settings. Execute takes a pooled command buffer and records the dynamic-resolution source
 * size where the platform supports it. It then writes the setting into the material, records the
 * blit, submits the buffer and returns it to the pool.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Scripting;

namespace Assets.Code.Rendering
{
    [Preserve]
    public class LUTPass : DDPass<LUTSettings>
    {
        private const string SHADER_PATH = "Hidden/TalbeVik/Post Processing/LUT";

        public LUTPass(RenderPassEvent renderPassEvent, LUTSettings settings, string tag) : base(renderPassEvent, settings, tag) { }

        public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
        {
            if (!Ready) return;
            CommandBuffer cmd = CommandBufferPool.Get("LUT");

            if(DynamicResolution.IsPlatformSupported)
                DynamicResolution.SetSourceSize(cmd, renderingData);

            // The material is updated before the buffer runs, so the blit uses the current
            // contribution.
            SetProps();
            Blit(cmd, ref renderingData, Material);

            context.ExecuteCommandBuffer(cmd);
            CommandBufferPool.Release(cmd);
        }

        protected override void SetProps() => Material.SetFloat(_Contribution, Settings.m_Contribution);


        public override string ShaderPath => SHADER_PATH;
        protected override bool Ready => base.Ready;

        /// <summary>
        /// nameof makes the shader property name equal to this field's name, so renaming the field
        /// changes which shader property is set.
        /// </summary>
        private static readonly int _Contribution = Shader.PropertyToID(nameof(_Contribution));
    }
}
