/*
 * Holds integer IDs for fog shader properties, each resolved once by Shader.PropertyToID when the
 * static class is initialized, so callers can set shader values by ID instead of by name string.
 * Most base fog IDs have an overlay twin whose name adds an Overlay prefix.
 */
using UnityEngine;

namespace Assets.Code.Rendering {

	public static class FogProps {

		public static readonly int VertFog = Shader.PropertyToID("_VertFog");
		public static readonly int DepthFog = Shader.PropertyToID("_DepthFog");

		public static readonly int OverlayVertFog = Shader.PropertyToID("_OverlayVertFog");
		public static readonly int OverlayDepthFog = Shader.PropertyToID("_OverlayDepthFog");

		/// <summary>
		/// Camera position and viewport corner, right and up share one set of IDs, with no overlay
		/// variants.
		/// </summary>
		public static readonly int _CameraPosition = Shader.PropertyToID("_CameraPosition");

		public static readonly int _ViewportCorner = Shader.PropertyToID("_ViewportCorner");
		public static readonly int _ViewportRight = Shader.PropertyToID("_ViewportRight");
		public static readonly int _ViewportUp = Shader.PropertyToID("_ViewporttUp");

		public static readonly int NormalDistance = Shader.PropertyToID("_NormalDistance");
		public static readonly int NearScatterPush = Shader.PropertyToID("_NearScatterPush");

		public static readonly int ScaleExponent = Shader.PropertyToID("_ScaleExponent");

		/// <summary>
		/// OverlayDensity, OverlayHeight and OverlayFalloff already belong to the overlay and have
		/// no base counterpart.
		/// </summary>
		public static readonly int OverlayDensity = Shader.PropertyToID("_OverlayDensity");

		public static readonly int SkyboxBlend = Shader.PropertyToID("_SkyboxBlend");

		public static readonly int OverlayHeight = Shader.PropertyToID("_OverlayHeight");
		public static readonly int OverlayFalloff = Shader.PropertyToID("_OverlayFalloff");

		public static readonly int VertOffset = Shader.PropertyToID("_VertOffset");
		public static readonly int GradientLength = Shader.PropertyToID("_GradientLength");
		public static readonly int GradBlend = Shader.PropertyToID("_GradBlend");

		public static readonly int FogIntensity = Shader.PropertyToID("_FogIntensity");
		/// <summary>
		/// The field name and the shader property name differ here, so the shader must declare the
		/// name in the string, not the field name.
		/// </summary>
		public static readonly int HeightDensity = Shader.PropertyToID("_HeightRayleighDensity");
		public static readonly int FogExtinction = Shader.PropertyToID("_FogExtinction");
		public static readonly int FogScatter = Shader.PropertyToID("_FogScatter");

		public static readonly int FogNormalDistance = Shader.PropertyToID("_FogNormalDistance");
		public static readonly int FogDistance = Shader.PropertyToID("_FogDistance");
		public static readonly int SeaLevel = Shader.PropertyToID("_SeaLevel");
		public static readonly int HeightExtinction = Shader.PropertyToID("_HeightExtinction");

		/// <summary>
		/// Each ID from here on mirrors a base ID above under the Overlay prefix, including the
		/// density field that maps to a Rayleigh-named property.
		/// </summary>
		public static readonly int OverlayVertOffset = Shader.PropertyToID("_OverlayVertOffset");
		public static readonly int OverlayGradientLength = Shader.PropertyToID("_OverlayGradientLength");
		public static readonly int OverlayGradBlend = Shader.PropertyToID("_OverlayGradBlend");

		public static readonly int OverlayFogIntensity = Shader.PropertyToID("_OverlayFogIntensity");
		public static readonly int OverlayHeightDensity = Shader.PropertyToID("_OverlayHeightRayleighDensity");
		public static readonly int OverlayFogExtinction = Shader.PropertyToID("_OverlayFogExtinction");
		public static readonly int OverlayFogScatter = Shader.PropertyToID("_OverlayFogScatter");

		public static readonly int OverlayFogNormalDistance = Shader.PropertyToID("_OverlayFogNormalDistance");
		public static readonly int OverlayFogDistance = Shader.PropertyToID("_OverlayFogDistance");
		public static readonly int OverlaySeaLevel = Shader.PropertyToID("_OverlaySeaLevel");
		public static readonly int OverlayHeightExtinction = Shader.PropertyToID("_OverlayHeightExtinction");
	}
}
