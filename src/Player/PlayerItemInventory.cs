/*
 * Holds the player's run inventory, with size, max-quantity and capacity behavior taken from the
 * inventory rules. Setup runs in two steps. InitPreLoad adds starting gold and any starting items
 * named in a text-based editor preference. InitPostLoad refreshes slots and subscribes to profile,
 * inventory, inn, node and battle events, and Destroy removes those subscriptions. The handlers
 * refresh slot counts or advance item durations at matching points in the run, and the class also
 * reports gold, new items and trinket availability and refreshes stack quantities across the
 * party.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Combat.Events;
using Assets.Code.Duration;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Trinket;
using Assets.Code.Unlock;
using Assets.Code.Utils;

namespace Assets.Code.Player
{
    public class PlayerItemInventory : ItemInventory
    {
        /// <summary>
        /// Every capacity setting is read from InventoryRules at construction, so the rules must
        /// already be loaded when the inventory is created.
        /// </summary>
        public PlayerItemInventory()
            : base(null,
                null,
                RulesManager.GetRules<InventoryRules>().m_defaultSize,
                RunStatType.PLAYER_INVENTORY_MAX_SLOTS,
                null,
                RulesManager.GetRules<InventoryRules>().m_playerInventoryIgnoresMaxQty,
                RulesManager.GetRules<InventoryRules>().m_playerInventoryExpandsCapacity,
                true,
                true)
        {
        }

        #region Init Methods

        public void InitPreLoad()
        {
            bool isInnItem = false;
            // Gold is added as an ordinary item with isInnItem false, which is why GetGoldQty can
            // simply read this item's quantity.
            AddItems(RulesManager.GetRules<InventoryRules>().GOLD, RulesManager.GetRules<InventoryRules>().m_startingGold, isInnItem);


            // An empty preference means no starting items. Otherwise each entry is an item
            // definition ID, and each valid one is added at its calculated max quantity through
            // the overflow-aware add.
            if (TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.STARTING_ITEMS) != "")
            {
                string[] items = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.STARTING_ITEMS);
                foreach (string itemDefDataId in items)
                {
                    ItemDefinition itemDef = SingletonMonoBehaviour<Library.Library<string, ItemDefinition>>.Instance.GetLibraryElement(itemDefDataId);
                    // Unknown IDs are logged and skipped, so one bad entry does not stop the
                    // remaining items from being added.
                    if (itemDef != null)
                        AddItemsWithOverflow(itemDef, SingletonMonoBehaviour<RunBhv>.Instance.GetItemCalculatedMaxQty(itemDef), isInnItem);
                    else
                        UnityEngine.Debug.LogError("starting_items has invalid item: " + itemDefDataId);
                }
            }
        }

        public void InitPostLoad()
        {
            // Slots are refreshed once loaded data is in place, and only then are listeners
            // attached; Destroy must be called later to detach them.
            RefreshSlots(true);
            AddEventListeners();
        }

        public void Destroy()
        {
            RemoveEventListeners();
        }

        #endregion

        #region Event Listeners

        private void AddEventListeners()
        {
            // Each listener added here has a matching removal in RemoveEventListeners, so the two
            // lists must be kept in step.
            EventManager.AddListener<EventProfileUnlock>(HandleEventProfileUnlocked, false, 0);
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, false, 0);
            EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged, false, 0);
            EventManager.AddListener<EventReachedNode>(HandleEventReachedNode, false, 0);
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult, false, 0);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventProfileUnlock>(HandleEventProfileUnlocked);
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);
            EventManager.RemoveListener<EventReachedNode>(HandleEventReachedNode);
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
        }

        #endregion

        #region Handle Events

        private void HandleEventProfileUnlocked(EventProfileUnlock profileUnlockEvent)
        {
            // Only unlocks flagged to save or refresh cause a slot refresh; the rest are ignored.
            if (profileUnlockEvent.m_ShouldSaveOrRefresh)
                RefreshSlots(true);
        }

        private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange inventoryItemQtyChangeEvent)
        {
            // Quantity changes to items without run-data stats leave the slots alone.
            if (inventoryItemQtyChangeEvent.m_itemDef.GetRunDataStats() != null)
                RefreshSlots(false);
        }

        private void HandleEventInnStateChanged(EventInnStateChanged innStateChangedEvent)
        {
            // Only the START and END inn states advance durations; any other state does nothing.
            switch (innStateChangedEvent.m_ToInnState)
            {
                case InnState.START:
                    UpdateDuration(DurationType.INN_START);
                    break;
                case InnState.END:
                    UpdateDuration(DurationType.INN_END);
                    break;
            }
        }


        private void HandleEventReachedNode(EventReachedNode reachedNodeEvent)
        {
            UpdateDuration(DurationType.NODE);
        }

        private void HandleEventBattleResult(EventBattleResult battleResultEvent)
        {
            UpdateDuration(DurationType.COMBAT_END);
        }

        #endregion

        public int GetGoldQty()
        {
            return GetItemQty(RulesManager.GetRules<InventoryRules>().GOLD);
        }

        /// <summary>
        /// The answer depends on how many trinket slots the actor has filled. With none, any
        /// equippable inventory item counts. With one, an equippable item must also differ in
        /// definition from the equipped one. With two or more, the answer is false. For example, an
        /// actor wearing A with A and B both equippable in the inventory gives true, while having
        /// only A gives false.
        /// </summary>
        public bool HasEquippableTrinketsForActor(ActorInstance actor)
        {
            ItemInventory trinketInventory = actor.GetTrinketInventory();
            // The same inventory is used through two types: the base type for slot counts and
            // equipped items, and the trinket type for equip checks.
            TrinketItemInventory actorTrinketInventory = trinketInventory as TrinketItemInventory;
            int trinketCount = trinketInventory.GetNumberOfFilledSlots();

            IReadOnlyList<IReadOnlyItemInstance> validItems = GetValidItems();
            switch (trinketCount)
            {
                case 0:
                    foreach (IReadOnlyItemInstance item in validItems)
                    {
                        if (actorTrinketInventory.GetCanEquip(item.GetItemDefinition(), true, checkConditions: true))
                            return true;
                    }
                    return false;
                case 1:
                    IReadOnlyList<IReadOnlyItemInstance> itemsEquipped = trinketInventory.GetValidItems();
                    foreach (IReadOnlyItemInstance item in validItems)
                    {
                        if (actorTrinketInventory.GetCanEquip(item.GetItemDefinition(), true, checkConditions: true))
                        {
                            foreach (IReadOnlyItemInstance itemEquipped in itemsEquipped)
                            {
                                if (item.GetItemDefinition() != itemEquipped.GetItemDefinition())
                                    return true;
                            }
                        }
                    }
                    return false;
                case 2:
                    return false;
            }
            return false;
        }

        //Refresh Item StackQtys and sort any empty item instances out from non-empty item instances 
        //refreshes inventory & party member inventories 
        public List<ItemInstance> RefreshItemStackQtys()
        {
            // Starts with this inventory's recalculated instances, then appends each party actor's
            // combat-skill inventory results before condensing.
            List<ItemInstance> calcedInstances = RefreshStackQtys();

            foreach (ActorInstance actorInst in SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetPartyActors())
            {
                List<ItemInstance> actorInstances = actorInst.GetCombatSkillInventory().RefreshStackQtys();
                if (actorInstances.Count > 0)
                    calcedInstances.AddRange(actorInstances);
            }

            // Condensing runs once on the combined list, so instances gathered from different
            // inventories are processed together.
            ItemUtils.Condense(calcedInstances, false, true);

            return calcedInstances;
        }

        public bool HasNewItems()
        {
            // Returns on the first new item found; an empty inventory gives false.
            IReadOnlyList<IReadOnlyItemInstance> validItems = GetValidItems();

            foreach (IReadOnlyItemInstance item in validItems)
            {
                if (item.IsNew())
                    return true;
            }
            return false;
        }
    }
}
