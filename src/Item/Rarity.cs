/*
 * Lists item rarities as CustomEnum values named in their display form, declared in order from
 * VeryCommon up to Eldritch.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Item
{
    /// <summary>
    /// An item's rarity.
    /// </summary>
    public class Rarity : CustomEnum<Rarity>
    {

        [StaticInitializer]
        public static readonly Rarity VERY_COMMON = new Rarity("VeryCommon");
        public static readonly Rarity COMMON = new Rarity("Common");
        public static readonly Rarity UNCOMMON = new Rarity("Uncommon");
        public static readonly Rarity RARE = new Rarity("Rare");
        public static readonly Rarity VERY_RARE = new Rarity("VeryRare");
        public static readonly Rarity ANCESTRAL = new Rarity("Ancestral");
        public static readonly Rarity ELDRITCH = new Rarity("Eldritch");
    
        // Number of rarities in the game.
        public static readonly Rarity SIZE = new Rarity(null);

        /// <summary>
        /// Only SIZE passes a null name; each of the seven named rarities passes its own.
        /// </summary>
        private Rarity(string name)
            : base(name)
        {
        }

    } // End of Rarity
}
