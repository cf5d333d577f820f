namespace Assets.Code.Analytics.Events
{
    /// <summary>
    /// This event is for tracking what characters players have selected for their party.
    /// </summary>
    public class AnalyticsPartyChosenEvent : AnalyticsTitleEvent
    {
        /// <summary>
        /// Event named "PartyChosen". It declares no fields of its own.
        /// </summary>
        public AnalyticsPartyChosenEvent() : base("PartyChosen")
        {
        }
    }
}
