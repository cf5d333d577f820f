using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    /// <summary>
    /// Raised when an item is unlocked on a table, carrying the candle cost to deduct.
    /// </summary>
    public class EventItemUnlocked : EventBase
    {
        /// <summary>
        /// The id of the item that got unlocked.
        /// </summary>
        public readonly string m_unlockedItemId;

        /// <summary>
        /// The Id of the table the item got unlocked on. 
        /// </summary>
        public readonly string m_unlockedItemTableId;

        /// <summary>
        /// The amount of candles to subtract from the player's candle count once the item was bought.
        /// </summary>
        public readonly int m_candleCost;

        /// <summary>
        /// The cost is passed as given; nothing here checks that it is non-negative.
        /// </summary>
        private EventItemUnlocked(string itemId, string tableId, int candleCost)
        {
            this.m_unlockedItemId = itemId;
            this.m_unlockedItemTableId = tableId;
            this.m_candleCost = candleCost;
        }

        public static void Trigger(string itemId, string tableId, int candleCost)
        {
            var evnt = new EventItemUnlocked(itemId, tableId, candleCost);
            EventManager.TriggerEvent(evnt);
        }
    }
}
