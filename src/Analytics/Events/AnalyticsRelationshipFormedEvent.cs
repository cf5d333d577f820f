/*
 * Declares the RelationshipFormed event with key names for the two actors, the relationship's name
 * and type, and, for each actor, a modified skill id and a skill modifier id.
 */
using Assets.Code.Analytics.PlayFab;
using Assets.Code.Utils.Serialization;
using PlayFab.ClientModels;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsRelationshipFormedEvent : AnalyticsTitleEvent
    {
        /// <summary>
        /// Keys pair up by number: each actor's modified skill and skill modifier keys use the same
        /// digit as that actor's id key.
        /// </summary>
        public const string ACTOR1_ID = "Actor1ID";
        public const string ACTOR2_ID = "Actor2ID";
        public const string ACTOR1_MODIFIED_SKILL_ID = "Actor1ModifiedSkillID";
        public const string ACTOR2_MODIFIED_SKILL_ID = "Actor2ModifiedSkillID";
        public const string ACTOR1_SKILL_MODIFIER_ID = "Actor1SkillModifierID";
        public const string ACTOR2_SKILL_MODIFIER_ID = "Actor2SkillModifierID";
        public const string RELATIONSHIP_NAME_ID = "RelationshipName";
        public const string RELATIONSHIP_TYPE_ID = "RelationshipType";

        public AnalyticsRelationshipFormedEvent() : base("RelationshipFormed")
        {
        }
    }
}
