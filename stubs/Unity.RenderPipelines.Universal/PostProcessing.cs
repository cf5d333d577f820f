// Stand-in for Unity.RenderPipelines.Universal: the post-processing volume components by type; they hold their active state and process nothing.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// These hold no parameters, unlike URP's, where each has its settings, such as Bloom's
    /// intensity and threshold.
    /// </summary>
    public sealed class Bloom : VolumeComponent { }
    public sealed class ChannelMixer : VolumeComponent { }
    public sealed class ChromaticAberration : VolumeComponent { }
    public sealed class ColorAdjustments : VolumeComponent { }
    public sealed class ColorCurves : VolumeComponent { }
    public sealed class ColorLookup : VolumeComponent { }
    public sealed class DepthOfField : VolumeComponent { }
    public sealed class FilmGrain : VolumeComponent { }
    public sealed class LensDistortion : VolumeComponent { }
    public sealed class LiftGammaGain : VolumeComponent { }
    public sealed class MotionBlur : VolumeComponent { }
    public sealed class PaniniProjection : VolumeComponent { }
    public sealed class ShadowsMidtonesHighlights : VolumeComponent { }
    public sealed class SplitToning : VolumeComponent { }
    public sealed class Tonemapping : VolumeComponent { }
    public sealed class Vignette : VolumeComponent { }
    public sealed class WhiteBalance : VolumeComponent { }
}
