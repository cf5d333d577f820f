/*
 * Carries whether a drag takes a single item from a stack.
 */
namespace Assets.Code.UI.Items
{
    public class InventoryItemDragModifier
    {
        public readonly bool m_takeOne;

        public InventoryItemDragModifier(bool takeOne)
        {
            m_takeOne = takeOne;
        }
    }
}
