/*
 * Declares the RunEnded event with key names for biomes cleared, the game-over reason, candles and
 * hero points gained, heroes killed or alive at the end, and the final biome type.
 */
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Run;
using Assets.Code.Utils;
using Newtonsoft.Json;

namespace Assets.Code.Analytics.Events
{
    /// <summary>
    /// This event is for tracking when a run is complete.
    /// </summary>
    public class AnalyticsRunEndedEvent : AnalyticsTitleEvent
    {
        public const string BIOMES_CLEARED_ID = "BiomesCleared";
        public const string GAME_OVER_REASON_ID = "GameOverReason";
        public const string CANDLES_ADDED_ID = "CandlesAdded";
        public const string HEROES_KILLED_ID = "HeroesKilled";
        public const string HERO_POINTS_EARNED_ID = "HeroPointsEarned";
        public const string END_BIOME_TYPE = "EndBiomeType";
        public const string HEROES_ALIVE_AT_RUN_END = "HeroesAliveAtRunEnd";

        private string m_sourceScoreInfo;
        private bool m_sourceScoresAdded;

        /// <summary>
        /// Passes RunEnded as the event name; the two private fields keep their defaults of null
        /// and false.
        /// </summary>
        public AnalyticsRunEndedEvent() : base("RunEnded")
        {
        }
    }
}
