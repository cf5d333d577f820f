/*
 * Pairs a value with a chance weight for the weighted randomizers. ValueWeightInt and
 * ValueWeightFloat keep private Unity-serialized fields and convert implicitly to the generic
 * ValueWeight<T>, which the deck and bag classes store. All three expose the pair through
 * IValueWeight<T>.
 */
using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
	[System.Serializable]
	public struct ValueWeightInt : IValueWeight<int>
	{
		[SerializeField]
		private int m_value;
		[SerializeField]
		private float m_chance;

		public ValueWeightInt(int value, float chance)
		{
			m_value = value;
			m_chance = chance;
		}

		public int GetValue()
		{
			return m_value;
		}

		public float GetChance()
		{
			return m_chance;
		}

		public ValueWeight<int> ToValueWeight()
		{
			return new ValueWeight<int>(m_value, m_chance);
		}

		/// <summary>
		/// Lets a ValueWeightInt be passed straight to code that takes ValueWeight&lt;int&gt;, with
		/// the same result as ToValueWeight.
		/// </summary>
		public static implicit operator ValueWeight<int>(ValueWeightInt obj)
		{
			return new ValueWeight<int>(obj.m_value, obj.m_chance);
		}
	}

	[System.Serializable]
	public struct ValueWeightFloat : IValueWeight<float>
	{
		[SerializeField]
		private float m_value;
		[SerializeField]
		private float m_chance;

		public ValueWeightFloat(float value, float chance)
		{
			m_value = value;
			m_chance = chance;
		}

		public float GetValue()
		{
			return m_value;
		}

		public float GetChance()
		{
			return m_chance;
		}

		public ValueWeight<float> ToValueWeight()
		{
			return new ValueWeight<float>(m_value, m_chance);
		}

		public static implicit operator ValueWeight<float>(ValueWeightFloat obj)
		{
			return new ValueWeight<float>(obj.m_value, obj.m_chance);
		}
	}

	[System.Serializable]
	public struct ValueWeight<T> : IValueWeight<T>
	{
		[SerializeField]
		public readonly T m_value;
		[SerializeField]
		public readonly float m_chance;

		public ValueWeight(T value, float chance)
		{
			this.m_value = value;
			this.m_chance = chance;
		}

		public T GetValue()
		{
			return m_value;
		}

		public float GetChance()
		{
			return m_chance;
		}

		/// <summary>
		/// Returns a copy of this struct, since it is already in the generic form.
		/// </summary>
		public ValueWeight<T> ToValueWeight()
		{
			return this;
		}
	}
}
