/*
 * Declares the ProfileCreated event; among the events shown, it is the only one that sets the base
 * cacheable flag.
 */
namespace Assets.Code.Analytics.Events
{
    public class AnalyticsProfileCreatedEvent : AnalyticsTitleEvent
    {
        public const string CREATED_PROFILE_ID = "CreatedProfileID";

        public AnalyticsProfileCreatedEvent() : base("ProfileCreated")
        {
            m_isCacheable = true;
        }
    }
}
