/*
 * Renders a full-screen fog texture for forward and water surfaces and publishes it to shaders as
 * the global "_FogTex". Configure sizes the single-channel texture to the screen, stores its
 * handle back on DDFog and targets it without clearing. Execute then draws pass 1 of the shared
 * fog material over the whole viewport into it and restores the camera matrices. OnCameraSetup
 * publishes the downsample factor.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
namespace Assets.Code.Rendering
{
	/// <summary>
	/// Render forward or water surfaces with fog calculation unity handles automatically.
	/// </summary>
	class ForwardFogPass : ScriptableRenderPass
	{
		/// <summary>
		/// Index of the shader pass on the shared fog material that writes the fog texture.
		/// </summary>
		const int k_FogTexPass = 1;
		const string k_FogTexString = "_FogTex";

		/// <summary>
		/// Scales the screen size for the fog texture; at 1 a 1920x1080 screen gives a 1920x1080
		/// texture.
		/// </summary>
		const float k_ForwardFogDownsampleFactor = 1f;

		public ForwardFogPass(RenderPassEvent renderEvent)
		{
			base.renderPassEvent = renderEvent;
		}

		public override void Configure(CommandBuffer cmd, RenderTextureDescriptor cameraTextureDescriptor)
		{
			// Copied to a local so it can be passed by ref and replaced on reallocation, then
			// written back so DDFog keeps the current handle.
			RTHandle handle = DDFog.FogForwardRTHandle;

			// Fog texture
			ReallocFogTextureIfNeeded(ref handle, cameraTextureDescriptor);

			DDFog.FogForwardRTHandle = handle;

			ConfigureTarget(DDFog.FogForwardRTHandle);
			// No clear is needed because the full-screen draw in Execute writes every texel.
			ConfigureClear(ClearFlag.None, Color.clear);
		}

		public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
		{
			// Skips the pass until both the material and the texture exist.
			if(DDFog.SharedMaterial == null || DDFog.FogForwardRTHandle == null)
				return;

			CommandBuffer cmd = CommandBufferPool.Get("Forward Fog");

			if(DynamicResolution.IsPlatformSupported)
			{
				DynamicResolution.SetSourceSize(cmd, renderingData);
			}

			Camera camera = renderingData.cameraData.camera;
			// Identity matrices let the full-screen mesh cover the viewport directly in clip
			// space.
			cmd.SetViewProjectionMatrices(Matrix4x4.identity, Matrix4x4.identity);

			// Fog Texture Gen
			cmd.DrawMesh(
				RenderingUtils.fullscreenMesh,
				Matrix4x4.identity,
				DDFog.SharedMaterial,
				0,
				k_FogTexPass);

			cmd.SetViewProjectionMatrices(camera.worldToCameraMatrix, camera.projectionMatrix);

			cmd.SetGlobalTexture(k_FogTexString, DDFog.FogForwardRTHandle);

			context.ExecuteCommandBuffer(cmd);
			CommandBufferPool.Release(cmd);
		}

		public void ReallocFogTextureIfNeeded(ref RTHandle fogRTHandle, RenderTextureDescriptor cameraTargetDescriptor)
        {
			int width = Mathf.CeilToInt(Screen.width * k_ForwardFogDownsampleFactor);
			int height = Mathf.CeilToInt(Screen.height * k_ForwardFogDownsampleFactor);

            // Starts from the camera descriptor and keeps only colour data: no depth, one 8-bit
            // channel, no MSAA.
            RenderTextureDescriptor fogRTDesc = cameraTargetDescriptor;
			fogRTDesc.depthBufferBits = 0;
			fogRTDesc.colorFormat = RenderTextureFormat.R8;
			fogRTDesc.width = width;
			fogRTDesc.height = height;
			fogRTDesc.msaaSamples = 1;

			if(DynamicResolution.IsPlatformSupported)
			{
				fogRTDesc.useDynamicScale = true;
			}

			// Returns true only when a new texture was created, so the log fires on resize rather
			// than every frame.
			bool texAllocated = RenderingUtils.ReAllocateIfNeeded(ref fogRTHandle, ref fogRTDesc, FilterMode.Point, TextureWrapMode.Clamp, name: k_FogTexString);
			if(texAllocated)
			{
				int viewportWidth = RTHandles.rtHandleProperties.currentViewportSize.x;
				int viewportHeight = RTHandles.rtHandleProperties.currentViewportSize.y;

				Debug.Log($"Created _FogTex with width={fogRTHandle.referenceSize.x} and height={fogRTHandle.referenceSize.y} and originalWidth={viewportWidth} and originalHeight={viewportHeight}");
			}
		}
		public override void OnCameraSetup(CommandBuffer cmd, ref RenderingData renderingData)
		{
			base.OnCameraSetup(cmd, ref renderingData);

			Shader.SetGlobalFloat("_FogDownsampleFactor", k_ForwardFogDownsampleFactor);
		}
	}
}
