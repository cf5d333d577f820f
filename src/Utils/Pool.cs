using System.Collections.Generic;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Keeps freed instances for reuse. Create hands out a kept instance or a new one; Free gives
    /// it back. defaultSize sizes the free list, preallocation creates instances up front.
    /// </summary>
    public class Pool<T> : IPool where T : class, new()
    {
        private readonly Stack<T> m_Free;

        public Pool(int defaultSize = 16, int preallocation = 0)
        {
            m_Free = new Stack<T>(System.Math.Max(defaultSize, preallocation));
            for (int i = 0; i < preallocation; ++i)
            {
                m_Free.Push(new T());
            }
            PoolMgr.Instance.Register(this);
        }

        public T Create()
        {
            return m_Free.Count > 0 ? m_Free.Pop() : new T();
        }

        public void Free(T instance)
        {
            if (instance != null)
            {
                m_Free.Push(instance);
            }
        }

        public int GetInstanceCount()
        {
            return m_Free.Count;
        }
    }
}
