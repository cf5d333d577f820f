/*
 * A serializable wrapper for ItemType whose parameterless default is CURRENCY rather than a none
 * value; a bare ItemType converts implicitly into a new wrapper.
 */
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Item
{
    [System.Serializable]
    public class SelectionItemType : SelectionCustomEnum<ItemType>
    {
        public SelectionItemType() : base(ItemType.CURRENCY) { }

        public SelectionItemType(ItemType itemType) : base(itemType) { }

        public static implicit operator SelectionItemType(ItemType itemType)
        {
            return new SelectionItemType(itemType);
        }
    }
}
