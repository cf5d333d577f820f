/*
 * Keeps a run's score: a raw count per score type, bonus and penalty multipliers read from run
 * stats, and the reason and biome the run ended in. Counts grow through IncrementScore or are
 * overwritten by each type's update lambda in UpdateScores. SetGameOver records the outcome and
 * then refreshes counts and multipliers. A type's score is its count passed through the rules'
 * replacement or multiplier, and the total adds each type's score and its bonus-minus-penalty
 * modifier. Victory-only types count only when the victory flag passed in is set.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Analytics.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Rules;
using Assets.Code.Score;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Game
{
    public class ScoreInstance : IRunSaveFileTarget
    {
        private GameOverReason m_gameOverReason;
        private BiomeType m_endBiomeType;

        private Dictionary<ScoreType, int> m_Scores;
        private Dictionary<ScoreType, float> m_ScoreBonusMultipliers;
        private Dictionary<ScoreType, float> m_ScorePenaltyMultipliers;

        public ScoreInstance()
        {
            m_Scores = new Dictionary<ScoreType, int>();
            m_ScoreBonusMultipliers = new Dictionary<ScoreType, float>();
            m_ScorePenaltyMultipliers = new Dictionary<ScoreType, float>();
        }

        // IRunSaveFileTarget functions
        public JToken SaveToJson()
        {
            return this.PerFieldToJson();
        }
        public void LoadFromJson(JObject data)
        {
            this.PerFieldApplyTo(data);
        }

        public bool GetIsVictory()
        {
            return m_gameOverReason == GameOverReason.VICTORY;
        }

        public bool GetIsAbandon()
        {
            return m_gameOverReason == GameOverReason.ABANDON;
        }

        /// <summary>
        /// The parameterless overloads read the stored outcome, and because GetIsPenalty returns
        /// true they always apply penalty multipliers.
        /// </summary>
        public int GetTotalScore()
        {
            return GetTotalScore(GetIsVictory(), GetIsPenalty());
        }

        /// <summary>
        /// Sums score plus modifier across all score types; MathUtils.Max with 0 keeps net
        /// penalties from reporting a negative total.
        /// </summary>
        public int GetTotalScore(bool isVictory, bool isPenalty)
        {
            int totalScore = 0;
            foreach (ScoreType scoreType in ScoreType.GetInstances())
            {
                totalScore += GetScore(scoreType, isVictory);
                totalScore += GetScoreModifier(scoreType, isVictory, isPenalty);
            }
            totalScore = MathUtils.Max(totalScore, 0);
            return totalScore;
        }

        /// <summary>
        /// The reason is stored before UpdateScores so its victory check sees the new outcome; the
        /// first-end-boss count is added only on a victory when that boss had not been beaten
        /// before.
        /// </summary>
        public void SetGameOver(GameOverReason reason, BiomeType endBiomeType, bool hasDefeatedEndBossBefore)
        {
            m_gameOverReason = reason;
            m_endBiomeType = endBiomeType;

            if (reason == GameOverReason.VICTORY)
            {
                IncrementScore(ScoreType.VICTORY);
                if (!hasDefeatedEndBossBefore)
                {
                    IncrementScore(ScoreType.FIRST_END_BOSS_VICTORY);
                }
            }

            UpdateScores();
        }

        public GameOverReason GetGameOverReason()
        {
            return m_gameOverReason;
        }

        public void ClearGameOverReason()
        {
            // Afterwards GetIsVictory and GetIsAbandon both return false, and analytics report
            // both fields as Unknown.
            m_gameOverReason = null;
            m_endBiomeType = null;
        }

        public void AddAnalyticsData(AnalyticsRunEndedEvent analyticsEvent)
        {
            // capture the raw score event data
            foreach (ScoreType scoreType in ScoreType.GetInstances())
            {
                // Raw counts are sent for every type, including victory-only ones after a loss,
                // because GetBaseScore skips the validity check.
                int rawEventCount = GetBaseScore(scoreType);
                analyticsEvent.AddBodyData(scoreType.GetName(), rawEventCount);
            }

            // capture aggregations of score event data that we find interesting
            int clearBiomeCount = 0;
            // E.g. 1 start biome and 3 typical biomes cleared report BiomesCleared as 4.
            clearBiomeCount += GetBaseScore(ScoreType.START_BIOMES_CLEARED);
            clearBiomeCount += GetBaseScore(ScoreType.TYPICAL_BIOMES_CLEARED);
            analyticsEvent.AddBodyData("BiomesCleared", clearBiomeCount);

            // standard details
            if (m_gameOverReason != null)
            {
                analyticsEvent.AddBodyData("GameOverReason", m_gameOverReason.GetName());
            }
            else
            {
                analyticsEvent.AddBodyData("GameOverReason", "Unknown");
            }
            if (m_endBiomeType != null)
            {
                analyticsEvent.AddBodyData("EndBiomeType", m_endBiomeType.GetName());
            }
            else
            {
                analyticsEvent.AddBodyData("EndBiomeType", "Unknown");
            }

            // final score
            analyticsEvent.AddBodyData("CandlesAdded", GetTotalScore());
        }

        // vs abandon if this is false
        public bool GetIsPenalty()
        {
            return true;
        }

        public void IncrementScore(ScoreType scoreType, int incrementValue = 1)
        {
            m_Scores.Increment(scoreType, incrementValue);
        }

        // all raw numbers
        public int GetBaseScore(ScoreType scoreType)
        {
            return m_Scores.TryGetValue(scoreType);
        }

        // outputs appropriate replacement/multiplier effects from rules applied
        public int GetScore(ScoreType scoreType)
        {
            return GetScore(scoreType, GetIsVictory());
        }

        /// <summary>
        /// Victory-only types give 0 when isVictory is false, whatever their count.
        /// </summary>
        public int GetScore(ScoreType scoreType, bool isVictory)
        {
            int score = 0;
            if (IsScoreTypeValid(scoreType, isVictory))
            {
                int baseScore = GetBaseScore(scoreType);
                score = GetScore(scoreType, baseScore);
            }
            return score;
        }

        /// <summary>
        /// A replacement rule takes precedence and maps the count straight to a score; otherwise a
        /// multiplier rule scales the count, e.g. count 3 with multiplier 5 gives 15, and a type
        /// with neither rule scores 0.
        /// </summary>
        private int GetScore(ScoreType scoreType, int baseScore)
        {
            int score = 0;
            ScoreReplacement replacement = RulesManager.GetRules<ScoreRules>().GetScoreReplacement(scoreType);
            if (replacement != null)
            {
                score = replacement.GetReplacement(baseScore);
            }
            else
            {
                ScoreMultiplier multiplier = RulesManager.GetRules<ScoreRules>().GetScoreMultiplier(scoreType);
                if (multiplier != null)
                {
                    int multiplierValue = 0;
                    multiplierValue = multiplier.GetMultiplier(baseScore);
                    score = baseScore * multiplierValue;
                }
            }
            return score;
        }

        /// <summary>
        /// Previews the score that one more event would give, using the rules but without the
        /// victory-only check.
        /// </summary>
        public int GetNextScore(ScoreType scoreType)
        {
            int nextBaseScore = GetBaseScore(scoreType) + 1;
            return GetScore(scoreType, nextBaseScore);
        }

        /// <summary>
        /// Score gained by the latest event, e.g. with a constant multiplier of 5 and count 3 this
        /// is 15 - 10 = 5; with count 0 the previous score is computed from -1.
        /// </summary>
        public int GetCurrentScoreDifferenceFromPreviousBase(ScoreType scoreType)
        {
            int currentBaseScore = GetBaseScore(scoreType);
            int currentScore = GetScore(scoreType, currentBaseScore);
            int previousScore = GetScore(scoreType, currentBaseScore - 1);
            int scoreDifference = currentScore - previousScore;
            return scoreDifference;
        }

        public bool HasScore(ScoreType scoreType)
        {
            return GetBaseScore(scoreType) > 0;
        }

        /// <summary>
        /// Looks only at types that have an entry in m_Scores and stops at the first positive
        /// count.
        /// </summary>
        public bool HasAnyScore()
        {
            bool hasScore = false;
            foreach (KeyValuePair<ScoreType, int> kvp in m_Scores)
            {
                if (kvp.Value > 0)
                {
                    hasScore = true;
                    break;
                }
            }
            return hasScore;
        }

        public int GetScoreModifier(ScoreType scoreType)
        {
            return GetScoreModifier(scoreType, GetIsVictory(), GetIsPenalty());
        }

        /// <summary>
        /// The bonus scales the type's score and the penalty scales that score plus the bonus, e.g.
        /// score 10, bonus 0.5 and penalty 0.2 give 5 - 0.2 * 15 = 2; invalid types give 0.
        /// </summary>
        public int GetScoreModifier(ScoreType scoreType, bool isVictory, bool isPenalty)
        {
            int bonusMultiplier = 0;
            if (IsScoreTypeValid(scoreType, isVictory))
            {
                float scoreValue = GetScore(scoreType, isVictory);
                float bonusModifier = m_ScoreBonusMultipliers.TryGetValue(scoreType) * scoreValue;

                float penaltyModifier = 0f;
                if (isPenalty)
                {
                    penaltyModifier = m_ScorePenaltyMultipliers.TryGetValue(scoreType) * (scoreValue + bonusModifier);
                }

                bonusMultiplier = Mathf.RoundToInt(bonusModifier - penaltyModifier);
            }
            return bonusMultiplier;
        }

        public bool HasScoreModifier(ScoreType scoreType)
        {
            return GetScoreModifier(scoreType) != 0;
        }

        public void UpdateScores()
        {
            UpdateScores(GetIsVictory(), GetIsPenalty());
        }

        /// <summary>
        /// Both multiplier maps are cleared first so a stat that has fallen to zero since the last
        /// call no longer applies, and only stat values above 0 are stored; stats are read through
        /// RunBhv.Instance, so a run must be loaded.
        /// </summary>
        public void UpdateScores(bool isVictory, bool isPenalty)
        {
            m_ScoreBonusMultipliers.Clear();
            m_ScorePenaltyMultipliers.Clear();

            foreach (ScoreType scoreType in ScoreType.GetInstances())
            {
                // update the basescore from our stat manager
                if (IsScoreTypeValid(scoreType, isVictory) && scoreType.m_UpdateLambda != null)
                {
                    // This replaces, rather than adds to, any count built up with IncrementScore
                    // for that type.
                    m_Scores[scoreType] = scoreType.m_UpdateLambda();
                }

                // grab bonus modifier
                float statValue = RunBhv.Instance.RunManager.GetStatValue(RunStatType.SCORE_BONUS_MULTIPLIER, scoreType.GetName());
                if (statValue > 0)
                {
                    m_ScoreBonusMultipliers[scoreType] = statValue;
                }

                // grab penalty modifier
                if (isPenalty)
                {
                    statValue = RunBhv.Instance.RunManager.GetStatValue(RunStatType.SCORE_PENALTY_MULTIPLIER, scoreType.GetName());
                    if (statValue > 0)
                    {
                        m_ScorePenaltyMultipliers[scoreType] = statValue;
                    }
                }
            }
        }

        /// <summary>
        /// Sets a test outcome in the valley biome and gives each applicable type a count of 1 if
        /// it has none; victory-only types are skipped for an abandon, and existing counts stay as
        /// they are.
        /// </summary>
        public void AddTestScore(bool isVictory)
        {
            m_gameOverReason = isVictory ? GameOverReason.VICTORY : GameOverReason.ABANDON;
            m_endBiomeType = BiomeType.VALLEY;

            // add all regular scores
            foreach (ScoreType scoreType in ScoreType.GetInstances())
            {
                bool addScore = true;
                if (scoreType.m_IsVictoryOnly)
                {
                    addScore = isVictory;
                }

                if (addScore && !HasScore(scoreType))
                {
                    IncrementScore(scoreType);
                }
            }
        }

        public bool IsScoreTypeValid(ScoreType scoreType, bool isVictory)
        {
            bool isValid = true;
            if (scoreType.m_IsVictoryOnly)
            {
                isValid &= isVictory;
            }
            return isValid;
        }

        public BiomeType EndBiomeType => m_endBiomeType;
    }
}
