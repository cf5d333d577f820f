/*
 * Two render queue choices: Opaque and Transparent.
 */
namespace Assets.Code.Rendering.RendererFeatures
{
    public enum RenderQueueType
    {
        Opaque,
        Transparent,
    }
}
