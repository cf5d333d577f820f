/*
 * Keeps up to bufferSize recent values in a ring buffer and recomputes their mean with
 * MathUtils.Avg after every addition, so GetAverage only reads a cached value. The constructor and
 * Reset seed the buffer with one value, so an average exists from the start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Math
{
    public class RollingAvg<NumericT>
    {
        private int m_bufferSize;
        private int m_nextIndex;
        private NumericT m_avg;
        private List<NumericT> m_values = new List<NumericT>();

        public RollingAvg(NumericT startVal, int bufferSize)
        {
            m_bufferSize = bufferSize;
            AddValue(startVal);
        }

        public void Reset(NumericT value)
        {
            Reset(value, m_bufferSize);
        }
        public void Reset(NumericT value, int bufferSize)
        {
            m_values.Clear();
            m_nextIndex = 0;

            m_bufferSize = bufferSize;
            AddValue(value);
        }

        public void AddValue(NumericT value)
        {
            // Appends until the buffer is full, then overwrites the oldest slot. With size 3,
            // values a, b and c fill it, and d replaces a at index 0. Requires bufferSize of at
            // least 1.
            if (m_values.Count < m_bufferSize)
            {
                m_values.Add(value);
            }
            else
            {
                m_values[m_nextIndex] = value;
                m_nextIndex = (m_nextIndex + 1) % m_bufferSize;
            }
            m_avg = MathUtils.Avg(m_values);
        }

        public NumericT GetAverage()
        {
            return m_avg;
        }
    }
}
