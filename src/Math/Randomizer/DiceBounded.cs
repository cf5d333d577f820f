/*
 * Adds min and max lookups over the dice side values, plus int and float subclasses whose Clone
 * overrides return copies of their own concrete type.
 */
using System.Collections.Generic;
using System;

namespace Assets.Code.Math.Randomizer
{
    [System.Serializable]
    public class DiceInt : DiceBounded<int>
    {
        public DiceInt() : base() { }

        /// <summary>
        /// params lets sides be listed inline, e.g. new DiceInt(new ValueWeight&lt;int&gt;(1, 1f),
        /// new ValueWeight&lt;int&gt;(6, 1f)).
        /// </summary>
        public DiceInt(params ValueWeight<int>[] sides)
            : base(sides)
        { }

        protected DiceInt(DiceInt o)
            : base(o)
        { }

        public override object Clone()
        {
            return new DiceInt(this);
        }
    }

    [System.Serializable]
    public class DiceFloat : DiceBounded<float>
    {
        public DiceFloat() : base() { }

        public DiceFloat(params ValueWeight<float>[] sides)
            : base(sides)
        { }

        protected DiceFloat(DiceFloat o)
            : base(o)
        { }

        public override object Clone()
        {
            return new DiceFloat(this);
        }
    }

    [System.Serializable]
    public class DiceBounded<T> : Dice<T>, IBounded<T> where T : IComparable<T>
    {
        public DiceBounded(IList<ValueWeight<T>> values)
            : base(values)
        { }

        public DiceBounded(params ValueWeight<T>[] values)
        : base(values)
        { }

        protected DiceBounded(DiceBounded<T> o)
            : base(o)
        { }

        /// <summary>
        /// Compares side values only, so a side with zero chance still counts; at least one side is
        /// needed because index 0 seeds the scan. E.g. sides 2, 6, 4 give 2 here and 6 from
        /// GetMaxValue.
        /// </summary>
        public T GetMinValue()
        {
            T min = m_sides[0].m_value;
            foreach (ValueWeight<T> value in m_sides)
            {
                T cmpValue = value.m_value;
                if (cmpValue.CompareTo(min) < 0)
                {
                    min = value.m_value;
                }
            }

            return min;
        }

        public T GetMaxValue()
        {
            T max = m_sides[0].m_value;
            foreach (ValueWeight<T> value in m_sides)
            {
                T cmpValue = value.m_value;
                if (cmpValue.CompareTo(max) > 0)
                {
                    max = value.m_value;
                }
            }

            return max;
        }

        public override object Clone()
        {
            return new DiceBounded<T>(this);
        }
    }
}
