/*
 * Defines a fixed set of score kinds, one static instance each. Every kind has a lowercase name, a
 * display rule, a victory-only flag and an optional lambda that computes its value. GetIsVisible
 * applies the display rule to a given score. The lambdas read singletons such as RunBhv and
 * CampaignBhv at the moment they are invoked, not when the static fields are created, so they need
 * those objects to exist at that point. Kinds with no lambda hold null.
 */
using System;
using Assets.Code.Utils;

namespace Assets.Code.Score
{
    public class ScoreType : CustomEnum<ScoreType>
    {
        /// <summary>
        /// Each name comes from nameof and is lowercased, so LEAGUES_PASSED is registered as
        /// "leagues_passed". Renaming a field therefore changes its name string too.
        /// </summary>
        [Utils.Attributes.StaticInitializer]
        public static readonly ScoreType LEAGUES_PASSED = new ScoreType($"{nameof(LEAGUES_PASSED)}".ToLowerInvariant(), ScoreDisplayType.INVISIBLE, false,
            null);
        public static readonly ScoreType START_BIOMES_CLEARED = new ScoreType($"{nameof(START_BIOMES_CLEARED)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            null);
        /// <summary>
        /// Hidden unless the score passed to GetIsVisible is above 0.
        /// </summary>
        public static readonly ScoreType ACADEMICS_HONORARIUM = new ScoreType($"{nameof(ACADEMICS_HONORARIUM)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE_IF_GREATER_THEN_ZERO, false,
            () => Utils.SingletonMonoBehaviour<Run.RunBhv>.Instance.RunManager.GetAcademicsHonorariumScore()
            );
        public static readonly ScoreType TYPICAL_BIOMES_CLEARED = new ScoreType($"{nameof(TYPICAL_BIOMES_CLEARED)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false, null);
        public static readonly ScoreType OPTIONAL_BIOMES_CLEARED = new ScoreType($"{nameof(OPTIONAL_BIOMES_CLEARED)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            null);
        public static readonly ScoreType HERO_STORIES_CLEARED = new ScoreType($"{nameof(HERO_STORIES_CLEARED)}".ToLowerInvariant(), ScoreDisplayType.INVISIBLE, false,
            null);
        public static readonly ScoreType FIGHTS_WON = new ScoreType($"{nameof(FIGHTS_WON)}".ToLowerInvariant(), ScoreDisplayType.INVISIBLE, false,
            null);
        public static readonly ScoreType BIOME_BOSSES_CLEARED = new ScoreType($"{nameof(BIOME_BOSSES_CLEARED)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            null);
        /// <summary>
        /// The lambda calls the player inventory each time it is invoked rather than caching a
        /// value.
        /// </summary>
        public static readonly ScoreType INVENTORY = new ScoreType($"{nameof(INVENTORY)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            () => Utils.SingletonMonoBehaviour<Run.RunBhv>.Instance.PlayerInventory.RollRunEndGameScore());
        public static readonly ScoreType ITEMS_DISCARDED = new ScoreType($"{nameof(ITEMS_DISCARDED)}".ToLowerInvariant(), ScoreDisplayType.INVISIBLE, false,
            null);
        public static readonly ScoreType RUN_GOALS_PATH = new ScoreType($"{nameof(RUN_GOALS_PATH)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            null);
        public static readonly ScoreType RUN_GOALS_CLASS = new ScoreType($"{nameof(RUN_GOALS_CLASS)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            null);
        public static readonly ScoreType FACED_END_BOSS = new ScoreType($"{nameof(FACED_END_BOSS)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            null);
        public static readonly ScoreType FIRST_END_BOSS_VICTORY = new ScoreType($"{nameof(FIRST_END_BOSS_VICTORY)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, true,
            null);
        public static readonly ScoreType VICTORY = new ScoreType($"{nameof(VICTORY)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, true,
            null);
        /// <summary>
        /// Returns the number of party actors in the roster at the time the lambda is invoked.
        /// </summary>
        public static readonly ScoreType HEROES_SURVIVED = new ScoreType($"{nameof(HEROES_SURVIVED)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, true,
            () => Utils.SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetPartyActors().Count);
        public static readonly ScoreType HEROES_HIRED = new ScoreType($"{nameof(HEROES_HIRED)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            null);
        public static readonly ScoreType INN_BONUS = new ScoreType($"{nameof(INN_BONUS)}".ToLowerInvariant(), ScoreDisplayType.VISIBLE, false,
            null);

        /// <summary>
        /// True for three kinds: FIRST_END_BOSS_VICTORY, VICTORY and HEROES_SURVIVED.
        /// </summary>
        public readonly bool m_IsVictoryOnly;
        public readonly Func<int> m_UpdateLambda;
        
        /// <summary>
        /// Every constructor call overwrites the COUNT default. COUNT matches no case in
        /// GetIsVisible, which would return false for it.
        /// </summary>
        private ScoreDisplayType m_ScoreDisplayType = ScoreDisplayType.COUNT;

        public ScoreType(string name, ScoreDisplayType scoreDisplayType, bool isVictoryOnly, Func<int> updateLambda) : base(name)
        {
            m_ScoreDisplayType = scoreDisplayType;
            m_IsVictoryOnly = isVictoryOnly;
            m_UpdateLambda = updateLambda;
        }

        /// <summary>
        /// For VISIBLE_IF_GREATER_THEN_ZERO, a score of 0 gives false and a score of 5 gives true.
        /// VISIBLE and INVISIBLE ignore the score. Any other display value falls through the switch
        /// and gives false.
        /// </summary>
        public bool GetIsVisible(int score)
        {
            bool returnValue = false;

            switch (m_ScoreDisplayType)
            {
                case ScoreDisplayType.VISIBLE:
                    returnValue = true;
                    break;
                case ScoreDisplayType.VISIBLE_IF_GREATER_THEN_ZERO:
                    returnValue = score > 0;
                    break;
                case ScoreDisplayType.INVISIBLE:
                    returnValue = false;
                    break;
            }

            return returnValue;
        }
    }
}
