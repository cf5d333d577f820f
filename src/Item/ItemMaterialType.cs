/*
 * Defines a closed set of item material values built on CustomEnum, each keyed by its field name
 * in lower case, so GOLD is registered as "gold". Every value also carries an optional SFX
 * override string and a flag saying whether it has its own take-all sound. Only the last five
 * values set an override, and only QUEST_CRUSADER sets the flag. Because the constructor is
 * private, no values exist beyond the static fields listed here.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Item
{
    /// <summary>
    /// The type of material a given item is composed of.
    /// </summary>
    public class ItemMaterialType : CustomEnum<ItemMaterialType>
    {
        /// <summary>
        /// StaticInitializer sits on the first field only. The remaining values are plain static
        /// readonly fields, created in declaration order when the class is initialised, and each
        /// passes its name to the CustomEnum base.
        /// </summary>
        [StaticInitializer]
        public static readonly ItemMaterialType NONE = new ItemMaterialType(nameof(NONE).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType GOLD = new ItemMaterialType(nameof(GOLD).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType BOOKS = new ItemMaterialType(nameof(BOOKS).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType SPOONS = new ItemMaterialType(nameof(SPOONS).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType MEDALS = new ItemMaterialType(nameof(MEDALS).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType DIRT = new ItemMaterialType(nameof(DIRT).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType STARFISH = new ItemMaterialType(nameof(STARFISH).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType FOOD = new ItemMaterialType(nameof(FOOD).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType HERO_POINTS = new ItemMaterialType(nameof(HERO_POINTS).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType LIQUID = new ItemMaterialType(nameof(LIQUID).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType POWDER = new ItemMaterialType(nameof(POWDER).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType MECHANICAL = new ItemMaterialType(nameof(MECHANICAL).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType BOMBS = new ItemMaterialType(nameof(BOMBS).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType SOFT = new ItemMaterialType(nameof(SOFT).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType HARD = new ItemMaterialType(nameof(HARD).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType ORGANIC = new ItemMaterialType(nameof(ORGANIC).ToLowerInvariant(), null, false);
        public static readonly ItemMaterialType METAL = new ItemMaterialType(nameof(METAL).ToLowerInvariant(), null, false);
        /// <summary>
        /// From here on, the override string differs from the name. For example, STAGECOACH_UPGRADE
        /// is keyed "stagecoach_upgrade" but its override is "sc", so code that matches on the
        /// override must not use the enum name.
        /// </summary>
        public static readonly ItemMaterialType TROPHY = new ItemMaterialType(nameof(TROPHY).ToLowerInvariant(), "trophy", false);
        public static readonly ItemMaterialType TRINKET = new ItemMaterialType(nameof(TRINKET).ToLowerInvariant(), "trinket", false);
        public static readonly ItemMaterialType STAGECOACH_UPGRADE = new ItemMaterialType(nameof(STAGECOACH_UPGRADE).ToLowerInvariant(), "sc", false);
        public static readonly ItemMaterialType PET = new ItemMaterialType(nameof(PET).ToLowerInvariant(), "pet", false);
        public static readonly ItemMaterialType QUEST_CRUSADER = new ItemMaterialType(nameof(QUEST_CRUSADER).ToLowerInvariant(), "crusader", true);

        /// <summary>
        /// Optional SFX file override.
        /// </summary>
        public readonly string m_sfxOverride;

        /// <summary>
        /// Whether this material type has its own inn take-all SFX.
        /// </summary>
        public readonly bool m_hasInnTakeAllSfx;

        /// <summary>
        /// The constructor is private so that the static fields above stay the full set. The name
        /// goes to CustomEnum, and a null sfxOverride means there is no override.
        /// </summary>
        private ItemMaterialType(string name, string sfxOverride, bool hasInnTakeAllSfx)
            : base(name)
        {
            this.m_sfxOverride = sfxOverride;
            this.m_hasInnTakeAllSfx = hasInnTakeAllSfx;
        }

    } // End of ItemMaterialType
}
