using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Math
{
    /// <summary>
    /// A set of math utilities to more easily process numeric values.
    /// Contains some extension functions to float and int objects too
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// The tolerance used by IsEqual, MinEpsilonCopy and the default arguments of IsAboveZero
        /// and IsEpsilonZero.
        /// </summary>
        public const float EPSILON = 0.000001f;
        public const float MED_EPSILON = 0.001f;
        public const float BIG_EPSILON = 0.01f;
        public const float ONE_MINUS_EPSILON = 1f - EPSILON;
        public const float ONE_PLUS_EPSILON = 1f + EPSILON;

        public const int INVALID_INDEX = -1;

        public const float SQRT_2 = 1.41421356237f;

        public static float Squared(this float t)
        {
            return t * t;
        }

        public static float Cubed(this float t)
        {
            return t * t * t;
        }

        public static int Squared(this int t)
        {
            return t * t;
        }

        public static int Cubed(this int t)
        {
            return t * t * t;
        }

        /// <summary>
        /// Get a random number between 0 and t
        /// </summary>
        public static float RandomUpto(this float t, IRandomIdentifierContainer randomIdentifier)
        {
            return RandomContainer.Range(randomIdentifier, 0.0f, t);
        }

        /// <summary>
        /// Get a random number between [-t to t]
        /// </summary>
        public static float RandomUptoPlusMinus(this float t, IRandomIdentifierContainer randomIdentifier)
        {
            return RandomContainer.Range(randomIdentifier, -t, t);
        }


        /// <summary>
        /// Turns a percent into an integer
        /// </summary>
        public static int PercentToInteger(this float f)
        {
            return RoundToInt(f * 100);
        }

        /// <summary>
        /// Custom rounding function.
        /// If the two whole numbers are equidistant from input, it picks the higher one
        /// </summary>
        /// <param name="input">The number to round</param>
        /// <returns></returns>
        public static float Round(float input)
        {
            // Ties go up: 2.5 gives 3 and -2.5 gives -2, unlike Mathf.Round, which rounds halves
            // to even.
            float rounded = 0;
            float p2 = Mathf.Ceil(input);
            float c2 = p2 - input; // How far below p2 is from input
            float p1 = Mathf.Floor(input);
            float c1 = input - p1; // How far above p1 is from input

            if (c2 <= c1)
            {
                rounded = p2;
            }
            else
            {
                rounded = p1;
            }

            return rounded;
        }

        /// <summary>
        /// Round to an integer instead of a float, if there is greater precision in the rounded value than the integer, we cut it off
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static int RoundToInt(this float input)
        {
            return (int)Round(input);
        }

        public static int FloorToInt(float input)
        {
            return Mathf.FloorToInt(input);
        }

        public static int WrapInt(int value, int max)
        {
            // Adding max before the second modulo keeps the result in [0, max) for negative
            // values, e.g. WrapInt(-1, 4) = 3; a zero max throws.
            return (value % max + max) % max;
        }

        /// <summary>
        /// Turns a percent from 0 to 1 into the whole number.
        /// E.g. 0.1f -> 10, 1.0f -> 100, 0.01f -> 1
        /// </summary>
        public static int Percent01ToInteger(this float f)
        {
            return Mathf.Clamp(PercentToInteger(f), 0, 100);
        }

        /// <summary>
        /// Turns a percent from -1 to 1 into the whole number.
        /// E.g. 1.0f -> 100, -1.0f -> -100, 0.0f -> 0, 0.01f -> 1, -0.01f -> -1, 0.1f -> 10, -0.1f -> -10
        /// </summary>
        public static int PercentNeg1To1ToInteger(this float f)
        {
            return Mathf.Clamp(PercentToInteger(f), -100, 100);
        }

        /// <summary>
        /// Clamp a value from a min to a max, if the value is greater than max, return max and vice versa.
        /// This is a copy instead of modifying
        /// </summary>
        public static T ClampCopy<T>(this T value, T min, T max) where T : struct, IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }

            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Get the clamped angle between (-180.0f,180.0f)
        /// </summary>
        public static float ClampedAngle(this float angleDeg)
        {
            // The C# remainder keeps the sign of the input, so after this line the angle is in
            // (-360, 360) and the checks below fold it into [-180, 180].
            angleDeg = angleDeg % 360.0f;

            if (angleDeg < -180.0f)
            {
                return (angleDeg + 360.0f);
            }
            if (angleDeg > 180.0f)
            {
                return (angleDeg - 360.0f);
            }
            return angleDeg;
        }

        /// <summary>
        /// Linearly interpolate between two float values
        /// </summary>
        public static float Lerp(this float start, float end, float ratio)
        {
            return (start + (end - start) * ratio);
        }

        /// <summary>
        /// Normalize any given float, returns 1.0 or -1.0
        /// </summary>
        public static float NormalizedCopy(this float val)
        {
            // Zero counts as positive and returns 1.
            if (val < 0)
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Get the max value between this value and zero, disallowing this value to become negative
        /// </summary>
        public static int Max0Copy(this int value)
        {
            if (value < 0)
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Get the max value between this value and zero, disallowing this value to become negative
        /// </summary>
        public static float Max0Copy(this float value)
        {
            if (value < 0.0f)
            {
                return 0.0f;
            }
            return value;
        }

        /// <summary>
        /// Get the min value between this value and zero, disallowing this value to become positive
        /// </summary>
        public static int Min0Copy(this int value)
        {
            if (value > 0)
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Get the min value between this value and zero, disallowing this value to become positive
        /// </summary>
        public static float Min0Copy(this float value)
        {
            if (value > 0.0f)
            {
                return 0.0f;
            }
            return value;
        }

        /// <summary>
        /// Determine if two values are on different sides of zero
        /// </summary>
        public static bool IsDifferentSignThan(this float value, float o)
        {
            return (value * o) < 0.0f;
        }

        /// <summary>
        /// Ensure that value is at least Epsilon, disallow the value to be less than Epsilon
        /// </summary>
        public static float MinEpsilonCopy(this float value)
        {
            if (value < EPSILON)
            {
                return EPSILON;
            }
            return value;
        }

        /// <summary>
        /// Clamp the given value to a given float range, preventing the value from exceeding [min,max]
        /// </summary>
        public static float ClampCopy(this float value, Range range)
        {
            if (value < range.m_min)
            {
                return range.m_min;
            }
            if (value > range.m_max)
            {
                return range.m_max;
            }
            return value;
        }

        /// <summary>
        /// Clamp the given value to a given integer range, preventing the value from exceeding [min,max]
        /// </summary>
        public static int ClampCopy(this int value, RangeI range)
        {
            if (value < range.m_min)
            {
                return range.m_min;
            }
            if (value > range.m_max)
            {
                return range.m_max;
            }
            return value;
        }

        /// <summary>
        /// Clamp a float between 0 and 1
        /// </summary>
        public static float Clamp01Copy(this float value)
        {
            if (value < 0.0f)
            {
                return 0.0f;
            }
            if (value > 1.0f)
            {
                return 1.0f;
            }
            return value;
        }

        /// <summary>
        /// Get the abs value of a float, returning positive value
        /// </summary>
        public static float AbsCopy(this float value)
        {
            if (value < 0.0f)
            {
                return -value;
            }
            return value;
        }

        /// <summary>
        /// Get a minimum value. Check if val1 smaller than val2
        /// </summary>
        public static int Min(this int val1, int val2)
        {
            if (val1 < val2)
            {
                return val1;
            }
            return val2;
        }

        /// <summary>
        /// Get a minimum value. Check if val1, val2, or any array param is the smallest
        /// </summary>
        public static int Min(int val1, int val2, params int[] vals)
        {
            // With an empty params array, Min(vals) returns int.MaxValue, which never wins, so the
            // result is the smaller of val1 and val2.
            var min = Min(vals);
            return Min(Min(val1, val2), min);
        }

        /// <summary>
        /// Get the smallest value in an integer array
        /// </summary>
        public static int Min(this IList<int> vals)
        {
            // An empty list returns int.MaxValue rather than throwing.
            var foundVal = Int32.MaxValue;
            foreach (var v in vals)
            {
                if (v < foundVal)
                {
                    foundVal = v;
                }
            }
            return foundVal;
        }

        /// <summary>
        /// Get a minimum value. Check if val1 smaller than val2
        /// </summary>
        public static float Min(float val1, float val2)
        {
            if (val1 < val2)
            {
                return val1;
            }
            return val2;
        }

        /// <summary>
        /// Get a minimum value. Check if val1, val2, or any array param is the smallest
        /// </summary>
        public static float Min(float val1, float val2, params float[] vals)
        {
            var min = Min(vals);
            return Min(Min(val1, val2), min);
        }

        /// <summary>
        /// Get the smallest value in a list of floats
        /// </summary>
        public static float Min(this IList<float> vals)
        {
            var foundVal = float.MaxValue;
            foreach (var v in vals)
            {
                if (v < foundVal)
                {
                    foundVal = v;
                }
            }
            return foundVal;
        }

        /// <summary>
        /// Get a minimum value. Check if val1 smaller than val2
        /// </summary>
        public static T Min<T>(T val1, T val2) where T : IComparable<T>
        {
            if (val1.CompareTo(val2) <= 0)
            {
                return val1;
            }
            return val2;
        }

        /// <summary>
        /// Get a minimum value. Check if val1, val2, or any array param is the smallest
        /// </summary>
        public static T Min<T>(T val1, T val2, params T[] vals) where T : IComparable<T>
        {
            T min = Min(vals);
            return Min(Min(val1, val2), min);
        }

        /// <summary>
        /// The smallest value in list, templated version so any object must be IComparable
        /// </summary>
        public static T Min<T>(this IList<T> vals) where T : IComparable<T>
        {
            // Unlike the int and float versions, an empty list throws here because element 0 is
            // read first.
            var foundVal = vals[0];
            foreach (var v in vals)
            {
                // With <= a later equal element replaces the earlier one, so the last of equal
                // minimums is returned.
                if (v.CompareTo(foundVal) <= 0)
                {
                    foundVal = v;
                }
            }
            return foundVal;
        }

        /// <summary>
        /// Get a maximum value. Check if val1 greater than val2
        /// </summary>
        public static float Max(float val1, float val2)
        {
            if (val1 > val2)
            {
                return val1;
            }
            return val2;
        }

        /// <summary>
        /// Get a maximum value. Check if val1, val2, or any array param is the greatest
        /// </summary>
        public static float Max(float val1, float val2, params float[] vals)
        {
            float max = Max(vals);
            return Max(Max(val1, val2), max);
        }

        /// <summary>
        /// Get the largest value in a list
        /// </summary>
        public static float Max(this IList<float> vals)
        {
            var foundVal = float.MinValue;
            foreach (var v in vals)
            {
                if (v > foundVal)
                {
                    foundVal = v;
                }
            }
            return foundVal;
        }

        /// <summary>
        /// Get a maximum value. Check if val1 greater than val2
        /// </summary>
        public static int Max(int val1, int val2)
        {
            if (val1 > val2)
            {
                return val1;
            }
            return val2;
        }

        /// <summary>
        /// Get a maximum value. Check if val1, val2, or any array param is the greatest
        /// </summary>
        public static int Max(int val1, int val2, params int[] vals)
        {
            int max = Max(vals);
            return Max(Max(val1, val2), max);
        }

        /// <summary>
        /// The greatest value in an integer list
        /// </summary>
        public static int Max(this IList<int> vals)
        {
            var foundVal = Int32.MinValue;
            foreach (var v in vals)
            {
                if (v > foundVal)
                {
                    foundVal = v;
                }
            }
            return foundVal;
        }

        /// <summary>
        /// Get a maximum value. Check if val1 greater than val2
        /// </summary>
        public static uint Max(uint val1, uint val2)
        {
            if (val1 > val2)
            {
                return val1;
            }
            return val2;
        }

        /// <summary>
        /// Get a maximum value. Check if val1, val2, or any array param is the greatest
        /// </summary>
        public static uint Max(uint val1, uint val2, params uint[] vals)
        {
            uint max = Max(vals);
            return Max(Max(val1, val2), max);
        }

        /// <summary>
        /// The greatest value in an unsigned integer list
        /// </summary>
        public static uint Max(this IList<uint> vals)
        {
            // Starting at zero is the true lower bound for uint, so an empty list returns 0.
            uint foundVal = 0;
            foreach (uint v in vals)
            {
                if (v > foundVal)
                {
                    foundVal = v;
                }
            }
            return foundVal;
        }

        /// <summary>
        /// Get a maximum value. Check if val1 greater than val2
        /// </summary>
        public static T Max<T>(T val1, T val2) where T : IComparable<T>
        {
            if (val1.CompareTo(val2) >= 0)
            {
                return val1;
            }
            return val2;
        }

        /// <summary>
        /// Get a maximum value. Check if val1, val2, or any array param is the greatest
        /// </summary>
        public static T Max<T>(T val1, T val2, params T[] vals) where T : IComparable<T>
        {
            var max = Max(vals);
            return Max(Max(val1, val2), max);
        }

        /// <summary>
        /// The greatest value in a list, templated where the object must be IComparable
        /// </summary>
        public static T Max<T>(this IList<T> vals) where T : IComparable<T>
        {
            var foundVal = vals[0];
            foreach (var v in vals)
            {
                if (v.CompareTo(foundVal) >= 0)
                {
                    foundVal = v;
                }
            }
            return foundVal;
        }

        /// <summary>
        /// Get the index of a given float array that has the lowest value
        /// </summary>
        public static int GetSmallestValuesIndex(this IList<float> values)
        {
            var foundIndex = 0;
            // An empty list throws; on ties the first index is kept because the test is strict.
            var smallestValue = values[0];
            var length = values.Count;
            for (var i = 1; i < length; i++)
            {
                if (values[i] < smallestValue)
                {
                    foundIndex = i;
                    smallestValue = values[i];
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Determine if a float is significant or is zero
        /// </summary>
        public static bool IsAboveZero(this float value, float epsilon = EPSILON)
        {
            return (value > epsilon);
        }

        /// <summary>
        /// Determine if a float is epsilon close to zero
        /// </summary>
        public static bool IsEpsilonZero(this float value, float epsilon = EPSILON)
        {
            return (value > -epsilon && value < epsilon);
        }

        /// <summary>
        /// Determine if a float is within a range of floats
        /// </summary>
        public static bool IsInEpsilonRange(this float value, float min, float max)
        {
            var result = false;
            // Values within EPSILON of either bound also count as inside.
            if (value > min && value < max)
            {
                result = true;
            }
            else
            {
                result = value.IsEqual(min) || value.IsEqual(max);
            }
            return result;
        }

        /// <summary>
        /// Linearly interpolation between two floats
        /// </summary>
        public static float Crossfade(this float firstVal, float secondVal, float ratio)
        {
            // The weights are reversed compared to Lerp: a ratio of 1 returns firstVal and 0
            // returns secondVal.
            return (firstVal * ratio + secondVal * (1.0f - ratio));
        }

        /// <summary>
        /// Determine if a float is equal to another
        /// </summary>
        public static bool IsEqual(this float sourceFloat, float compareFloat)
        {
            // Compare the difference between the two floats with a small value (EPSILON)
            // EPSILON: A very small float value. (differences might be due to rounding)
            return (System.Math.Abs(sourceFloat - compareFloat) < EPSILON);
        }

        /// <summary>
        /// Find an equal value for the positive remainder of the values modulus (Doesn't give a negative value)
        /// </summary>
        public static int PositiveMod(this int val, int modValue)
        {
            // The remainder keeps the sign of val, so a negative remainder is shifted up by
            // modValue; -1 mod 4 gives 3, as WrapInt gives.
            val %= modValue;
            if (val < 0)
            {
                val += modValue;
            }
            return val;
        }

        /// <summary>
        /// Returns true if the lowest bit is off (even)
        /// </summary>
        public static bool IsEven(this int val)
        {
            return ((val & 0x1) == 0);
        }

        /// <summary>
        /// Returns true if the lowest bit is on (odd)
        /// </summary>
        public static bool IsOdd(this int val)
        {
            // Masking with 1 is correct for negatives too, since two's complement -3 still has its
            // low bit set.
            return ((val & 0x1) == 1);
        }

        /// <summary>
        /// Get a value associated with a type, T
        /// </summary>
        public static T GetMinValue<T>()
        {
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Byte:
                    return (T)(object)Byte.MinValue;
                case TypeCode.Char:
                    return (T)(object)Char.MinValue;
                case TypeCode.DateTime:
                    return (T)(object)DateTime.MinValue;
                case TypeCode.Decimal:
                    return (T)(object)Decimal.MinValue;
                case TypeCode.Double:
                    return (T)(object)Double.MinValue;
                case TypeCode.Int16:
                    return (T)(object)Int16.MinValue;
                case TypeCode.Int32:
                    return (T)(object)Int32.MinValue;
                case TypeCode.Int64:
                    return (T)(object)Int64.MinValue;
                case TypeCode.SByte:
                    return (T)(object)SByte.MinValue;
                case TypeCode.Single:
                    return (T)(object)Single.MinValue;
                case TypeCode.UInt16:
                    return (T)(object)UInt16.MinValue;
                case TypeCode.UInt32:
                    return (T)(object)UInt32.MinValue;
                case TypeCode.UInt64:
                    return (T)(object)UInt64.MinValue;
                default:
                    // Types without a TypeCode case, such as bool or any struct, fall back to
                    // default(T).
                    return default(T);
            }
        }

        /// <summary>
        /// Get a value associated with a type, T
        /// </summary>
        public static T GetMaxValue<T>()
        {
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Byte:
                    return (T)(object)Byte.MaxValue;
                case TypeCode.Char:
                    return (T)(object)Char.MaxValue;
                case TypeCode.DateTime:
                    return (T)(object)DateTime.MaxValue;
                case TypeCode.Decimal:
                    return (T)(object)Decimal.MaxValue;
                case TypeCode.Double:
                    return (T)(object)Double.MaxValue;
                case TypeCode.Int16:
                    return (T)(object)Int16.MaxValue;
                case TypeCode.Int32:
                    return (T)(object)Int32.MaxValue;
                case TypeCode.Int64:
                    return (T)(object)Int64.MaxValue;
                case TypeCode.SByte:
                    return (T)(object)SByte.MaxValue;
                case TypeCode.Single:
                    return (T)(object)Single.MaxValue;
                case TypeCode.UInt16:
                    return (T)(object)UInt16.MaxValue;
                case TypeCode.UInt32:
                    return (T)(object)UInt32.MaxValue;
                case TypeCode.UInt64:
                    return (T)(object)UInt64.MaxValue;
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// Sum all the elements in a container together
        /// </summary>
        public static NumericT Sum<NumericT>(this ICollection<NumericT> container)
        {
            // Starts from default(T), so the sum only begins at zero for types whose default is
            // zero; an empty container returns default(T).
            NumericT ret = default(NumericT);
            foreach (var val in container)
            {
                ret = OperatorUtils.Add(ret, val);
            }

            return ret;
        }

        /// <summary>
        /// Get the average value from all numeric values in the container
        /// </summary>
        public static NumericT Avg<NumericT>(this ICollection<NumericT> container)
        {
            // An empty int container divides by zero through the float overload cast to int; a
            // float container gives NaN.
            return OperatorUtils.Divide(Sum(container), container.Count);
        }
    }
}
