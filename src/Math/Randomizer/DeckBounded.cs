/*
 * Adds min and max lookups to the deck and provides int and float subclasses; each Clone override
 * returns a copy of the same concrete type, built through the protected copy constructors down to
 * Deck.
 */
using System.Collections.Generic;

namespace Assets.Code.Math.Randomizer
{
    [System.Serializable]
    public class DeckInt : DeckBounded<int>
    {
        public DeckInt(List<int> values)
            : base(values)
        { }

        public DeckInt(params int[] values)
            : base(values)
        { }

        protected DeckInt(DeckInt o)
            : base(o)
        { }

        /// <summary>
        /// Overridden so cloning a DeckInt yields a DeckInt carrying the same pile state.
        /// </summary>
        public override object Clone()
        {
            return new DeckInt(this);
        }
    }

    //Yew, duplicate code is evil. But we gotta support Unity custom editor (that cannot by default support generic type without middle class)
    [System.Serializable]
    public class DeckFloat : DeckBounded<float>
    {
        public DeckFloat(List<float> values)
            : base(values)
        { }

        public DeckFloat(params float[] values)
            : base(values)
        { }

        protected DeckFloat(DeckFloat o)
            : base(o)
        { }

        public override object Clone()
        {
            return new DeckFloat(this);
        }
    }

    [System.Serializable]
    public class DeckBounded<T> : Deck<T>, IBounded<T> where T : System.IComparable<T>
    {
        public DeckBounded(List<T> values)
            : base(values)
        {}

        public DeckBounded(params T[] values)
            : base(values)
        {}

        protected DeckBounded(DeckBounded<T> o)
            : base(o)
        { }

        /// <summary>
        /// Bounds come from the full value list, not from what is still in the pile, so they stay
        /// the same as values are drawn.
        /// </summary>
        public T GetMinValue()
        {
            return MathUtils.Min(m_values);
        }

        public T GetMaxValue()
        {
            return MathUtils.Max(m_values);
        }

        public override object Clone()
        {
            return new DeckBounded<T>(this);
        }
    }
}
