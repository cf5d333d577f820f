/*
 * Draws values from a pile that is refilled with the full value list whenever it runs out, so
 * within one pass each stored entry comes out once before any repeats. m_values is the full set
 * and m_valuesLeftInDeck the current pile; AddValue and Shuffle reset the pile, and DiscardValue
 * takes a value out of the current pass only.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
    [System.Serializable]
    public class Deck<T> : IRandomizer<T>, ICloneable
    {
        [SerializeField]
        protected List<T> m_values = new List<T>();
        /// <summary>
        /// Not marked SerializeField, so only the full list is saved with the object.
        /// </summary>
        protected List<T> m_valuesLeftInDeck = new List<T>();

        private Deck() { }

        public Deck(IList<T> values)
        {
            m_values.AddRange(values);
        }

        public Deck(IEnumerable<T> values)
        {
            m_values.AddRange(values);
        }

        public Deck(params T[] values)
        {
            m_values.AddRange(values);
        }

        protected Deck(Deck<T> o)
        {
            m_values.AddRange(o.m_values);
            m_valuesLeftInDeck.AddRange(o.m_valuesLeftInDeck);
        }

        /// <summary>
        /// Checks the full list, not the pile, because an empty pile refills on the next draw.
        /// </summary>
        public bool CanGetRandomValue()
        {
            return m_values.Count > 0;
        }

        public T GetRandomValue(IRandomIdentifierContainer identifierContainer)
        {
            if (m_valuesLeftInDeck.Count == 0) Shuffle();

            return m_valuesLeftInDeck.PopRandomValueWithLastSwap(identifierContainer);
        }

        public IReadOnlyList<T> GetRandomValues(IRandomIdentifierContainer identifierContainer, int numberOfValues, bool shuffleIfInsufficientValuesLeftInDeck)
        {
            List<T> res = new List<T>();

            // Refilling up front keeps all requested draws in one pass; e.g. with 5 values, 2 left
            // and 3 requested, the pile is first refilled to 5. Without the flag, a draw that
            // empties the pile refills it in the middle of the loop.
            if (shuffleIfInsufficientValuesLeftInDeck && m_valuesLeftInDeck.Count < numberOfValues) Shuffle();

            for(int i = 0; i < numberOfValues; ++i)
            {
                res.Add(GetRandomValue(identifierContainer));
            }

            return res;
        }

        public void DiscardValue(T value)
        {
            m_valuesLeftInDeck.Remove(value);
        }

        public void AddValue(T value)
        {
            m_values.Add(value);
            m_valuesLeftInDeck.Clear();     //The deck must be reset
        }

        public void Clear()
        {
            m_values.Clear();
            m_valuesLeftInDeck.Clear();
        }

        public int GetNumberOfValues()
        {
            return m_values.Count;
        }

        public int GetNumberOfValueLeftInDeck()
        {
            return m_valuesLeftInDeck.Count;
        }

        public void Shuffle()
        {
            m_valuesLeftInDeck.Clear();
            m_valuesLeftInDeck.AddRange(m_values);
        }

        public virtual object Clone()
        {
            return new Deck<T>(this);
        }
    }
}
