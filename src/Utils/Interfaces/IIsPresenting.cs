/*
 * Reports whether something is currently presenting.
 */
namespace Assets.Code.Utils.Interfaces
{
    public interface IIsPresenting
    {
        bool IsPresenting();
    }
}
