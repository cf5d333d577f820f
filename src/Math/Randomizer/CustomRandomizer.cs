/*
 * Wraps a list of weighted entries and a randomization type, and on Init builds the matching Dice,
 * Deck or WeighedDeck from them; every draw is then forwarded to that built randomizer. The built
 * instance is neither serialized nor copied by Clone, so after loading or cloning, Init or Reset
 * must run before CanGetRandomValue or GetRandomValue. The bounded variants add min and max
 * lookups over the stored entry values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
    /// <summary>
    /// Has only a copy constructor, so instances come from subclasses or cloning, with
    /// ValueWeight&lt;T&gt; as the entry type.
    /// </summary>
    public class CustomBoundedRandomizer<T> : CustomBoundedRandomizer<T, ValueWeight<T>> where T : IComparable<T>
    {
        protected CustomBoundedRandomizer(CustomBoundedRandomizer<T> o)
            : base(o)
        { }
    }

    [System.Serializable]
    public class CustomBoundedRandomizer<T, V> : CustomRandomizer<T, V>, IBounded<T> where T : IComparable<T>
                                                                where V : IValueWeight<T>
    {
        protected CustomBoundedRandomizer(RandomizationType type, List<V> values)
            : base(type, values)
        {}

        protected CustomBoundedRandomizer(CustomBoundedRandomizer<T,V> o)
            : base(o)
        { }

        /// <summary>
        /// Scans every stored entry whatever the randomization type, ignoring weights; the list
        /// needs at least one entry because index 0 seeds the search. E.g. values 3, 1, 4 give 1.
        /// </summary>
        public T GetMinValue()
        {
            T min = m_valueChances[0].GetValue();
            foreach (V value in m_valueChances)
            {
                T cmpValue = value.GetValue();
                if (cmpValue.CompareTo(min) < 0)
                {
                    min = cmpValue;
                }
            }

            return min;
        }

        /// <summary>
        /// Mirror of GetMinValue: values 3, 1, 4 give 4.
        /// </summary>
        public T GetMaxValue()
        {
            T max = m_valueChances[0].GetValue();
            foreach (V value in m_valueChances)
            {
                T cmpValue = value.GetValue();
                if (cmpValue.CompareTo(max) > 0)
                {
                    max = cmpValue;
                }
            }

            return max;
        }

        public override object Clone()
        {
            return new CustomBoundedRandomizer<T, V>(this);
        }
    }

    [System.Serializable]
    public class CustomRandomizer<T> : CustomRandomizer<T, ValueWeight<T>>
    {
        protected CustomRandomizer(RandomizationType type, List<ValueWeight<T>> values)
            : base(type, values)
        {}

        protected CustomRandomizer(CustomRandomizer<T> o)
            : base(o)
        {}
    }

    [System.Serializable]
    public class CustomRandomizer<T, V> : IRandomizer<T>, ICloneable where V : IValueWeight<T> 
    {
        /// <summary>
        /// Built by Init from m_type and the entries, and null until then.
        /// </summary>
        [NonSerialized]
        protected IRandomizer<T> m_randomizer = null;
        [SerializeField]
        protected RandomizationType m_type = RandomizationType.WEIGHED_DECK;
        [SerializeField, UnityEngine.Header("Reminder : Chance only used in DICE & WEIGHED_DECKs")]
        protected List<V> m_valueChances = new List<V>();

        protected CustomRandomizer(RandomizationType type, List<V> values)
        {
            m_type = type;
            m_valueChances.AddRange(values);
        }

        protected CustomRandomizer(CustomRandomizer<T, V> o)
        {
            m_type = o.m_type;
            m_valueChances.Clear();
            m_valueChances.AddRange(o.m_valueChances);
        }

        public bool IsInitialized()
        {
            return m_randomizer != null;
        }

        /// <summary>
        /// numberOfValues is passed on only for WEIGHED_DECK; DICE and DECK ignore it. Each call
        /// replaces the previously built randomizer and its draw state, while a type with no case
        /// here leaves m_randomizer as it was.
        /// </summary>
        public void Init(int numberOfValues)
        {
            switch (m_type)
            {
                case RandomizationType.DICE:
                    Dice<T> dice = new Dice<T>();
                    dice.AddSides(m_valueChances);
                    m_randomizer = dice;
                    break;

                case RandomizationType.DECK:
                    Deck<T> deck = new Deck<T>();
                    // A plain deck gets one card per entry and drops the weights.
                    foreach (V val in m_valueChances)
                    {
                        IValueWeight<T> valW = val;
                        deck.AddValue(valW.GetValue());
                    }
                    m_randomizer = deck;
                    break;

                case RandomizationType.WEIGHED_DECK:
                    WeighedDeck<T> weighedDeck = new WeighedDeck<T>();
                    weighedDeck.AddValueWeights(m_valueChances);
                    weighedDeck.Init(numberOfValues);
                    m_randomizer = weighedDeck;
                    break;
            }
        }

        /// <summary>
        /// Clearing first means a type with no case in Init leaves the randomizer unset instead of
        /// keeping the old one.
        /// </summary>
        public void Reset(int numberOfValues)
        {
            m_randomizer = null;
            Init(numberOfValues);
        }

        public bool CanGetRandomValue()
        {
            return m_randomizer.CanGetRandomValue();
        }

        /// <summary>
        /// Throws before Init has run, since m_randomizer is then null.
        /// </summary>
        public T GetRandomValue(IRandomIdentifierContainer identifierContainer)
        {
            return m_randomizer.GetRandomValue(identifierContainer);
        }

        public virtual object Clone()
        {
            return new CustomRandomizer<T, V>(this);
        }
    }
}
