/*
 * Keeps ready instances in a first-in, first-out queue and tracks handed-out ones in a list kept
 * in spawn order. Spawn moves an instance from the queue to the list, and Recycle moves it back
 * after calling its recycle hook. Initialize sets the empty-queue policy and fills the queue.
 * Before Initialize, the policy field holds its default value, Expand, so Spawn then creates
 * instances one at a time.
 */
using System.Collections.Generic;

namespace Assets.Code.CommonLogic.Pooling
{
    /// <summary>
    /// Pool holding a fixed number of instances created up front. When none is left, the
    /// MaxCapacityBehaviour decides whether to create more, return null or take back the oldest
    /// spawned one.
    /// </summary>
    public class ObjectPool<T> : IRecycler<T> where T : class, new()
    {
        public enum MaxCapacityBehaviour
        {
            Expand,
            ReturnNull,
            RecycleOldest,
        }

        protected Queue<T> m_CachedInstances = new Queue<T>();
        protected List<T> m_Spawned = new List<T>();
        private MaxCapacityBehaviour m_MaxCapacityBehaviour;

        public bool IsInitialized { get; private set; }

        public void Initialize(int capacity, MaxCapacityBehaviour maxCapacityBehaviour)
        {
            m_MaxCapacityBehaviour = maxCapacityBehaviour;
            IsInitialized = true;
            for (int i = 0; i < capacity; ++i)
            {
                m_CachedInstances.Enqueue(CreateObject());
            }
        }

        public virtual T Spawn()
        {
            if (m_CachedInstances.Count == 0)
            {
                if (m_MaxCapacityBehaviour == MaxCapacityBehaviour.Expand)
                {
                    m_CachedInstances.Enqueue(CreateObject());
                }
                else if (m_MaxCapacityBehaviour == MaxCapacityBehaviour.RecycleOldest && m_Spawned.Count > 0)
                {
                    // m_Spawned[0] is the earliest instance still out, because Add appends and
                    // Remove keeps the order. Recycling it enqueues it, so the Dequeue below hands
                    // the same object out again after OnRecycle and then OnSpawned.
                    Recycle(m_Spawned[0]);
                }
                else
                {
                    return null;
                }
            }

            T instance = m_CachedInstances.Dequeue();
            // An overridden CreateObject may return null; that null is returned without being
            // tracked.
            if (instance != null)
            {
                m_Spawned.Add(instance);
                (instance as IPoolableEvents<T>)?.OnSpawned(this);
            }
            return instance;
        }

        public void Recycle(T instance)
        {
            // Remove fails for an instance this pool did not spawn or has already recycled, so
            // recycling twice never queues it twice.
            if (instance != null && m_Spawned.Remove(instance))
            {
                OnRecycle(instance);
                m_CachedInstances.Enqueue(instance);
            }
        }

        protected virtual T CreateObject()
        {
            return new T();
        }

        protected virtual void OnRecycle(T instance)
        {
            (instance as IPoolableEvents<T>)?.OnRecycle();
        }
    }
}
