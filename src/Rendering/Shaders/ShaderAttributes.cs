/*
 * String names of two shader attributes: world position and world offset.
 */
namespace Assets.Code.Rendering.Shaders
{
    public static class ShaderAttributes
    {
        public const string ATTRIBUTE_WORLD_POSITION = "WorldPosition";
        public const string ATTRIBUTE_WORLD_OFFSET = "WorldOffset";
    }
}
