using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    /// <summary>
    /// Event for when an item gets discarded from an inventory. Note that this doesn't signal removal from inventory.
    /// </summary>
    public class EventItemDiscarded : EventBase
    {
        /// <summary>
        /// The item that was discarded.
        /// </summary>
        public readonly IReadOnlyItemInstance m_item;

        /// <summary>
        /// Whether this should be reported to analytics.
        /// </summary>
        public readonly bool m_isAnalyticsValid;

        /// <summary>
        /// Listeners must not treat this as the item having left the inventory.
        /// </summary>
        private EventItemDiscarded(IReadOnlyItemInstance item, bool isAnalyticsValid)
        {
            m_item = item;
            m_isAnalyticsValid = isAnalyticsValid;
        }

        public static void Trigger(IReadOnlyItemInstance item, bool isAnalyticsValid = true)
        {
            var evnt = new EventItemDiscarded(item, isAnalyticsValid);
            EventManager.TriggerEvent(evnt);
        }
    }
}
