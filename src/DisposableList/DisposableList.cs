/*
 * A List of disposable items that, when disposed, disposes each non-null element in order and then
 * empties itself, so it can still be reused.
 */
using System;
using System.Collections.Generic;

namespace DisposableList
{
    internal class DisposableList<T> : List<T>, IDisposable where T : IDisposable
    {
        public DisposableList() { }
        public DisposableList(int capacity) : base(capacity) { }
        public DisposableList(IEnumerable<T> collection) : base(collection) { }
        public DisposableList(params T[] values) : base(values) { }

        public void Dispose()
        {
            foreach (var item in this)
                item?.Dispose();

            Clear();
        }
    }
}
