/*
 * Each member's numeric value is its pixel size, so (int)TextureResolution.x512 is 512.
 */
namespace Assets.Code.Rendering
{
    public enum TextureResolution
    {
        x128 = 128,
        x256 = 256,
        x512 = 512,
        x1024 = 1024,
        x2048 = 2048,
        x4096 = 4096
    }
}
