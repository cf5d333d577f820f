/*
 * Marks an object that can recycle itself through a parameterless Recycle call, without naming any
 * pool.
 */
namespace Assets.Code.CommonLogic.Pooling
{
    public interface IRecyclable { void Recycle(); }
}
