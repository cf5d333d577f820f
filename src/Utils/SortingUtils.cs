/*
 * Comparison that orders MonoBehaviours left to right by world-space x position, suitable for
 * List.Sort.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
    static class SortingUtils
    {
        public static int SortComponentAlongXAxis<T>(T lhs, T rhs) where T : MonoBehaviour
        {
            var lhsPos = lhs.transform.position;
            return lhsPos.x.CompareTo(rhs.transform.position.x);
        }
    }
}
