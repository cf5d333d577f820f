/*
 * Static array helpers. Append and AppendRange grow the array with Array.Resize, which replaces
 * the caller's array through ref. Subset copies the half-open range [startIndex, endIndex), so
 * Subset(2, 5) returns three elements. Contains uses Array.IndexOf with default equality, while
 * ContainsValue compares with CompareTo equal to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Assets.Code.Utils {
    public static class ArrayUtils {
        public static bool IsNullOrEmpty<T>(T[] arr) {
            return (arr == null || arr.Length == 0);
        }

        public static void Append<T>(ref T[] a, T val) {
            Array.Resize(ref a, a.Length + 1);
            a[a.Length - 1] = val;
        }

        public static void AppendRange<T>(ref T[] a, T[] b) {
            int startIndex = a.Length;
            Array.Resize(ref a, a.Length + b.Length);

            b.CopyTo(a, startIndex);
        }

        public static bool Contains<T>(this T[] a, T val) {
            return !(Array.IndexOf(a, val) == -1);
        }

        public static bool ContainsDuplicates<T>(this T[] a) {
            // Reports duplicates when Distinct yields fewer items than the array's length.
            return !(a.Length == a.Distinct().Count());
        }

        public static T[] Subset<T>(this T[] a, int startIndex, int endIndex) {
            T[] c = new T[endIndex - startIndex];
            Array.Copy(a, startIndex, c, 0, c.Length);
            return c;
        }

        public static bool ContainsValue<ArrayType>(this ArrayType[] arr, ArrayType value) where ArrayType : IComparable {
            int arrLength = arr.Length;
            for (int i = 0; i < arrLength; i++) {
                if (value.CompareTo(arr[i]) == 0) {
                    return true;
                }
            }
            return false;
        }
    }
}
