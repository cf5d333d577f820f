/*
 * Single call that tears down a singleton.
 */
namespace Assets.Code.Utils.Interfaces
{
    public interface ISingletonTeardown
    {
        void TeardownSingleton();
    }
}
