/*
 * Pool that reports how many instances it holds.
 */
namespace Assets.Code.Utils
{
    public interface IPool
    {
        int GetInstanceCount();
    }
}
