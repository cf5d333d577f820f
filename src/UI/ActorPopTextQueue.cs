/*
 * Holds pending pop texts for an actor in first-in, first-out order and merges a new entry into an
 * equal, combinable one instead of queuing it again. A caller checks CanSpawn and
 * TimeSinceLastPopText, takes the front element, and calls OnSpawn so the elapsed time restarts;
 * this class never calls OnSpawn itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI
{
    public class ActorPopTextQueue
    {
        public float TimeSinceLastPopText => Time.time - m_LastSpawnTime;
        public int NumQueued => m_QueuedElements.Count;

        /// <summary>
        /// True if any queued element can spawn, not only the front one that GetNextQueuedElement
        /// returns.
        /// </summary>
        public bool CanSpawn
        {
            get
            {
                foreach (PopTextQueueElement popTextQueueElement in m_QueuedElements)
                {
                    if (popTextQueueElement.CanSpawn())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public List<PopTextQueueElement> m_QueuedElements = new List<PopTextQueueElement>();
        public float m_LastSpawnTime = 0;

        public void AddToQueue(PopTextQueueElement popTextQueueElement)
        {
            foreach (PopTextQueueElement element in m_QueuedElements)
            {
                // Only the first equal element that is combinable absorbs the new one; an equal
                // but non-combinable match lets the new element be appended.
                if (element.Equals(popTextQueueElement) && element.Combinable)
                {
                    element.Combine(popTextQueueElement);
                    return;
                }
            }
            m_QueuedElements.Add(popTextQueueElement);
        }

        /// <summary>
        /// Returns null on an empty queue; otherwise it removes and returns index 0, shifting the
        /// rest forward.
        /// </summary>
        public PopTextQueueElement GetNextQueuedElement()
        {
            PopTextQueueElement front = null;
            if (m_QueuedElements.Count > 0)
            {
                front = m_QueuedElements[0];
                m_QueuedElements.RemoveAt(0);
            }
            return front;
        }

        public void OnSpawn()
        {
            m_LastSpawnTime = Time.time;
        }
    }
}
