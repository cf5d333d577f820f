/*
 * Exposes a single Release call.
 */
namespace Assets.Code.Rendering.Lighting
{
    public interface IReleaseable
    {
        void Release();
    }
}
