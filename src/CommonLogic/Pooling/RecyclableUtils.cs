/*
 * Extension that recycles every element of a list, then clears it so the list no longer holds the
 * returned objects.
 */
using System.Collections.Generic;

namespace Assets.Code.CommonLogic.Pooling
{
    public static class RecyclableUtils
    {
        public static void RecycleAndClear<T>(this IList<T> container) where T : IRecyclable
        {
            foreach (T recyclable in container)
            {
                recyclable.Recycle();
            }

            container.Clear();
        }
    }
}
