/*
 * Holds values that are drawn at random and removed on each draw, with no refill, so each stored
 * entry comes out at most once and the bag ends up empty. Values go in through the constructors or
 * AddValue, and Clone copies only what is still left.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
    [System.Serializable]
    public class Bag<T> : IRandomizer<T>, System.ICloneable
    {
        [SerializeField]
        protected List<T> m_values = new List<T>();

        public Bag(IReadOnlyList<T> values)
        {
            m_values.AddRange(values);
        }

        public Bag(params T[] values)
        {
            m_values.AddRange(values);
        }

        public Bag(Bag<T> o)
        {
            m_values.AddRange(o.m_values);
        }

        public void AddValue(T value)
        {
            m_values.Add(value);
        }

        public int GetNumberOfValues()
        {
            return m_values.Count;
        }

        public bool CanGetRandomValue()
        {
            return m_values.Count > 0;
        }

        public T GetRandomValue(IRandomIdentifierContainer identifierContainer)
        {
            T res = default;
            int selectedIndex = RandomContainer.UpTo(identifierContainer, m_values.Count);
            // With an empty bag the index cannot be below Count, so nothing is removed and
            // default(T) is returned.
            if (selectedIndex < m_values.Count)
            {
                res = m_values[selectedIndex];
                m_values.RemoveAt(selectedIndex);
            }

            return res;
        }

        public virtual object Clone()
        {
            return new Bag<T>(this);
        }
    }
}
