namespace Assets.Code.Analytics.Events
{
    /// <summary>
    /// This event is for tracking when a special node card has occurred.
    /// </summary>
    public class AnalyticsActOutEvent : AnalyticsTitleEvent
    {
        public const string ACT_OUT_ID = "ActOutID";

        /// <summary>
        /// Event named "ActOut". ACT_OUT_ID is a key for its event data.
        /// </summary>
        public AnalyticsActOutEvent() : base("ActOut")
        {
        }
    }
}
