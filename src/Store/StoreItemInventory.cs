/*
 * A store's inventory: an ItemInventory built with null item and slot types, 0, and fixed flags.
 */
using Assets.Code.Item;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Store
{
    public class StoreItemInventory : ItemInventory
    {
        public StoreItemInventory() : base((ItemType)null, (ItemSlotType)null, 0, true, true, true, false)
        {
            
        }
    }
}
