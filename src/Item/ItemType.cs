using Assets.Code.Loot;
using Assets.Code.Source;
using Assets.Code.Utils;

namespace Assets.Code.Item
{
    /// <summary>
    /// An implementation of custom enums for item types.
    /// </summary>
    public class ItemType : CustomEnum<ItemType>
    {
        /// <summary>
        /// Names are lower-cased like the material types, so CURRENCY is keyed as "currency".
        /// </summary>
        [Utils.Attributes.StaticInitializer]
        public static readonly ItemType CURRENCY = new ItemType("CURRENCY".ToLowerInvariant(), SourceType.INVENTORY, LootItemTypeAudioStrings.CURRENCY);
        public static readonly ItemType REST = new ItemType("REST".ToLowerInvariant(), SourceType.REST_ITEM, LootItemTypeAudioStrings.CONSUMABLE);
        public static readonly ItemType COMBAT = new ItemType("COMBAT".ToLowerInvariant(), SourceType.COMBAT, LootItemTypeAudioStrings.CONSUMABLE);
        /// <summary>
        /// An empty loot audio id marks types that have no loot audio category.
        /// </summary>
        public static readonly ItemType TRINKET = new ItemType("TRINKET".ToLowerInvariant(), SourceType.TRINKET, string.Empty);
        /// <summary>
        /// Stagecoach upgrades go to the general stagecoach source, the same source as the GENERAL
        /// slot type.
        /// </summary>
        public static readonly ItemType STAGE_COACH_UPGRADE = new ItemType("STAGE_COACH_UPGRADE".ToLowerInvariant(), SourceType.STAGE_COACH_GENERAL, string.Empty);
        public static readonly ItemType MEMORY = new ItemType("MEMORY".ToLowerInvariant(), SourceType.MEMORY, string.Empty);

        /// <summary>
        /// The SourceType of this item. Used for determining what inventory the item goes to.
        /// </summary>
        public readonly SourceType m_sourceType;

        /// <summary>
        /// What type of itme audio to play for any item of this type (corresponds to FMOD parameter).
        /// </summary>
        public readonly string m_lootAudioId;

        private ItemType(string name, SourceType sourceType, string lootAudioId)
            : base(name)
        {
            this.m_sourceType = sourceType;
            this.m_lootAudioId = lootAudioId;
        }

    } // End of ItemType
}
