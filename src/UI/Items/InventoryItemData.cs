/*
 * Binds a draggable item element to its container and its fixed slot index within that container.
 */
using Assets.Code.UI.Dragging;

namespace Assets.Code.UI.Items
{
    public class InventoryItemData : DragElementData
    {
        public InventoryItemContainerBhv m_itemContainer;
        public readonly int m_itemIndex;

        public InventoryItemData(InventoryItemContainerBhv itemContainer, int itemIndex)
        {
            m_itemContainer = itemContainer;
            m_itemIndex = itemIndex;
        }
    }
}
