/*
 * Comparison functions that return a negative, zero or positive result for sorting: vectors order
 * by x and then by y, and any comparison involving a NaN float returns 1.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
    static class CompareUtils
    {
        public static int CompareFloats(float a, float b)
        {
            if (a < b)
            {
                return -1;
            }
            if (a == b)
            {
                return 0;
            }
            return 1;
        }

        public static int CompareVector2Ints(Vector2Int a, Vector2Int b)
        {
            if (a.x == b.x)
            {
                return a.y - b.y;
            }
            return a.x - b.x;
        }
    }
}
