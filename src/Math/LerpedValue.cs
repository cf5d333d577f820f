using System;
using UnityEngine;

namespace Assets.Code.Math
{
    /// <summary>
    /// One of the most useful components of this codebase for us, a simple timer that lerps between two values
    /// </summary>
    public class LerpedValue<T>
    {
        /// <summary>
        /// Construct a lerped value, using C# generics
        /// </summary>
        public LerpedValue(T start, T end, float timeBetween)
        {
            m_start = start;
            m_end = end;
            m_timeBetween = timeBetween;
        }

        /// <summary>
        /// Construct a lerped value that rests at one value until it is reset; the time is kept
        /// at EPSILON so GetValue never divides by zero.
        /// </summary>
        public LerpedValue(T value)
            : this(value, value, MathUtils.EPSILON)
        {
        }

        /// <summary>
        /// Update to evaluate the timer and increment elapsed time
        /// </summary>
        public void Update(float elapsedTime)
        {
            // Elapsed time is clamped to [0, timeBetween], so the blend stops at the end value and
            // negative steps cannot move before the start.
            m_currentTime = MathUtils.ClampCopy(m_currentTime + elapsedTime, 0.0f, m_timeBetween);
        }

        /// <summary>
        /// Update the length of time that's between the start and end values
        /// </summary>
        public void SetTimeBetween(float timeBetween)
        {
            m_timeBetween = timeBetween;
        }

        /// <summary>
        /// Get the amount of time left in this lerped value
        /// </summary>
        public float GetTimeLeft()
        {
            // Always in [0, timeBetween] because Update clamps the current time.
            return m_timeBetween - m_currentTime;
        }

        /// <summary>
        /// Get the current value of the lerped value
        /// </summary>
        public T GetValue()
        {
            // The progress ratio is eased with EaseSmooth2End so the value slows as it nears the
            // end; with a zero timeBetween the ratio becomes a division by zero, and the
            // constructor and SetTimeBetween do not clamp it the way the three-argument Reset and
            // ResetTo do.
            return OperatorUtils.Add(m_start, OperatorUtils.Multiply(OperatorUtils.Subtract(m_end,m_start), (m_currentTime / m_timeBetween).EaseSmooth2End()));
        }

        /// <summary>
        /// Get the start value of the lerped value
        /// </summary>
        public T GetStart()
        {
            return m_start;
        }

        /// <summary>
        /// Get the end value of the lerped value
        /// </summary>
        public T GetEnd()
        {
            return m_end;
        }

        /// <summary>
        /// Reset the lerped value to a new end value
        /// </summary>
        public void Reset(T end)
        {
            // The start is read from the current value before the time is reset, so a retarget
            // continues from where the value is now without a jump.
            m_start = GetValue();
            m_end = end;
            m_currentTime = 0.0f;
        }

        /// <summary>
        /// Reset the lerped value to a new start and end value
        /// </summary>
        public void Reset(T start, T end)
        {
            m_start = start;
            m_end = end;
            m_currentTime = 0.0f;
        }

        /// <summary>
        /// Reset the lerped value to a new start and end value, along with a new time period
        /// </summary>
        public void Reset(T start, T end, float timeBetween)
        {
            m_start = start;
            m_end = end;
            m_currentTime = 0.0f;
            // The time is kept at least EPSILON so GetValue never divides by zero after this call.
            m_timeBetween = MathUtils.MinEpsilonCopy(timeBetween);
        }

        /// <summary>
        /// A much smoother transition that starts at the old target value and ends with in the new target value
        /// </summary>
        public void ResetTo(T end, float timeBetween)
        {
            m_start = GetValue();
            m_end = end;
            m_currentTime = 0.0f;
            m_timeBetween = MathUtils.MinEpsilonCopy(timeBetween);
        }

        private T m_start;
        private T m_end;
        private float m_timeBetween;
        private float m_currentTime;
    }
}
