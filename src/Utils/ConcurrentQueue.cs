/*
 * Wraps a generic queue in a private lock so that several threads can add and remove items without
 * racing each other.
 */
using System.Collections.Generic;

namespace Assets.Code.Utils
{
    class ConcurrentQueue<T>
    {
        readonly Queue<T> queue = new Queue<T>();
        readonly object queueLock = new object();

        public void Enqueue(T item)
        {
            lock (queueLock)
            {
                queue.Enqueue(item);
            }
        }

        public bool TryDequeue(out T result)
        {
            lock (queueLock)
            {
                // The count check and the dequeue sit inside one lock, so another thread cannot
                // empty the queue between them.
                if (queue.Count == 0)
                {
                    result = default;
                    return false;
                }

                result = queue.Dequeue();
                return true;
            }
        }
    }
}
