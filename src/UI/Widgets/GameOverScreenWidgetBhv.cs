/*
 * Drives the end-of-run results screen. On open it reads the campaign's last run score and sets
 * the title according to whether the run was a victory. It then shows either the score scroll with
 * populated values, or a non-scoring panel with a localized reason and its own sound, and queues
 * victory or failure narration. The PlayableDirector fetched on open is paused by
 * PlayScoreSequence while the results widget animates the scores, and resumed afterwards. Submit
 * is listened for only after opening completes, and the screen closes on a press followed by a
 * release on the continue button.
 */
using Assets.Code.Audio.Narration;
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
    public class GameOverScreenWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField] private DataContextBhv m_dataContextBhv;
        [Header("Scoring")]
        [SerializeField] private GameObjectPoolBhv m_scoreLabelPool;
        [SerializeField] private ScrollRect m_scoreScroll;
        [SerializeField] private GameObject m_nonScoringObj;
        [SerializeField] private ResultsScoreUIWidgetBhv m_resultsScoreBhv;
        [SerializeField] private UiScreenBhv m_uiScreenBhv;
        [SerializeField] private GameObject m_continueButton;
        private readonly List<System.Tuple<GameObject, int>> m_spawnedScoreLabels = new List<System.Tuple<GameObject, int>>();
        /// <summary>
        /// Fetched in OnScreenOpenStart, so PlayScoreSequence must not run before the screen has
        /// started opening.
        /// </summary>
        private PlayableDirector m_playableDirector;
        /// <summary>
        /// Cached on open from HasAnyScore; PlayScoreSequence and HandleShowResultsAudioSignal both
        /// do nothing when it is false.
        /// </summary>
        private bool m_hasScore;

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            // Start the playable director to start the sequence
            m_playableDirector = GetComponent<PlayableDirector>();

            ScoreInstance score = SingletonMonoBehaviour<Assets.Code.Campaign.CampaignBhv>.Instance.LastRunScore;
            // Victory uses the victory reason key for the title; every other reason, including
            // none, uses the generic title key.
            if (score.GetGameOverReason() == GameOverReason.VICTORY )
            {
                m_dataContextBhv.SetStringValue("game_over_title", Singleton<Localization>.Instance.GetString("game_over_reason_victory"));
            }
            else
            {
                m_dataContextBhv.SetStringValue("game_over_title", Singleton<Localization>.Instance.GetString("game_over_title"));
            }

            m_hasScore = score.HasAnyScore();
            if (m_hasScore)
            {
                m_nonScoringObj.SetActive(false);
                m_scoreScroll.gameObject.SetActive(true);
                m_resultsScoreBhv.PopulateScoreValues(score, false, score.GetIsVictory(), score.GetIsPenalty());
            }
            else
            {
                GameOverReason gameOverReason = score.GetGameOverReason();
                string gameOverString = string.Empty;
                // With no reason the label is set to an empty string; otherwise the key is built
                // from the reason name, so a reason named X looks up game_over_reason_X.
                if (gameOverReason != null)
                {
                    gameOverString = Singleton<Localization>.Instance.GetString($"game_over_reason_{gameOverReason.GetName()}");
                }
                m_dataContextBhv.SetStringValue("game_over_reason", gameOverString);

                m_nonScoringObj.SetActive(true);
                m_scoreScroll.gameObject.SetActive(false);
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.GameResultsNoCandles, 8);
            }

            HandleNarration(score);
        }

        protected override void AddListeners()
        {
        }

        public override void OnScreenOpenCompleted()
        {
            base.OnScreenOpenCompleted();
            // Submit is subscribed only once opening completes, so input during the open
            // transition is ignored; RemoveListeners drops it again.
            InputSystemBhv.AddListener("Submit", HandleOnConfirmPressed);
        }

        protected override void RemoveListeners()
        {
            InputSystemBhv.RemoveListener("Submit", HandleOnConfirmPressed);
        }

        private void HandleOnConfirmPressed(string actionname, InputActionDelegateValues values)
        {
            // While another screen that closes by hotkey is on top, Submit is left to that screen
            // and ignored here.
            if (SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostCloseableWithHotkeyScreen() != null)
            {
                return;
            }

            // A press only focuses the continue button; the screen closes on release, and only if
            // the continue button is still the selected object at that moment.
            if (values.m_performed)
            {
                EventSystem.current.SetSelectedGameObject(m_continueButton);
            }

            if (values.m_canceled && EventSystem.current.currentSelectedGameObject == m_continueButton)
            {
                // Selection is cleared before closing so the continue button does not stay focused
                // after the screen goes away.
                EventSystem.current.SetSelectedGameObject(null);
                m_uiScreenBhv.TryCloseScreen();
            }
        }

        protected override void HandleEventLanguageFallbacksSet(Locale.Events.EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);
            // Language fallback changes are forwarded to the results widget's language handler
            // with no event object.
            m_resultsScoreBhv.HandleEventLanguageChanged(null);
        }

        public void PlayScoreSequence()
        {
            if (m_hasScore)
            {
                StartCoroutine(PlayScoreCoroutine());
            }
        }

        private IEnumerator PlayScoreCoroutine()
        {
            // The timeline is held while the results widget's coroutine runs and resumed only when
            // it finishes, so stopping this object's coroutines midway would leave the director
            // paused.
            m_playableDirector.Pause();

            yield return StartCoroutine(m_resultsScoreBhv.PlayScoreCoroutine());

            m_playableDirector.Resume();
        }

        public void HandleShowResultsAudioSignal()
        {
            if (m_hasScore)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.GameResultsTextPopUp, 8);
            }
        }

        private void HandleNarration(ScoreInstance gameScore)
        {
            // Narration is chosen by GetIsVictory, not by the game-over reason used for the title.
            NarrationType type = gameScore.GetIsVictory() ? NarrationType.RUN_END_VICTORY : NarrationType.RUN_END_FAILURE;
            SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(type);
        }
    }
}
