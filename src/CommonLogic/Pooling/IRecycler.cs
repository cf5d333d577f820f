/*
 * Takes back an instance of type T; this is the recycler that IPoolableEvents passes to spawned
 * objects.
 */
namespace Assets.Code.CommonLogic.Pooling
{
    public interface IRecycler<T> { void Recycle(T instance); }
}
