/*
 * Container for the combat slot: it fixes the item type to COMBAT and its default size to 1. It
 * has focus only while input is on the character sheet. Populate must run first to store the
 * show-inventory callback from the data; until then ShowPlayerInventory does nothing.
 */
using System;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.UI.Items;

namespace Assets.Code.UI.Items
{
    public class CombatInventoryItemContainerBhv : InventoryItemContainerBhv
    {
        private Action m_showPlayerInventoryAction;

        protected override ItemType ItemType
        {
            get
            {
                return ItemType.COMBAT;
            }
        }

        public override int? DefaultSize
        {
            get
            {
                return 1;
            }
        }

        protected override bool HasFocus
        {
            get
            {
                return InputSystemBhv.Instance.Focus == InputSystemBhv.InputFocus.CHARACTER_SHEET;
            }
        }

        public override void Populate(UI.Dragging.DragElementContainerData data)
        {
            base.Populate(data);
            // Cast throws if the data is not CombatInventoryItemContainerData, so callers must
            // build that type.
            var combatData = (CombatInventoryItemContainerData)data;
            m_showPlayerInventoryAction = combatData.m_showPlayerInventoryAction;
        }

        public void ShowPlayerInventory()
        {
            m_showPlayerInventoryAction?.Invoke();
        }
    }
}
