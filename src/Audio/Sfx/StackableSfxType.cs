using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using System;

namespace Assets.Code.Audio.Sfx {

    /// <summary>
    ///     The different kinds of stackable SFX. Each kind of stackable SFX can be played independently of other
    ///     kinds.
    /// </summary>
    public class StackableSfxType : CustomEnum<StackableSfxType> {
        public static readonly StackableSfxType GENERAL = new StackableSfxType("GENERAL".ToLowerInvariant());
        public static readonly StackableSfxType POSITIVE_NEGATIVE =
            new StackableSfxType("POSITIVE_NEGATIVE".ToLowerInvariant());

        public StackableSfxType(string name) : base(name) {
        }
    }

}
