/*
 * Pages through localized patch notes, splitting the text asset at each header style tag so that
 * every page starts with its own header. The text is localized and split once, on the first open.
 * Each open returns to page one, and on the main menu the menu's selectables stay disabled until
 * the screen starts closing. The page buttons and the left and right page inputs move between
 * pages, and on a controller Submit opens a feedback privacy dialog that can lead to the user
 * report screen.
 */
using Assets.Code.Audio;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    public class PatchNotesWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField] private UiScreenBhv m_uiBhv = null;
        [SerializeField] private ScrollRect m_scroll = null;

        [SerializeField] private TextMeshProUGUI m_patchNotesText = null;
        [SerializeField] private TextAsset m_patchNotesTextFile = null;

        private string[] m_pageTexts;
        private int m_currentPageIndex;

        private const string SPLIT_STRING = "<style=\"Header\">";

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            if (m_pageTexts == null)
            {
                var localizedString = Singleton<Localization>.Instance.GetSubstitutedText(m_patchNotesTextFile.text);
                string[] splitString = new string[]
                    {
                        SPLIT_STRING
                    };
                // Split removes the tag itself and, because of RemoveEmptyEntries, any empty piece
                // before the first header; for example, the text
                // <style="Header">A<style="Header">B gives the two pages A and B.
                m_pageTexts = localizedString.Split(splitString, StringSplitOptions.RemoveEmptyEntries);
            }
            m_currentPageIndex = 0;
            SetPageText();

            if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
            {
                MainMenuUiBhv.Instance.SetMainMenuSelectablesInteractable(false);
            }
        }

        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
            {
                MainMenuUiBhv.Instance.SetMainMenuSelectablesInteractable(true);
            }
        }

        public void TryNextPage()
        {
            if (GetCanGoToNextPage())
            {
                m_currentPageIndex++;
                SetPageText();
            }
        }

        public void TryPreviousPage()
        {
            if (GetCanGoToPreviousPage())
            {
                m_currentPageIndex--;
                SetPageText();
            }
        }

        public void SetPageText()
        {
            // The page index must fall within the split array, so the notes need at least one
            // non-empty piece; the removed tag is put back in front for display.
            var pageStr = m_pageTexts[m_currentPageIndex];

            m_patchNotesText.text = SPLIT_STRING + pageStr;
            // Layout is refreshed before scrolling so that the content size matches the new text,
            // and a normalized position of 1 puts the scroll at the top.
            UiUtils.RefreshContentFitter(m_scroll.GetComponent<RectTransform>());
            m_scroll.verticalNormalizedPosition = 1f;
        }

        public void OnFeedbackPressed()
        {
            var title = Singleton<Localization>.Instance.GetString("user_report_privacy_notice_title");
            var description = Singleton<Localization>.Instance.GetString("user_report_privacy_notice_description");
            var confirmString = Singleton<Localization>.Instance.GetString("user_report_privacy_notice_send_report_button");
            var deniedString = Singleton<Localization>.Instance.GetString("user_report_privacy_notice_cancel_button");

            // The dialog and the report screen both go on the pause modal layer when a pause or
            // options menu is up, and on the plain modal layer otherwise; the confirm lambda
            // captures the layer chosen here.
            ScreenStackBhv.Layer screenLayer = ScreenStackBhv.Layer.Modal;
            var commonUiBhv = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            if (commonUiBhv.IsPauseOrOptionsMenuActive())
            {
                screenLayer = ScreenStackBhv.Layer.PauseModal;
            }

            Action onConfirm = () =>
            {
                AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
                var pushParams = new UserReportingUiBhv.UserReportingUiPushParams(false);
                commonUiBhv.ShowUserReportScreen(pushParams, screenLayer);
            };

            Action onCancel = () =>
            {
                AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
            };

            commonUiBhv.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, 
                title, 
                description, 
                onConfirm, 
                confirmString, 
                onCancel, 
                deniedString, 
                screenLayer,
                false);
        }

        public bool GetCanGoToNextPage()
        {
            // With 3 pages, index 2 gives 3 < 3, which is false, so next is refused on the last
            // page.
            return m_currentPageIndex + 1 < m_pageTexts.Length;
        }

        public bool GetCanGoToPreviousPage()
        {
            return m_currentPageIndex - 1 >= 0;
        }

        protected override void AddListeners()
        {
            base.AddListeners();

            InputSystemBhv.AddListener("PatchNotesLeftPage", HandlePrevActor);
            InputSystemBhv.AddListener("PatchNotesRightPage", HandleNextActor);
            InputSystemBhv.AddListener("Submit", HandleInputSubmit);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            InputSystemBhv.RemoveListener("PatchNotesLeftPage", HandlePrevActor);
            InputSystemBhv.RemoveListener("PatchNotesRightPage", HandleNextActor);
            InputSystemBhv.RemoveListener("Submit", HandleInputSubmit);
        }

        /// <summary>
        /// These handlers move between pages and act only when the action is performed.
        /// </summary>
        private void HandleNextActor(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                TryNextPage();
            }
        }

        private void HandlePrevActor(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                TryPreviousPage();
            }
        }

        private void HandleInputSubmit(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                // Submit opens the feedback dialog only while a controller is the active device.
                if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                {
                    OnFeedbackPressed();
                }
            }
        }
    }
}
