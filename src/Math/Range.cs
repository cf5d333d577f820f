/*
 * Range is a float interval and RangeI an int interval; each offers ordering, membership,
 * clamping, interpolation and random picks through RandomContainer. Range is a value type, so
 * SetScale, Order and MergeWith change only the variable they are called on. RangeI is a reference
 * type, so the static ZERO and ONE instances are shared, and Copy gives an independent one.
 */
using System;
using UnityEngine;

namespace Assets.Code.Math
{
    [Serializable]
    public struct Range
    {
        public float m_min;
        public float m_max;

        public static readonly Range ZERO_TO_1 = new Range(0.0f, 1.0f);
        public static readonly Range ZERO_TO_180 = new Range(0, 180);
        public static readonly Range ZERO_TO_360 = new Range(0, 360);

        /// <summary>
        /// Sorts its inputs, so (5, 2) gives [2, 5].
        /// </summary>
        public static Range CreateSelfOrdering(float val1, float val2)
        {
            return new Range(Mathf.Min(val1, val2), Mathf.Max(val1, val2));
        }

        public Range(float min, float max)
        {
            m_min = min;
            m_max = max;
        }

        /// <summary>
        /// A negative ratio swaps the order: [1, 2] times -1 gives [-1, -2], so call Order
        /// afterwards.
        /// </summary>
        public void SetScale(float scaleRatio)
        {
            m_min *= scaleRatio;
            m_max *= scaleRatio;
        }

        public void Order()
        {
            if(m_min > m_max)
            {
                float temp = m_min;
                m_min = m_max;
                m_max = temp;
            }
        }

        /// <summary>
        /// Both ends are inclusive; when min is above max, nothing is in range.
        /// </summary>
        public bool IsInRange(float value)
        {
            return value <= m_max && value >= m_min;
        }

        public float Clamp(float value)
        {
            return Mathf.Clamp(value, m_min, m_max);
        }

        /// <summary>
        /// Widens to cover both ranges: [0, 2] merged with [5, 6] gives [0, 6], including the gap.
        /// </summary>
        public void MergeWith(Range o)
        {
            m_min = Mathf.Min(m_min, o.m_min);
            m_max = Mathf.Max(m_max, o.m_max);
        }

        /// <summary>
        /// Interpolation is unclamped: t = 0.25 on [10, 20] gives 12.5, and t outside 0 to 1
        /// extrapolates.
        /// </summary>
        public float GetValue(float t)
        {
            return m_min + (m_max - m_min) * t;
        }

        public float GetRandomValue(IRandomIdentifierContainer randomIdentifierContaniner)
        {
            return RandomContainer.Range(randomIdentifierContaniner, m_min, m_max);
        }

        public override string ToString()
        {
            return "[" + m_min.ToString() + ", " + m_max.ToString() + "]";
        }
    }


    [Serializable]
    public class RangeI
    {
        public static RangeI ZERO = new RangeI(0, 0);
        public static RangeI ONE = new RangeI(1, 1);

        public int m_min;
        public int m_max;

        public RangeI() : this(0, 0)
        {
        }

        public RangeI(int min, int max)
        {
            m_min = min;
            m_max = max;
        }


        public void Order()
        {
            if (m_min > m_max)
            {
                int temp = m_min;
                m_min = m_max;
                m_max = temp;
            }
        }

        public bool IsInRange(int value)
        {
            return value <= m_max && value >= m_min;
        }

        /// <summary>
        /// The int Clamp result is widened to float.
        /// </summary>
        public float Clamp(int value)
        {
            return Mathf.Clamp(value, m_min, m_max);
        }

        /// <summary>
        /// Mathf.RoundToInt rounds halves to even, so t = 0.5 on [0, 5] gives 2.
        /// </summary>
        public int GetValue(float t)
        {
            return m_min + Mathf.RoundToInt((m_max - m_min) * t);
        }

        /// <summary>
        /// Adds 1 because the int Range excludes its upper bound, so [1, 3] picks 1, 2 or 3.
        /// </summary>
        public int GetRandomValue(IRandomIdentifierContainer randomIdentifier)
        {
            //max inclusive
            return RandomContainer.Range(randomIdentifier, m_min, m_max + 1);
        }

        /// <summary>
        /// The upper bound is excluded, so [1, 3] picks 1 or 2.
        /// </summary>
        public int GetRandomValueExcludingMax(IRandomIdentifierContainer randomIdentifier)
        {
            return RandomContainer.Range(randomIdentifier, m_min, m_max);
        }

        public RangeI Copy()
        {
            return new RangeI(m_min, m_max);
        }
    }
}
