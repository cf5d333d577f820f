// Stand-in for Unity.InputSystem: the read-only list type the input system hands out.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly IList<TValue> m_Items;
        /// <summary>
        /// Wraps any list by reference, whereas the input system's version takes an array, with an
        /// optional start and length.
        /// </summary>
        public ReadOnlyArray(IList<TValue> items) { m_Items = items; }
        public int Count => m_Items?.Count ?? 0;
        public TValue this[int index] => m_Items != null ? m_Items[index] : throw new ArgumentOutOfRangeException(nameof(index));
        public int IndexOf(Predicate<TValue> predicate)
        {
            for (int i = 0; i < Count; i++) if (predicate(m_Items[i])) return i;
            return -1;
        }
        public IEnumerator<TValue> GetEnumerator() { for (int i = 0; i < Count; i++) yield return m_Items[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
