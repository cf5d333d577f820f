/*
 * Adds minimum and maximum lookups to the weighted deck for comparable values, with int and float
 * forms whose Clone keeps their own type. The bounds scan the weight list, so they reflect every
 * added value whatever its chance, not the cards left in the deck.
 */
using Assets.Code.Utils;

using System.Collections.Generic;

namespace Assets.Code.Math.Randomizer
{
	[System.Serializable]
	public class WeighedDeckInt : WeighedDeckBounded<int>
	{
		public WeighedDeckInt(IList<ValueWeight<int>> values) 
			: base(values)
		{ }

		public WeighedDeckInt(WeighedDeckInt o)
			: base(o)
		{ }

		/// <summary>
		/// Overriding Clone keeps a copy as a WeighedDeckInt rather than a base type.
		/// </summary>
		public override object Clone()
		{
			return new WeighedDeckInt(this);
		}
	}

	[System.Serializable]
	public class WeighedDeckFloat : WeighedDeckBounded<float>
	{
		public WeighedDeckFloat(IList<ValueWeight<float>> values)
			: base(values)
		{ }

		public WeighedDeckFloat(WeighedDeckFloat o)
			: base(o)
		{ }

		public override object Clone()
		{
			return new WeighedDeckFloat(this);
		}
	}

	[System.Serializable]
	public class WeighedDeckBounded<T> : WeighedDeck<T>, IBounded<T> where T : System.IComparable<T>
	{
		public WeighedDeckBounded(IList<ValueWeight<T>> values) 
			: base(values)
		{ }

		public WeighedDeckBounded(params ValueWeight<T>[] values)
			: base(values)
		{ }

		protected WeighedDeckBounded(WeighedDeckBounded<T> o)
			: base(o)
		{ }

		/// <summary>
		/// Requires at least one weight, since the scan starts from the first entry; on ties the
		/// earlier value is kept.
		/// </summary>
		public T GetMinValue()
		{
			T min = m_weights[0].m_value;
			foreach (ValueWeight<T> valueWeight in m_weights)
			{
				T candidate = valueWeight.m_value;
				if (candidate.CompareTo(min) < 0)
				{
					min = valueWeight.m_value;
				}
			}

			return min;
		}

		/// <summary>
		/// Uses the same scan as GetMinValue with the comparison reversed.
		/// </summary>
		public T GetMaxValue()
		{
			T max = m_weights[0].m_value;
			foreach (ValueWeight<T> valueWeight in m_weights)
			{
				T candidate = valueWeight.m_value;
				if (candidate.CompareTo(max) > 0)
				{
					max = valueWeight.m_value;
				}
			}

			return max;
		}

		public override object Clone()
		{
			return new WeighedDeckBounded<T>(this);
		}
	}
}
