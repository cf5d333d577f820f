/*
 * Declares the AffinityEffect event and the public key names for its leaning change, source type
 * and game mode, usable as entry names in AddBodyData.
 */
using Assets.Code.Analytics.PlayFab;
using Assets.Code.Utils.Serialization;
using PlayFab.ClientModels;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsAffinityEffectEvent : AnalyticsTitleEvent
    {
        public const string LEANING_CHANGE_ID = "LeaningChange";
        public const string SOURCE_TYPE_ID = "SourceType";
        public const string GAME_MODE_NAME = "GameMode";

        public AnalyticsAffinityEffectEvent() : base("AffinityEffect")
        {
        }
    }
}
