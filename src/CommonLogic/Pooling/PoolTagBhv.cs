/*
 * Component on a pooled instance that remembers its pool, sends the object back to it on Recycle,
 * and tells the pool when the object is destroyed.
 */
using UnityEngine;

namespace Assets.Code.CommonLogic.Pooling
{
    public class PoolTagBhv : MonoBehaviour,
        IRecycler<GameObject>
    {
        public GameObjectPool Pool { get; private set; }

        public void SetPool(GameObjectPool pool)
        {
            Pool = pool;
        }

        public void Recycle()
        {
            Pool.Recycle(gameObject);
        }

        /// <summary>
        /// The argument is ignored; this always recycles the component's own gameObject.
        /// </summary>
        public void Recycle(GameObject go)
        {
            Recycle();
        }

        private void OnDestroy()
        {
            Pool?.OnInstanceDestroyed(gameObject);
        }
    }
}
