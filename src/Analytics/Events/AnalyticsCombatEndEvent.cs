/*
 * Records, at the end of a combat, how many deathblow checks each party actor had in the current
 * battle, as one list-shaped text entry.
 */
using Assets.Code.Actor;
using Assets.Code.Analytics.PlayFab;
using Assets.Code.Campaign;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json;
using PlayFab.ClientModels;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsCombatEndEvent : AnalyticsTitleEvent
    {
        public const string DEATHBLOW_COUNTS_ID = "DeathblowCounts";

        public AnalyticsCombatEndEvent() : base("CombatEnd")
        {

        }

        /// <summary>
        /// Reads the party from the campaign roster singleton and builds text like [{Actor: "A",
        /// DeathblowChecks: 2},{Actor: "B", DeathblowChecks: 0}]. The delimiter starts empty and
        /// becomes a comma after the first actor, and an empty party gives [].
        /// </summary>
        public void LogDeathblowCounts()
        {
            string bodyString = "[";
            var actorList = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
            string delimiter = "";
            foreach (ActorInstance currentActor in actorList)
            {
                bodyString += delimiter;
                delimiter = ",";
                bodyString += string.Format("{{Actor: \"{0}\", DeathblowChecks: {1}}}", currentActor.ActorDataId, currentActor.CurrentBattleDeathblowCheckCount);
            }
            bodyString += "]";
            AddBodyData(DEATHBLOW_COUNTS_ID, bodyString);
        }
    }
}
