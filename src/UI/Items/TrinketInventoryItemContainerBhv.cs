/*
 * Configures a container for a hero's trinket slots: it takes input focus from the character
 * sheet, sizes itself from HeroRules' trinket slot count and limits its item type to trinkets.
 * TrinketInventoryItemContainerData passes its arguments straight to the base data.
 */
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Items
{
    public class TrinketInventoryItemContainerData : InventoryItemContainerData
    {
        public TrinketInventoryItemContainerData(ItemInventory inventory, bool shrinkToFit,
           InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate)
            : base(inventory, shrinkToFit, interactivityPredicate)
        {
        }
    }

    public class TrinketInventoryItemContainerBhv : InventoryItemContainerBhv
    {
        protected override bool HasFocus
        {
            get { return InputSystemBhv.Instance.Focus == InputSystemBhv.InputFocus.CHARACTER_SHEET; }
        }

        public override int? DefaultSize
        {
            // The slot count comes from HeroRules rather than InventoryRules, unlike the player
            // container.
            get { return RulesManager.GetRules<HeroRules>().m_TrinketNumberOfSlots; }
        }

        protected override ItemType ItemType
        {
            get { return ItemType.TRINKET; }
        }
    }
}
