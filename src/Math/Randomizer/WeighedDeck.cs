/*
 * Turns a list of value weights into a deck of repeated cards and draws from that deck. Weights
 * are collected through the constructors and Add methods, but the deck stays empty until Init
 * expands them. Init must therefore run after the last weight change and before drawing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
	[System.Serializable]
	public class WeighedDeck<T> : IRandomizer<T>, System.ICloneable
	{
		[SerializeField]
		protected List<ValueWeight<T>> m_weights = new List<ValueWeight<T>>();
		/// <summary>
		/// Rebuilt by Init; drawing, counting and CanGetRandomValue all read the deck, not
		/// m_weights.
		/// </summary>
		private Deck<T> m_deck = new Deck<T>();

		public WeighedDeck(IList<ValueWeight<T>> weights)
		{
			m_weights.AddRange(weights);
		}

		public WeighedDeck(params ValueWeight<T>[] weights)
		{
			m_weights.AddRange(weights);
		}

		/// <summary>
		/// Copies the weights into a new list and takes a clone of the current deck rather than
		/// sharing it.
		/// </summary>
		public WeighedDeck(WeighedDeck<T> o)
		{
			m_weights.AddRange(o.m_weights);
			m_deck = o.m_deck.Clone() as Deck<T>;
		}

		/// <summary>
		/// Clears the deck, then adds ceil(chance * minNumbCards) copies of each value. Chances 0.5
		/// and 0.25 with 10 give 5 and 3 cards, and a zero chance adds none.
		/// </summary>
		public void Init(int minNumbCards)
		{
			m_deck.Clear();
			foreach (var valueWeight in m_weights)
			{
				int numbToAdd = Mathf.CeilToInt(valueWeight.m_chance * minNumbCards);
				for (int addIndex = 0; addIndex < numbToAdd; addIndex++)
				{
					m_deck.AddValue(valueWeight.m_value);
				}
			}
		}

		public void AddValueWeight(T value, float chance)
		{
			m_weights.Add(new ValueWeight<T>(value, chance));
		}

		public void AddValueWeights<V>(IList<V> valueWeights) 
			where V : IValueWeight<T>
		{
			foreach (IValueWeight<T> valueWeight in valueWeights)
			{
				m_weights.Add(valueWeight.ToValueWeight());
			}
		}

		public bool CanGetRandomValue()
		{
			return m_deck.CanGetRandomValue();
		}

		public int GetNumberOfValues()
		{
			return m_deck.GetNumberOfValues();
		}

		public T GetRandomValue(IRandomIdentifierContainer identifierContainer)
		{
			return m_deck.GetRandomValue(identifierContainer);
		}

		public virtual object Clone()
		{
			return new WeighedDeck<T>(this);
		}
	}
}
