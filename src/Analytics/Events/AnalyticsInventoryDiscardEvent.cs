/*
 * Declares the InventoryDiscard event and the key names under which the discarded item's id and
 * quantity are stored.
 */
namespace Assets.Code.Analytics.Events
{
    public class AnalyticsInventoryDiscardEvent : AnalyticsTitleEvent
    {
        public const string DISCARDED_ITEM_ID = "DiscardedItemID";
        public const string DISCARDED_ITEM_QTY = "DiscardedItemQty";

        public AnalyticsInventoryDiscardEvent() : base("InventoryDiscard")
        {
        }
    }
}
