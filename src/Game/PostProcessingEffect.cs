/*
 * Names the post-processing effects, matching Unity's Universal Render Pipeline volume overrides.
 * The members take the implicit values 0 to 16, so reordering them changes their numbers.
 */
namespace Assets.Code.Game
{
    public enum PostProcessingEffect
    {
        Bloom,
        ChannelMixer,
        ChromaticAberration,
        ColorAdjustments,
        ColorCurves,
        ColorLookup,
        DepthOfField,
        FilmGrain,
        LensDistortion,
        LiftGammaGain,
        MotionBlur,
        PaniniProjection,
        ShadowsMidtonesHighlights,
        SplitToning,
        Tonemapping,
        Vignette,
        WhiteBalance,
    }
}
