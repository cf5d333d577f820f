/*
 * Non-generic float version of the bounded custom randomizer, with a public constructor and a
 * Clone that returns a CustomRandomizerFloat instead of the generic base type.
 */
using System.Collections.Generic;

namespace Assets.Code.Math.Randomizer
{
    [System.Serializable]
    public class CustomRandomizerFloat : CustomBoundedRandomizer<float, ValueWeightFloat>
    {
        public CustomRandomizerFloat(RandomizationType type, List<ValueWeightFloat> valueChances)
            : base(type, valueChances)
        { }

        protected CustomRandomizerFloat(CustomRandomizerFloat o)
            : base(o)
        { }

        public override object Clone()
        {
            return new CustomRandomizerFloat(this);
        }
    }
}
