/*
 * Draws values by weight without replacement: each GetRandomValue removes the entry it returns, so
 * the weights and count shrink as values are drawn. Entries come from a list, a params array,
 * another bag or a dictionary of value to weight. Clone gives a bag with its own list, so draws on
 * it leave the original intact.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
	public class WeightedBag<T> : IRandomizer<T>, System.ICloneable
	{
		[SerializeField]
		protected List<ValueWeight<T>> m_ValueWeights = new List<ValueWeight<T>>();

		public WeightedBag( IList<ValueWeight<T>> weights )
		{
			m_ValueWeights.AddRange( weights );
		}

		public WeightedBag( params ValueWeight<T>[] weights )
		{
			m_ValueWeights.AddRange( weights );
		}

		public WeightedBag( WeightedBag<T> o )
		{
			m_ValueWeights.AddRange( o.m_ValueWeights );
		}

		/// <summary>
		/// Each key becomes one entry, weighted by its dictionary value.
		/// </summary>
		public WeightedBag( IReadOnlyDictionary<T, float> dictionary )
		{
			foreach( var keyValueChance in dictionary )
			{
				this.AddValueWeight( keyValueChance.Key, keyValueChance.Value );
			}
		}

		public void AddValueWeight( T value, float chance )
		{
			m_ValueWeights.Add( new ValueWeight<T>( value, chance ) );
		}

		public int GetNumberOfValues()
		{
			return m_ValueWeights.Count;
		}

		public bool CanGetRandomValue()
		{
			return m_ValueWeights.Count > 0;
		}

		public ValueWeight<T> GetValueWeight( int index )
		{
			return m_ValueWeights[index];
		}

		/// <summary>
		/// Scales a random value by the summed weight, then subtracts the weights in order until it
		/// goes negative. With weights 1 and 3 and a scaled draw of 2.5: 2.5 - 1 = 1.5, and 1.5 - 3
		/// &lt; 0, so the second entry is returned and removed. If the draw never goes negative,
		/// the first entry is taken. An empty bag returns default(T) and removes nothing.
		/// </summary>
		public T GetRandomValue(IRandomIdentifierContainer identifierContainer)
		{
			T value = default( T );

			float chance = 0f;
			var numberOfDecks = m_ValueWeights.Count;
			for( int defIndex = 0; defIndex < numberOfDecks; defIndex++ )
			{
				chance += m_ValueWeights[defIndex].m_chance;
			}

			int deckIndex = 0;
			float chanceValue = RandomContainer.GetValue( identifierContainer ) * chance;
			for( int defIndex = 0; defIndex < numberOfDecks; defIndex++ )
			{
				chanceValue -= m_ValueWeights[defIndex].m_chance;
				if( chanceValue < 0 )
				{
					deckIndex = defIndex;
					break;
				}
			}

			if( deckIndex < numberOfDecks )
			{
				value = m_ValueWeights[deckIndex].m_value;
				m_ValueWeights.RemoveAt( deckIndex );
			}

			return value;
		}

		public virtual object Clone()
		{
			return new WeightedBag<T>( this );
		}

		/// <summary>
		/// Sums the weights still in the bag, so the total drops after each draw.
		/// </summary>
		public float GetTotalWeight()
		{
			float weight = 0;
			var numberOfDecks = m_ValueWeights.Count;
			for( int defIndex = 0; defIndex < numberOfDecks; defIndex++ )
			{
				weight += m_ValueWeights[defIndex].m_chance;
			}

			return weight;
		}
	}
}
