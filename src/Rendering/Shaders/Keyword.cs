/*
 * String constants naming shader keywords, so code refers to a field instead of repeating a
 * literal. Each value must match the keyword as the shader declares it exactly, because keywords
 * are looked up by their string.
 */
namespace Assets.Code.Rendering.Shaders
{
    public static class Keyword
    {
        public const string NORMALMAP = "_NORMALMAP";
        public const string METALLICGLOSSMAP = "_METALLICGLOSSMAP";
        public const string SPECMAP = "_SPECGLOSSMAP";
        public const string ROUGHNESS = "ROUGHNESS";
        /// <summary>
        /// The field name and its value differ here, as they do for SPECMAP, so search by the value
        /// when tracing which shader uses it.
        /// </summary>
        public const string OCCLUSIONMAP = "_AO_MAP_ON";
        public const string CUTOUT = "_ALPHATEST_ON";
        public const string ALPHA_PREMUL = "_ALPHAPREMULTIPLY_ON";
        public const string ALPHA_BLEND = "_ALPHABLEND_ON";
        public const string PARALLAX = "_PARALLAXMAP";
        public const string EMISSION = "_EMISSION";
        public const string ALBEDO_SMOOTHNESS = "_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A";

        public const string OVERWRITE_NORMALS = "OVERWRITE_NORMALS";
        public const string DETAIL = "_DETAIL";
        /// <summary>
        /// Holds the same string as ALPHA_PREMUL, so either constant switches the same keyword.
        /// </summary>
        public const string PREMUL = "_ALPHAPREMULTIPLY_ON";
        public const string MODULATE = "_ALPHAMODULATE_ON";

        public const string DEBUG_ALBEDO = "_DEBUG_ALBEDO_ON";

        public const string RIM = "_RIM";
        public const string FLIP_RIM = "_FLIP_RIM";
        public const string SOFT_RIM = "_SOFT_RIM";

        public const string FAKE_POINTS = "FAKE_POINT_LIGHTS";
        public const string REAL_LIGHT = "_REAL_LIGHT";
        public const string FAKE_LIGHT = "_FAKE_LIGHT";
        public const string GRADIENT = "_GRADIENT";
        public const string DISABLED = "_DISABLED";

        public const string KEYWORD_DEBUG_INFO = "DEBUG_INFO";

        /// <summary>
        /// Three quality keywords, one per tier from low to high.
        /// </summary>
        public const string QUALITY_LOW = "QUALITY_LOW";
        public const string QUALITY_MEDIUM = "QUALITY_MEDIUM";
        public const string QUALITY_HIGH = "QUALITY_HIGH";
    }
}
