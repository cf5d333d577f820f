/*
 * Produces a random permutation of 0 to count-1 with a Fisher-Yates shuffle that draws from the
 * given identifier's stream. The result goes either into a new array or into the caller's list,
 * which is cleared first.
 */
using System.Collections.Generic;

namespace Assets.Code.Math
{
    public static class RandomUtils
    {
        public static int[] RandomizedOrder(int count, IRandomIdentifierContainer randomIdentifier)
        {
            int[] indices = new int[count];
            for (int i = 0; i < count; ++i) indices[i] = i;
            while (count > 1)
            {
                // count-- passes the old count to UpTo, whose upper bound is exclusive, and the
                // swap goes into the new last slot. For count 3 it draws from [0,3) for slot 2,
                // then from [0,2) for slot 1.
                int randomIndex = RandomContainer.UpTo(randomIdentifier, count--);
                int temp = indices[count];
                indices[count] = indices[randomIndex];
                indices[randomIndex] = temp;
            }
            return indices;
        }

        public static void RandomizedOrderInto(int count, IRandomIdentifierContainer randomIdentifier, List<int> outIndices)
        {
            outIndices.Clear();
            for (int i = 0; i < count; ++i) outIndices.Add(i);
            while (count > 1)
            {
                int randomIndex = RandomContainer.UpTo(randomIdentifier, count--);
                int temp = outIndices[count];
                outIndices[count] = outIndices[randomIndex];
                outIndices[randomIndex] = temp;
            }
        }
    }
}
