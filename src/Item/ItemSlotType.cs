using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Item
{
    /// <summary>
    /// Defines an item's equippable type in the stagecoach.
    /// </summary>
    public class ItemSlotType : CustomEnum<ItemSlotType>
    {

        /// <summary>
        /// Names here are written out in mixed case, not lowered, so lookups by name must match
        /// "None", "General" and so on exactly.
        /// </summary>
        [StaticInitializer]
        public static readonly ItemSlotType NONE = new ItemSlotType("None", null, false);
        /// <summary>
        /// Each equippable slot maps to the stagecoach inventory source it equips into; NONE has no
        /// source.
        /// </summary>
        public static readonly ItemSlotType GENERAL = new ItemSlotType("General", SourceType.STAGE_COACH_GENERAL, false);
        public static readonly ItemSlotType TROPHY = new ItemSlotType("Trophy", SourceType.STAGE_COACH_TROPHY, false);
        /// <summary>
        /// Only PET and FLAME unequip and remove their items when the slot stops being valid.
        /// </summary>
        public static readonly ItemSlotType PET = new ItemSlotType("Pet", SourceType.STAGE_COACH_PET, true);
        public static readonly ItemSlotType FLAME = new ItemSlotType("Flame", SourceType.STAGE_COACH_FLAME, true);

        /// <summary>
        /// Item Source Type of this item, which is the inventory source that this item equips to.
        /// </summary>
        public readonly SourceType m_SourceType;

        /// <summary>
        /// Whether to unequip and remove item when the slot type becomes invalid. (Example: Character is removed, or a second pet unlocked)
        /// </summary>
        public readonly bool m_DoesUnequipInvalidRemoveItems;

        private ItemSlotType(string name, SourceType sourceType, bool doesUnequipInvalidRemoveItems)
            : base(name)
        {
            this.m_SourceType = sourceType;
            this.m_DoesUnequipInvalidRemoveItems = doesUnequipInvalidRemoveItems;
        }
    };
}
