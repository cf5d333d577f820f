/*
 * Analytics title event named BiomeStart that adds no body data of its own.
 */
namespace Assets.Code.Analytics.Events
{
    public class AnalyticsBiomeStartEvent : AnalyticsTitleEvent
    {
        public AnalyticsBiomeStartEvent() : base("BiomeStart")
        {
        }
    }
}
