/*
 * Declares the InventoryAdd event with key names for the items added and the reason they were
 * added.
 */
namespace Assets.Code.Analytics.Events
{
    public class AnalyticsInventoryAddEvent : AnalyticsTitleEvent
    {
        public const string ADDED_ITEMS = "AddedItems";
        public const string ADD_REASON = "AddReason";
        public AnalyticsInventoryAddEvent() : base("InventoryAdd")
        {
        }
    }
}
