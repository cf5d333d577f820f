/*
 * Returns a name as a string.
 */
namespace Assets.Code.Utils.Interfaces
{
    public interface INamed
    {
        string GetName();
    }
}
