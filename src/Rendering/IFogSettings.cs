/*
 * Fog parameter set that can be named, weighted, copied and compared, holding numeric controls,
 * overlay switches and vertical and depth gradients.
 */
using UnityEngine;

namespace Assets.Code.Rendering
{
    public interface IFogSettings
    {
        void Copy(IFogSettings settings);
        void CopyTo(IFogSettings settings);
        /// <summary>
        /// Because this restates object.Equals, any public Equals(object) a class has, its own
        /// override or the inherited one, satisfies this member.
        /// </summary>
        bool Equals(object settings);

        string Name { get; set; }
        float Exponent { get; set; }
        float ScatterDistance { get; set; }
        float OverlayDensity { get; set; }
        float SkyboxBlend { get; set; }
        float NormalDistance { get; set; }
        float FogIntensity { get; set; }
        float FogDensity { get; set; }
        float FogExtinction { get; set; }
        float FogScatter { get; set; }
        float Distance { get; set; }
        float SeaLevel { get; set; }
        float VerticalOffset { get; set; }
        float GradientLength { get; set; }
        float GradBlend { get; set; }
        float OverlayHeight { get; set; }
        float OverlayFalloff { get; set; }
        float FogNormalDistance { get; set; }
        bool UseOverlay { get; set; }
        /// <summary>
        /// Read-only, unlike UseOverlay, so it cannot be set through this interface.
        /// </summary>
        bool HasOverlay { get; }
        float Weight { get; set; }
        Gradient VerticalGradient { get; set; }
        Gradient DepthGradient { get; set; }
    }
}
