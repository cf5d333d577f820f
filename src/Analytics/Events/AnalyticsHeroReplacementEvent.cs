/*
 * Declares the HeroReplacement event, with no fields or behaviour of its own.
 */
namespace Assets.Code.Analytics.Events
{
    public class AnalyticsHeroReplacementEvent : AnalyticsTitleEvent
    {
        public AnalyticsHeroReplacementEvent() : base("HeroReplacement")
        {
        }
    }
}
