/*
 * Trigger dispatches a new query with m_SelectedItem set to null and returns it afterwards, so the
 * caller reads whatever a listener stored there, or null if none did.
 */
using Assets.Code.Events;
using Assets.Code.UI.Items;

namespace Assets.Code.Item.Events
{
    public class QueryPlayerSelectedItem : QueryBase
    {
        public PlayerInventoryItemBhv m_SelectedItem;

        private QueryPlayerSelectedItem() : base()
        {
            m_SelectedItem = null;
        }

        public static QueryPlayerSelectedItem Trigger()
        {
            QueryPlayerSelectedItem evt = new QueryPlayerSelectedItem();
            EventManager.TriggerEvent<QueryPlayerSelectedItem>(evt);
            return evt;
        }
    }
}
