/*
 * A float value that changes over time at set rates and is kept within a speed range. Update is
 * called with the elapsed time. While accelerating, it adds the acceleration rate. Otherwise
 * ForceDecelerate pulls the value toward zero or back into the limits.
 */
using System;
using UnityEngine;

namespace Assets.Code.Math
{
	[Serializable]
	public class AcceleratedValue
	{
		[SerializeField]
		private float m_value;
		[SerializeField]
		private Range m_speedLimits;
		[SerializeField]
		private float m_accel;
		[SerializeField]
		private float m_decel;
		[SerializeField]
		private bool m_decelToZero;		
		
		public AcceleratedValue(float startValue, Range speedLimits, float accel, float decel, bool decelToZero = true)
		{
			m_value = startValue;
			m_speedLimits = speedLimits;
			m_accel = accel;
			m_decel = decel;
			m_decelToZero = decelToZero;
		}

		/// <summary>
		/// Starts at the range's minimum.
		/// </summary>
		public AcceleratedValue(Range speedLimit, float accel, float decel, bool decelToZero = true) : this(speedLimit.m_min, speedLimit, accel, decel, decelToZero)
		{
		}

		public AcceleratedValue(float startValue, float minSpeed, float maxSpeed, float accel, float decel, bool decelToZero = true) : this(startValue, new Range(minSpeed, maxSpeed), accel, decel, decelToZero)
		{
		}

		public AcceleratedValue(float minSpeed, float maxSpeed, float accel, float decel, bool decelToZero = true) : this(minSpeed, new Range(minSpeed, maxSpeed), accel, decel, decelToZero)
		{
			
		}
		
		/// <summary>
		/// Scales the value, the limits and both rates by one ratio so the motion keeps its shape.
		/// A ratio of 2 turns value 3 and accel 4 into 6 and 8.
		/// </summary>
		public void SetScale(float scaleRatio)
		{
			m_value *= scaleRatio;
			m_speedLimits.SetScale(scaleRatio);
			m_accel *= scaleRatio;
			m_decel *= scaleRatio;
		}
		
		public void Update(float elapsedTime, bool accelerating, bool reverse = false)
		{
			if (accelerating)
			{
				// Only a value within the limits, as IsInRange reports, accelerates. Reverse
				// negates the step, and the result is clamped back into the limits.
				if (m_speedLimits.IsInRange(m_value))
				{
					if (reverse)
					{
						elapsedTime = -elapsedTime;
					}
					m_value += m_accel * elapsedTime;
					m_value = MathUtils.ClampCopy(m_value, m_speedLimits);
					return;
				}

				// Figure out the direction and then we know whether or not we are increasing.
				float amountToDelta = m_decel * elapsedTime;
				if (m_value > m_speedLimits.m_max)
				{
					m_value = MathUtils.Max(m_value - amountToDelta, m_speedLimits.m_max);
				}
				else if (m_value < m_speedLimits.m_min)
				{
					m_value = MathUtils.Min(m_value + amountToDelta, m_speedLimits.m_min);
				}
			}
			else
			{
				ForceDecelerate(elapsedTime, reverse);
			}
		}

		public void ForceDecelerate(float elapsedTime, bool reverse = false, float decelOverride = 0.0f)
		{
			// Zero means no override, so an override of exactly zero falls back to m_decel.
			if (decelOverride == 0.0f)
			{
				decelOverride = m_decel;
			}
			if (reverse)
			{
				elapsedTime = -elapsedTime;
			}
			float amountToDelta = decelOverride * elapsedTime;
			// A negative value rises and any other value falls, each stopping at zero. Value 3
			// with decel 4 and dt 0.5 gives 1, while -1 gives min(1, 0) = 0. Without this mode,
			// the value drops and is clamped into the limits.
			if (m_decelToZero)
			{
				if (m_value < 0.0f)
				{
					m_value += amountToDelta;
					m_value = MathUtils.Min(m_value, 0.0f);
					return;
				}
				m_value -= amountToDelta;
				m_value = MathUtils.Max(m_value, 0.0f);
				return;
			}
			m_value -= amountToDelta;
			m_value = MathUtils.ClampCopy(m_value, m_speedLimits);
		}

		public float GetValue()
		{
			return m_value;
		}

		public void SetValue(float value)
		{
			m_value = value;
		}

		public static implicit operator float(AcceleratedValue val)
		{
			return val.m_value;
		}

		public float GetSpeedRatio()
		{
			if (MathUtils.IsEpsilonZero(m_value))
			{
				return 0.0f;
			}
			// Positive values are divided by the maximum and negative ones by the minimum, so
			// limits -5..10 give 0.5 for both 5 and -2.5.
			if (m_value > 0.0f)
			{
				return m_value / m_speedLimits.m_max;
			}
			return m_value / m_speedLimits.m_min;
		}

		public Range GetSpeedLimits()
		{
			return m_speedLimits;
		}

		public void SetSpeedLimits(Range speedLimits)
		{
			m_speedLimits = speedLimits;
		}

		public void SetSpeedLimits(float min, float max)
		{
			m_speedLimits.m_min = min;
			m_speedLimits.m_max = max;
		}

		public float GetAccel()
		{
			return m_accel;
		}

		public void SetAccel(float accel)
		{
			m_accel = accel;
		}

		public float GetDecel()
		{
			return m_decel;
		}

		public void SetDecel(float decel)
		{
			m_decel = decel;
		}

		public bool GetDecelToZero()
		{
			return m_decelToZero;
		}

		public void SetDecelToZero(bool decelToZero)
		{
			m_decelToZero = decelToZero;
		}
	}
}
