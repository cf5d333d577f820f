/*
 * Announces that the given slot indices of an inventory changed, but only after Trigger has
 * checked its input. A null inventory, or a null or empty index array, logs a UI-tagged warning
 * and fires nothing.
 */
using Assets.Code.Events;
using Assets.Code.Utils;

namespace Assets.Code.Item.Events
{
    public class EventInventorySlotsChanged : EventBase
    {
        public readonly ItemInventory m_inventory;
        public readonly int[] m_itemIndices;
        /// <summary>
        /// The constructor always overwrites this true initialiser; the default that takes effect
        /// is the one on Trigger's parameter.
        /// </summary>
        public readonly bool m_checkToRemoveSlots = true;

        private EventInventorySlotsChanged(ItemInventory inventory, int[] itemIndices, bool checkToRemoveSlots)
        {
            this.m_inventory = inventory;
            this.m_itemIndices = itemIndices;
            this.m_checkToRemoveSlots = checkToRemoveSlots;
        }

        public static void Trigger(ItemInventory inventory, int[] itemIndices, bool checkToRemoveSlots = true)
        {
            if (inventory == null)
            {
                // A null index array is logged as an empty list, so string.Join is never handed
                // null.
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG,
                    $"Inventory cannot be null (item indices: {string.Join(",", itemIndices ?? new int[0])}).");
                return;
            }

            if (ArrayUtils.IsNullOrEmpty(itemIndices))
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG,
                    $"No item indices to fire {nameof(EventInventorySlotsChanged)} for.");
                return;
            }

            var evnt = new EventInventorySlotsChanged(inventory, itemIndices, checkToRemoveSlots);
            EventManager.TriggerEvent(evnt);
        }
    }
}
