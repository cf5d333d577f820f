/*
 * Exposes a single Free call.
 */
namespace Assets.Code.Utils.Interfaces
{
    public interface IFreeable
    {
        void Free();
    }
}
