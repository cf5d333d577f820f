/*
 * Trinket slot inventory for one actor, with slot count and unlocks taken from HeroRules. After
 * each item change, equipped trinkets whose actor conditions no longer hold are removed, and,
 * outside PopAllItemsInto, given back to the player inventory. The equipped set is then
 * recomputed: a tag counted as many times as GetNumberOfTotalSlots returns selects the
 * TrinketSetDefinition keyed by that tag, and its data container is attached beneath this
 * inventory's own container.
 */
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Trinket
{
    public class TrinketItemInventory : DataItemInventory
    {
        private ActorInstance m_Actor;
        /// <summary>
        /// Child of the inventory's container holding only the active set's data, so clearing it
        /// drops the set bonus without touching the equipped trinkets' data.
        /// </summary>
        private DataContainer m_TrinketSetDataContainer;
        private TrinketSetDefinition m_CurrentTrinketSetDefinition;

        /// <summary>
        /// True except during PopAllItemsInto, when popped items already go to the caller's list
        /// and must not also be added to the player inventory.
        /// </summary>
        private bool m_SendInvalidTrinketsToPlayerInventory;

        public TrinketItemInventory(ActorInstance actor) : base(ItemType.TRINKET, null, RulesManager.GetRules<HeroRules>().m_TrinketNumberOfSlots, null, RulesManager.GetRules<HeroRules>().TrinketSlotUnlocks, false, false, true, SourceType.TRINKET, false)
        {
            m_Actor = actor;
            m_TrinketSetDataContainer = new DataContainer(SourceType.TRINKET);
            GetDataContainerRef().AddChild(m_TrinketSetDataContainer);

            m_SendInvalidTrinketsToPlayerInventory = true;
        }

        public override void PopAllItemsInto(List<ItemInstance> returnItems)
        {
            m_SendInvalidTrinketsToPlayerInventory = false;
            base.PopAllItemsInto(returnItems);
            m_SendInvalidTrinketsToPlayerInventory = true;
        }

        public TrinketSetDefinition CurrentTrinketSetDefinition { get { return m_CurrentTrinketSetDefinition; } }

        protected override void OnItemsChange()
        {
            base.OnItemsChange();
            // Check the validity of the trinkets you have equipped
            foreach (IReadOnlyItemInstance item in GetValidItems())
            {
                // Inventory checks are skipped here, because an equipped item already has a
                // quantity above zero and would fail them; only the actor's item conditions are
                // tested.
                if (item != null && !GetCanEquip(item.GetItemDefinition(), false, true))
                {
                    // Add them to the player inventory if they do not belong here
                    if (m_SendInvalidTrinketsToPlayerInventory && RunBhv.Instance.PlayerInventory != null)
                    {
                        RunBhv.Instance.PlayerInventory.AddItemsWithOverflow(item.GetItemDefinition(), item.GetQty(), false);
                    }

                    // Remove them from your trinketslots
                    RemoveItem(item.GetItemDefinition(), item.GetQty());
                }
            }

            UpdateTrinketSet();
        }

        /// <summary>
        /// Each enabled check narrows the result with &amp;=, so all of them must pass; with
        /// checkInventory the item must be a trinket not already held, which rejects duplicates.
        /// </summary>
        public bool GetCanEquip(ItemDefinition itemDefinition, bool checkInventory = true, bool checkConditions = true)
        {
            bool canEquip = true;
            if (checkInventory)
            {
                // Only allow to equip if trinket is a trinket and not already equipped
                canEquip &= itemDefinition.m_type == ItemType.TRINKET;
                canEquip &= GetItemQty(itemDefinition) == 0;
            }

            if (checkConditions)
            {
                // Only allow to equip if actor conditions are met
                canEquip &= m_Actor.GetIsItemConditionsMet(itemDefinition);
            }
            return canEquip;
        }

        private void UpdateTrinketSet()
        {
            // Cleared first so a previous set bonus is removed even when no set matches now.
            m_TrinketSetDataContainer.Clear();
            m_CurrentTrinketSetDefinition = null;
            Dictionary<string, int> tagCounts = new Dictionary<string, int>();
            foreach(IReadOnlyItemInstance item in GetValidItems())
            {
                if (item == null)
                {
                    continue;
                }

                ItemDefinition itemDef = item.GetItemDefinition();
                if (itemDef == null)
                {
                    continue;
                }

                foreach (var tag in itemDef.m_tags)
                {
                    tagCounts.Increment(tag, 1);
                }
            }

            int numSlots = GetNumberOfTotalSlots();
            foreach (var pair in tagCounts)
            {
                // Example: with 3 slots and three trinkets tagged "s", the count 3 equals 3 and
                // set "s" is looked up; two such trinkets select nothing. Only the first matching
                // tag with a set is used.
                if (pair.Value == numSlots)
                {
                    TrinketSetDefinition set = SingletonMonoBehaviour<Library<string, TrinketSetDefinition>>.Instance.GetLibraryElement(pair.Key);
                    if (set != null)
                    {
                        m_TrinketSetDataContainer.AddChild(set.DataContainer);
                        m_CurrentTrinketSetDefinition = set;
                        return; // We are done finding the matching set
                    }
                }
            }
        }
    }
}
