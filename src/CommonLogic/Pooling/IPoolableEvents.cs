/*
 * Pool lifecycle hooks: a spawned object receives the recycler it can hand itself back to, and is
 * told when it is recycled.
 */
using UnityEngine;

namespace Assets.Code.CommonLogic.Pooling
{
    public interface IPoolableEvents<T> where T : new()
    {
        void OnSpawned(IRecycler<T> poolRecycler);
        void OnRecycle();
    }
}
