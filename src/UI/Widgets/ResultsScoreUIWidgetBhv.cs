/*
 * Shows the end-of-run score breakdown as pooled label rows and animates the running total.
 * PopulateScoreValues spawns one row per visible score type and stores each row's score plus
 * modifier. PlayScoreCoroutine then reveals the rows in order and ticks the total up by those
 * values. RefreshScoreValues, reached through HandleEventLanguageChanged, rewrites the title,
 * details and total text and refreshes each row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Score;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Locale;
using Assets.Code.Utils;
using Assets.Code.Audio;

namespace Assets.Code.UI.Widgets
{
    public class ResultsScoreUIWidgetBhv : MonoBehaviour
    {
        [SerializeField]
        private DataContextBhv m_dataContextBhv;

        [Header("Scoring")]
        [SerializeField]
        private GameObjectPoolBhv m_scoreLabelPool;
        [SerializeField]
        private ScrollRect m_scoreScroll;

        /// <summary>
        /// Each spawned row, paired with the amount it adds to the total (score plus modifier), in
        /// spawn order.
        /// </summary>
        private List<Tuple<GameObject, int>> m_spawnedScoreLabels = new List<Tuple<GameObject, int>>();

        /// <summary>
        /// When no score is passed, the campaign's last run score is used.
        /// </summary>
        public void HandleEventLanguageChanged(ScoreInstance gameScore = null)
        {
            if (gameScore == null) { gameScore = SingletonMonoBehaviour<CampaignBhv>.Instance.LastRunScore; }
            RefreshScoreValues(gameScore);
        }

        /// <summary>
        /// Resets the row list and pool, then adds one row per visible score type; forceUpdate
        /// recomputes the scores first. setInactive hides the rows so that PlayScoreCoroutine can
        /// reveal them.
        /// </summary>
        public void PopulateScoreValues(ScoreInstance gameScore, bool forceUpdate, bool isVictory, bool isPenalty, bool setInactive = false)
        {
            m_spawnedScoreLabels.Clear();
            m_scoreLabelPool.Init();
            m_dataContextBhv.SetStringValue("total_score", "0");
            if (forceUpdate) { gameScore.UpdateScores(isVictory, isPenalty); }

            foreach (ScoreType scoreType in ScoreType.GetInstances())
            {
                int score = gameScore.GetScore(scoreType, isVictory);
                
                if (scoreType.GetIsVisible(score))
                {
                    int scoreMod = gameScore.GetScoreModifier(scoreType, isVictory, isPenalty);
                    string scoreTypeLoc = "results_scoring_" + scoreType.GetName();
                    SpawnScoreLabel(scoreTypeLoc, score, scoreMod, setInactive);
                }
            }
        }

        private void RefreshScoreValues(ScoreInstance gameScore)
        {
            // A victory gets its own title, and any other reason, or none, gets the generic one.
            // The details line is set only when a reason exists.
            if (gameScore.GetGameOverReason() == GameOverReason.VICTORY)
            {
                m_dataContextBhv.SetStringValue("game_over_title", Singleton<Localization>.Instance.GetString("game_over_reason_victory"));
            }
            else
            {
                m_dataContextBhv.SetStringValue("game_over_title", Singleton<Localization>.Instance.GetString("game_over_title"));
            }

            if (gameScore.GetGameOverReason() != null)
            {
                m_dataContextBhv.SetStringValue("game_over_details", Singleton<Localization>.Instance.GetString("game_over_reason_" + gameScore.GetGameOverReason().GetName()));
            }

            // The total text is the localized format string with the total score filled in.
            m_dataContextBhv.SetStringValue("total_score", string.Format(Singleton<Localization>.Instance.GetString("results_scoring_total_score"), gameScore.GetTotalScore()));

            foreach (var labelData in m_spawnedScoreLabels)
			{
                labelData.Item1.GetComponent<GameOverScoreLabelBhv>().Refresh();
			}
        }

        private void SpawnScoreLabel(string locKey, int score, int scoreModifier, bool setInactive)
        {
            GameObject labelObj = m_scoreLabelPool.Spawn(m_scoreLabelPool.transform);
            labelObj.GetComponent<GameOverScoreLabelBhv>().Init(locKey, score, scoreModifier);
            labelObj.SetActive(!setInactive);
            m_spawnedScoreLabels.Add(new Tuple<GameObject, int>(labelObj, score + scoreModifier));
        }

        /// <summary>
        /// Starts the total at 0 with the list scrolled to the top. Each row is activated and the
        /// layout rebuilt so the new row has its size, then the list scrolls to the bottom to show
        /// it. Rows with a positive value play the candles sound.
        /// </summary>
        public IEnumerator PlayScoreCoroutine()
        {
            int currentScore = 0;
            m_dataContextBhv.SetStringValue("total_score", currentScore.ToString());

            m_scoreScroll.verticalNormalizedPosition = 1f;

            float numSpawned = 0f;

            foreach (Tuple<GameObject, int> labelItem in m_spawnedScoreLabels)
            {
                labelItem.Item1.SetActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_scoreLabelPool.GetComponent<RectTransform>());
                m_scoreLabelPool.GetComponent<ContentSizeFitter>().SetLayoutVertical();
                numSpawned++;
                m_scoreScroll.verticalNormalizedPosition = 0f;
				int labelScore = labelItem.Item2;

				int scoreToTick = currentScore + labelScore;
                var listItemSfx = labelScore > 0 ? AudioPathsBhv.GameResultsListItemShowCandles : AudioPathsBhv.GameResultsListItemShow;
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(listItemSfx);
                yield return new WaitForSeconds(0.25f);
				// The step stays at 1, so the total rises by one every 0.05 s. A row worth 30
				// takes 30 ticks, about 1.5 s, after the 0.25 s pause.
				float tickAmt = 1f;

                while (currentScore < scoreToTick)
                {
                    currentScore += Mathf.CeilToInt(tickAmt);
                    m_dataContextBhv.SetStringValue("total_score", Mathf.Max(currentScore, 0).ToString());
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.GameResultsCandlesTickUp);
                    yield return new WaitForSeconds(0.05f);
                }

                // A negative row skips the tick loop and drops the total at once. The total is
                // never shown below 0, while later rows add to the true running total.
                currentScore = scoreToTick;
                m_dataContextBhv.SetStringValue("total_score", Mathf.Max(currentScore, 0).ToString());
            }
        }
    }
}
