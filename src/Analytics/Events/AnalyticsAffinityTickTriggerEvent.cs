/*
 * Declares the AffinityTickTrigger event and the public key names for its trigger id, leaning
 * change, tick type and game mode, usable as entry names in AddBodyData.
 */
using Assets.Code.Analytics.PlayFab;
using Assets.Code.Utils.Serialization;
using PlayFab.ClientModels;
using System;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsAffinityTickTriggerEvent : AnalyticsTitleEvent
    {
        public const string AFFINITY_TICK_TRIGGER_ID = "AffinityTickTriggerID";
        public const string LEANING_CHANGE_ID = "LeaningChange";
        public const string AFFINITY_TICK_TYPE = "Type";
        public const string GAME_MODE_NAME = "GameMode";

        public AnalyticsAffinityTickTriggerEvent() : base("AffinityTickTrigger")
        {
        }
    }
}
