/*
 * Wraps an ItemMaterialType for serialized fields, defaulting to NONE, and converts implicitly
 * from a plain value so one can be assigned directly.
 */
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Item
{
    [System.Serializable]
    public class SelectionItemMaterialType : SelectionCustomEnum<ItemMaterialType>
    {
        public SelectionItemMaterialType() : base(ItemMaterialType.NONE) { }

        public SelectionItemMaterialType(ItemMaterialType materialType) : base(materialType) { }

        public static implicit operator SelectionItemMaterialType(ItemMaterialType type)
        {
            return new SelectionItemMaterialType(type);
        }
    }
}
