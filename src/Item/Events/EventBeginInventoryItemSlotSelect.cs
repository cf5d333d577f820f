using Assets.Code.Events;
using Assets.Code.UI.Items;

namespace Assets.Code.Item.Events
{
    /// <summary>
    /// Raised when the player starts choosing a slot to swap an inventory item into.
    /// </summary>
    public class EventBeginInventoryItemSlotSelect : EventBase
    {
        /// <summary>
        /// Item type being swapped.
        /// </summary>
        public readonly ItemType m_itemType;

        /// <summary>
        /// Location being swpaed into.
        /// </summary>
        public readonly PlayerInventoryItemBhv m_inventoryItem;

        /// <summary>
        /// If we perform a swap, only move one to move. this is for equipment only
        /// </summary>
        public readonly bool m_takeOne;

        private EventBeginInventoryItemSlotSelect(ItemType itemType, PlayerInventoryItemBhv inventoryItem, bool takeOne)
        {
            this.m_itemType = itemType;
            this.m_inventoryItem = inventoryItem;
            this.m_takeOne = takeOne;
        }

        /// <summary>
        /// takeOne defaults to false, so the whole stack moves unless the caller asks otherwise.
        /// </summary>
        public static void Trigger(ItemType itemType, PlayerInventoryItemBhv inventoryItem, bool takeOne = false)
        {
            var evnt = new EventBeginInventoryItemSlotSelect(itemType, inventoryItem, takeOne);
            EventManager.TriggerEvent(evnt);
        }
    }

}
