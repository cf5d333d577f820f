/*
 * An inn sub-screen that shows the current run's score breakdown and lets the player end the run.
 * On Awake it refreshes the game score, fills the results widget and binds total_score into the
 * data context; it rebinds them when language fallbacks change. The Embark input selects the
 * end-run button on press and clicks it on release. OnEndRun asks for confirmation before closing
 * this screen and triggering a cash-out game over. The tab shows a notification while the run end
 * is forced and this screen is not on the screen stack.
 */
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    public class SubScreenInnEndRunBhv : SubScreenElementBhv
    {
        [SerializeField] private DataContextBhv m_dataContextBhv;
        [SerializeField] private ResultsScoreUIWidgetBhv m_resultsScoreBhv;
        [SerializeField] private GameObject m_EndRunButton;
        /// <summary>
        /// Set when an Embark press starts, so a release clicks the button only if this screen saw
        /// the matching press.
        /// </summary>
        private bool m_EndRunInputPressStarted = false;

        protected override void Awake()
        {
            base.Awake();
            
            // UpdateScores runs before the values are read, so the widget and the total show
            // current numbers.
            ScoreInstance gameScore = SingletonMonoBehaviour<RunBhv>.Instance.GameManager.GetGameScore();
            gameScore.UpdateScores();
            m_resultsScoreBhv.PopulateScoreValues(gameScore, true, false, false, false);
            m_dataContextBhv.SetStringValue("total_score", gameScore.GetTotalScore().ToString());

            //Ensure scrollrect is set correctly
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Runs again when opening finishes, so the list starts at the top every time the screen
        /// opens, not only after the first Awake.
        /// </summary>
        protected override void OnFinishedOpening()
        {
            base.OnFinishedOpening();
            //Ensure scrollrect is set correctly
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Example: with a forced run end and this prefab not on the ScreenStackBhv stack, the
        /// result is true; once the screen is pushed, the icon turns off.
        /// </summary>
        public override bool GetShouldShowNotificationIcon()
        {
            return (SingletonMonoBehaviour<InnPresentationBhv>.Instance.IsForcedRunEnd &&
                    !SingletonMonoBehaviour<ScreenStackBhv>.Instance.ContainsPrefab(this.gameObject));
        }

        protected override void AddListeners()
        {
            base.AddListeners();
            // Paired with the removal in RemoveListeners so that the handler is never registered
            // twice.
            InputSystemBhv.AddListener("Embark", HandleEndRunInput);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            InputSystemBhv.RemoveListener("Embark", HandleEndRunInput);
        }

        /// <summary>
        /// Uses the stored score without calling UpdateScores and only re-localizes the displayed
        /// values.
        /// </summary>
        protected override void HandleEventLanguageFallbacksSet(Locale.Events.EventLanguageFallbacksSet obj)
        {
            ScoreInstance gameScore = SingletonMonoBehaviour<RunBhv>.Instance.GameManager.GetGameScore();
            m_resultsScoreBhv.HandleEventLanguageChanged(gameScore);
            m_dataContextBhv.SetStringValue("total_score", gameScore.GetTotalScore().ToString());
        }

        /// <summary>
        /// The started and canceled checks are independent. A call with both flags set selects and
        /// clicks in one pass, and a release with no recorded start does nothing.
        /// </summary>
        private void HandleEndRunInput(string actionName, InputActionDelegateValues values)
        {
            if (values.m_started)
            {
                EventSystem.current.SetSelectedGameObject(m_EndRunButton);
                m_EndRunInputPressStarted = true;
            }
            if (values.m_canceled && m_EndRunInputPressStarted)
            {
                // After the click, the selection is cleared and the flag is reset, so the next
                // press starts fresh.
                InputEventUtils.ExecuteButtonClick(m_EndRunButton);
                EventSystem.current.SetSelectedGameObject(null);
                m_EndRunInputPressStarted = false;
            }
        }

        /// <summary>
        /// Nothing changes until the player confirms in the dialog.
        /// </summary>
        public void OnEndRun()
        {
            System.Action onCloseCallback = () =>
            {
                //Close current popup
                ToggleVisibility();

                // The reason is set before TriggerGameOver so that the game over is processed as a
                // cash out.
                SingletonMonoBehaviour<RunBhv>.Instance.GameManager.SetGameOver(GameOverReason.CASH_OUT);
                SingletonMonoBehaviour<RunBhv>.Instance.GameManager.TriggerGameOver();
            };

            // Declining leaves both the run and this screen as they are.
            System.Action cancelButtonClickHandler = () =>
            {
                //Do nothing
            };

            // Shown on the Modal layer, with a localized title, description and button labels.
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.AbandonRun,
                                                                                Localization.Instance.GetString("inn_end_run_screen_confirmation_dialog_title"),
                                                                                Localization.Instance.GetString("inn_end_run_screen_confirmation_dialog_desc"),
                                                                                onCloseCallback,
                                                                                Localization.Instance.GetString("inn_end_run_screen_confirmation_dialog_yes_label"),
                                                                                cancelButtonClickHandler,
                                                                                Localization.Instance.GetString("inn_end_run_screen_confirmation_dialog_no_label"),
                                                                                ScreenStackBhv.Layer.Modal);
        }
    }
}
