/*
 * A serializable wrapper around an ItemSlotType that defaults to NONE and converts implicitly from
 * a bare slot type by building a new wrapper.
 */
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Item
{
    [System.Serializable]
    public class SelectionItemSlotType : SelectionCustomEnum<ItemSlotType>
    {
        public SelectionItemSlotType() : base(ItemSlotType.NONE) { }

        public SelectionItemSlotType(ItemSlotType slotType) : base(slotType) { }

        public static implicit operator SelectionItemSlotType(ItemSlotType type)
        {
            return new SelectionItemSlotType(type);
        }
    }
}
