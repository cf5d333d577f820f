/*
 * Mirrors an item inventory's contents into a DataContainer: every unit of an item held adds one
 * child entry taken from that item definition's data container, and every unit removed takes one
 * out. Quantity changes reported by the base inventory drive the updates. Loading from JSON
 * rebuilds the children from the loaded items. After either, the OnItemsChange hook runs so
 * subclasses can react.
 */
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Unlock;
using Assets.Code.UI;
using Assets.Code.Source;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Item
{
    public class DataItemInventory : ItemInventory
    {
        /// <summary>
        /// Marked DontSerializeToJson, so its children are rebuilt from the loaded item quantities
        /// in PostLoadFromJson rather than read back.
        /// </summary>
        [DontSerializeToJson] private DataContainer m_DataContainer;
        
        public DataItemInventory(ItemType equipItemType, ItemSlotType equipItemSlotType, int numberOfSlots, Run.RunStatType slotRunStatType, IReadOnlyList<UnlockDefinition> slotUnlocks, bool ignoresMaxQty, bool expands, bool sendsEvents, SourceType sourceType, bool acceptsOverflow = false)
            : base(equipItemType, equipItemSlotType, numberOfSlots, slotRunStatType, slotUnlocks, ignoresMaxQty, expands, sendsEvents, acceptsOverflow)
        {
            m_DataContainer = new DataContainer(sourceType);
        }

        /// <summary>
        /// Hands out the live container, so callers see every later add and remove made by quantity
        /// changes.
        /// </summary>
        public DataContainer GetDataContainerRef()
        {
            return m_DataContainer;
        }

        /// <summary>
        /// One child per unit: going from 2 to 5 adds three copies of the item's container, and
        /// going from 5 to 2 removes three; a null item changes nothing here but still fires
        /// OnItemsChange.
        /// </summary>
        protected override void OnItemQtyChange(ItemDefinition item, int prevQty, int newQty)
        {
            if(item != null)
            {
                if (prevQty < newQty)
                {
                    for(int qtyIndex = prevQty; qtyIndex < newQty; qtyIndex++)
	                {
                        m_DataContainer.AddChild(item.GetDataContainer());
	                }
                }
                else
                {
                    for (int qtyIndex = newQty; qtyIndex < prevQty; qtyIndex++)
                    {
                        m_DataContainer.RemoveChild(item.GetDataContainer());
                    }
                }
            }

            OnItemsChange();
        }

        public void PostCreate()
        {
        }

        public override void PostLoadFromJson()
        {
            base.PostLoadFromJson();

            foreach(IReadOnlyItemInstance itemInstance in GetValidItems())
            {
                if(itemInstance != null)
                {
                    ItemDefinition itemDefinition = itemInstance.GetItemDefinition();
                    if(itemDefinition != null)
                    {
                        for(int qtyIndex = 0; qtyIndex < itemInstance.GetQty(); qtyIndex++)
                        {
                            m_DataContainer.AddChild(itemDefinition.GetDataContainer());
                        }
                    }
                }
            }

            OnItemsChange();
        }

        protected virtual void OnItemsChange()
        {
        }
    }
}
