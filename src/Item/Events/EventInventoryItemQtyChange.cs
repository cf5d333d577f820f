/*
 * Reports a quantity change for one item definition in one inventory by carrying the before and
 * after counts. Trigger creates the readonly event and dispatches it through EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventInventoryItemQtyChange : EventBase
    {
        public readonly ItemInventory m_inventory;
        public readonly ItemDefinition m_itemDef;
        public readonly int m_prevQty;
        public readonly int m_newQty;
        /// <summary>
        /// Both flags are derived from the two counts: going from 2 to 5 is an add, 5 to 2 is a
        /// remove, and equal counts make both false.
        /// </summary>
        public bool IsAdd { get { return m_newQty > m_prevQty; } }
        public bool IsRemove { get { return m_newQty < m_prevQty; } }

        private EventInventoryItemQtyChange(ItemInventory inventory, ItemDefinition item, int prevQty, int newQty)
        {
            this.m_inventory = inventory;
            this.m_itemDef = item;
            this.m_prevQty = prevQty;
            this.m_newQty = newQty;
        }

        public static void Trigger(ItemInventory inventory, ItemDefinition item, int prevQty, int newQty)
        {
            var evnt = new EventInventoryItemQtyChange(inventory, item, prevQty, newQty);
            EventManager.TriggerEvent(evnt);
        }
    }
}
