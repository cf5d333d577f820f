/*
 * Declares the RelationshipCanceled event with key names for the two actors and the relationship's
 * name and type. Its key strings match those of RelationshipFormed, so both events use the same
 * field names.
 */
using Assets.Code.Analytics.PlayFab;
using Assets.Code.Utils.Serialization;
using PlayFab.ClientModels;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsRelationshipCanceledEvent : AnalyticsTitleEvent
    {
        public const string ACTOR1_ID = "Actor1ID";
        public const string ACTOR2_ID = "Actor2ID";
        public const string RELATIONSHIP_NAME_ID = "RelationshipName";
        public const string RELATIONSHIP_TYPE_ID = "RelationshipType";

        public AnalyticsRelationshipCanceledEvent() : base("RelationshipCanceled")
        {
        }
    }
}
