/*
 * Declares the InnStart event, with no fields or behaviour of its own.
 */
namespace Assets.Code.Analytics.Events
{
    public class AnalyticsInnStartEvent : AnalyticsTitleEvent
    {
        public AnalyticsInnStartEvent() : base("InnStart")
        {
        }
    }
}
