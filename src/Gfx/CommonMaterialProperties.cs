/*
 * Shader property names used for material lookups. Each string must match the shader's property
 * exactly, including the leading underscore and the Colour spelling, or sets and gets miss.
 */
namespace Assets.Code.Gfx
{
    public static class CommonMaterialProperties
    {
        public const string MATERIAL_PROPERTY_BASE_TEXTURE = "_Base";
        public const string MATERIAL_PROPERTY_RIM_FLIP = "_RimFlip";
        public const string MATERIAL_PROPERTY_RIM_COLOUR = "_RimColour";
        public const string MATERIAL_PROPERTY_RIM_LIGHT_BLEND = "_RimLight";
        public const string MATERIAL_PROPERTY_COLOR_TINT_COLOR = "_ColorTintColor";
    }
}
