/*
 * Picks values at random with probability proportional to each side's chance, without removing
 * them, so every draw uses the same sides. Sides come from the constructors, AddSide or AddSides,
 * and GetTotalChances sums the weights by which GetRandomValue scales its random value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
    [System.Serializable]
    public class Dice<T> : IRandomizer<T>, System.ICloneable
    {
        private bool m_initialized = false;
        [SerializeField]
        protected List<ValueWeight<T>> m_sides = new List<ValueWeight<T>>();

        public Dice() { }

        public Dice(IList<ValueWeight<T>> sides)
        {
            m_sides.AddRange(sides);
        }

        protected Dice(Dice<T> o)
        {
            m_sides.AddRange(o.m_sides);
            m_initialized = o.m_initialized;
        }

        public Dice(IReadOnlyDictionary<T, float> dictionary)
        {
            foreach(KeyValuePair<T, float> pair in dictionary)
            {
                AddSide(pair.Key, pair.Value);
            }
        }

        public void AddSide(T value, float chance)
        {
            m_sides.Add(new ValueWeight<T>(value, chance));
            m_initialized = false;  //All chances must be re-calculated
        }

        public void AddSides<V>(IList<V> sides) where V : IValueWeight<T>
        {
            foreach (V value in sides)
            {
                IValueWeight<T> valueW = value;
                m_sides.Add(valueW.ToValueWeight());
            }

            m_initialized = false;  //All chances must be re-calculated
        }

        public bool CanGetRandomValue()
        {
            return m_sides.Count > 0;
        }

        public void Reset()
        {
            m_sides.Clear();
            m_initialized = false;
        }

        public T GetRandomValue(IRandomIdentifierContainer identifierContainer)
        {
            if (!m_initialized) Init();

            float totalChances = GetTotalChances();
            float pickedValue = RandomContainer.GetValue(identifierContainer) * totalChances;

            // Each side claims a slice as wide as its chance, walked in list order; e.g. chances 1
            // and 3 with a scaled value of 2: 2 is not below 1, so 1 is subtracted, leaving 1,
            // which is below 3, so the second side wins.
            foreach (ValueWeight<T> side in m_sides)
            {
                if (pickedValue < side.m_chance)
                {
                    return side.m_value;
                }
                pickedValue -= side.m_chance;
            }

            // Reached when the scaled value is not below the total, e.g. with no sides or with all
            // chances at zero.
            return default(T);
        }

        public int GetNumberOfSides()
        {
            return m_sides.Count;
        }

        public ValueWeight<T> GetSide(int index)
        {
            return m_sides[index];
        }

        private void Init()
        {
            m_initialized = true;
        }

        public virtual object Clone()
        {
            return new Dice<T>(this);
        }

        /// <summary>
        /// Recomputed on every draw, so sides added later are always counted.
        /// </summary>
        public float GetTotalChances()
        {
            float res = 0f;
            foreach (ValueWeight<T> side in m_sides)
            {
                res += side.m_chance;
            }

            return res;
        }
    }
}
