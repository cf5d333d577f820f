/*
 * Declares the HeroDeath event, with no fields or behaviour of its own.
 */
namespace Assets.Code.Analytics.Events
{
    public class AnalyticsHeroDeathEvent : AnalyticsTitleEvent
    {
        public AnalyticsHeroDeathEvent() : base("HeroDeath")
        {
        }
    }
}
