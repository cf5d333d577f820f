namespace Assets.Code.Analytics.Events
{
    /// <summary>
    /// This event is for tracking when the party has reached a node.
    /// </summary>
    public class AnalyticsNodeReachedEvent : AnalyticsTitleEvent
    {
        public const string HERO_UPGRADE_POINTS = "HeroUpgradePoints";
        public const string ACT_OUTS = "ActOuts";
        public const string AFFINITY_EFFECTS = "AffinityEffects";
        public const string AFFINITY_TICKS = "AffinityTicks";
        public const string DISCARDED_INVENTORY = "DiscardedInventory";
        public const string ADDED_INVENTORY = "AddedInventory";

        /// <summary>
        /// Node reached event. Its constants are the keys for the event data entries gathered at a
        /// node.
        /// </summary>
        public AnalyticsNodeReachedEvent() : base("NodeReached")
        {

        }
    }
}
