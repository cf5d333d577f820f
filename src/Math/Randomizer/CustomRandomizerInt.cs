/*
 * Non-generic int version of the bounded custom randomizer; Clone is overridden so a copy stays a
 * CustomRandomizerInt rather than its generic base.
 */
using System.Collections.Generic;

namespace Assets.Code.Math.Randomizer
{
    [System.Serializable]
    public class CustomRandomizerInt : CustomBoundedRandomizer<int, ValueWeightInt>
    {
        public CustomRandomizerInt(RandomizationType type, List<ValueWeightInt> valueChances)
            : base(type, valueChances)
        { }

        protected CustomRandomizerInt(CustomRandomizerInt o)
            : base(o)
        { }

        public override object Clone()
        {
            return new CustomRandomizerInt(this);
        }
    }
}
