/*
 * Four kernel sizes, from small to very large.
 */
namespace Assets.Code.Rendering
{
    public enum KernelSize
    {
        Small,
        Medium,
        Large,
        VeryLarge
    }
}
