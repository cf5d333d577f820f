/*
 * Blend modes for material properties: TopTwo or Override.
 */
namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    public enum MaterialPropertyBlendType
    {
        TopTwo,
        Override
    }
}
