/*
 * Drives a modal dialog whose text is bound through a DataContextBhv and whose buttons run
 * callbacks passed to Init. Init stores the dialog type and the actions and writes the labels; the
 * type later decides which input action declines. Keyboard and gamepad input reach the buttons
 * through a press-then-release pattern: pressing selects a button, and releasing after a recorded
 * press clicks it. Both button handlers run their callback and then ask the owning screen to
 * close. UI navigation events are switched off while the dialog is open and restored once it has
 * finished closing.
 */
using System;
using Assets.Code.Inputs;
using TMPro;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    public class ConfirmationDialogBhv : UiScreenWidgetBhv
    {
        private const string DATA_CONTEXT_TITLE_KEY = "confirmation_title";
        private const string DATA_CONTEXT_DESC_KEY = "confirmation_desc";
        private const string DATA_CONTEXT_CONFIRM_KEY = "confirmation_label";
        private const string DATA_CONTEXT_DECLINE_KEY = "decline_label";

        [SerializeField] private UiScreenBhv m_screenBhv;

        [SerializeField] private GameObject m_AcceptBtn;

        [SerializeField] private GameObject m_DeclineBtn;

        [SerializeField] private GameObject m_CloseBtn;

        [SerializeField] private TMP_Text m_TitleText;

        /// <summary>
        /// Fetched from the same GameObject in Awake. Every string key declared above is written to
        /// it.
        /// </summary>
        private Assets.Code.Data.DataContextBhv m_DataContextBhv;

        private Action m_ConfirmAction;
        private Action m_DeclineAction;

        /// <summary>
        /// Set on the started phase, so a release becomes a click only when this dialog saw the
        /// press. These flags are not cleared afterwards.
        /// </summary>
        private bool m_confirmStarted = false;
        private bool m_declineStarted = false;

        private CommonUiBhv.ConfirmationDialogType m_dialogType;

        public CommonUiBhv.ConfirmationDialogType DialogType => m_dialogType;

        protected override void Awake()
        {
            base.Awake();

            m_DataContextBhv = gameObject.GetComponent<Assets.Code.Data.DataContextBhv>();
        }

        public void Init(CommonUiBhv.ConfirmationDialogType dialogType,
                          string title,
                          string desc,
                          Action confirmBtnAction,
                          string confirmBtnLabel,
                          Action declineBtnAction = null,
                          string declineBtnLabel = null,
                          bool showCloseBtn = false)
        {
            m_dialogType = dialogType;
            // With no decline callback the decline button is hidden. The decline label is still
            // written even when it is null.
            if (declineBtnAction == null)
            {
                m_DeclineBtn.SetActive(false);
            }

            m_ConfirmAction = confirmBtnAction;
            m_DeclineAction = declineBtnAction;

            m_DataContextBhv.SetStringValue(DATA_CONTEXT_TITLE_KEY, title);
            m_DataContextBhv.SetStringValue(DATA_CONTEXT_DESC_KEY, desc);
            m_DataContextBhv.SetStringValue(DATA_CONTEXT_CONFIRM_KEY, confirmBtnLabel);
            m_DataContextBhv.SetStringValue(DATA_CONTEXT_DECLINE_KEY, declineBtnLabel);

            m_CloseBtn.SetActive(showCloseBtn);
        }

        protected override void AddListeners()
        {
            base.AddListeners();

            // The abandon-run-and-exit dialog declines on ProfileButton rather than ExitMenu.
            // RemoveListeners repeats the same branch, so m_dialogType must keep the same value
            // between the two calls for the removal to match the listener that was added.
            if (m_dialogType == CommonUiBhv.ConfirmationDialogType.AbandonRunExitGame)
            {
                InputSystemBhv.AddListener("ProfileButton", HandleDeclinePressed);
            }
            else
            {
                InputSystemBhv.AddListener("ExitMenu", HandleDeclinePressed);
            }

            InputSystemBhv.AddListener("Submit", HandleOnConfirmPressed);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            if (m_dialogType == CommonUiBhv.ConfirmationDialogType.AbandonRunExitGame)
            {
                InputSystemBhv.RemoveListener("ProfileButton", HandleDeclinePressed);
            }
            else
            {
                InputSystemBhv.RemoveListener("ExitMenu", HandleDeclinePressed);
            }

            InputSystemBhv.RemoveListener("Submit", HandleOnConfirmPressed);
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            // Clearing the selection and disabling navigation events stops directional input from
            // moving focus while the dialog is up. Selection is set by the input handlers instead.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.sendNavigationEvents = false;
        }

        public override void OnScreenCloseCompleted()
        {
            base.OnScreenCloseCompleted();

            // Navigation is restored only after the close has completed, not when it starts.
            EventSystem.current.sendNavigationEvents = true;
        }

        /// <summary>
        /// Handles Submit. The started phase records the press, performed selects the accept button
        /// so it shows as focused, and canceled (the release) clicks it through InputEventUtils so
        /// that the button's own click handling runs.
        /// </summary>
        private void HandleOnConfirmPressed(string actionname, Inputs.InputActionDelegateValues values)
        {
            if (values.m_started)
            {
                m_confirmStarted = true;
            }

            if (values.m_performed)
            {
                EventSystem.current.SetSelectedGameObject(m_AcceptBtn);
            }

            if (values.m_canceled && m_confirmStarted)
            {
                InputEventUtils.ExecuteButtonClick(m_AcceptBtn);
            }
        }

        /// <summary>
        /// Works like the confirm handler, but for the decline button, on whichever action
        /// AddListeners bound.
        /// </summary>
        private void HandleDeclinePressed(string actionName, InputActionDelegateValues values)
        {
            if (values.m_started)
            {
                m_declineStarted = true;
            }

            if (values.m_performed)
            {
                EventSystem.current.SetSelectedGameObject(m_DeclineBtn);
            }

            if (values.m_canceled && m_declineStarted)
            {
                InputEventUtils.ExecuteButtonClick(m_DeclineBtn);
            }
        }

        public void SetTitleFontSize(int size)
        {
            // A missing title reference only logs a warning and leaves the size unchanged.
            if (m_TitleText != null)
            {
                m_TitleText.fontSize = size;
            }
            else
            {
                Debug.LogWarning("Attempted to change font size on confirmation dialog title but link is not set");
            }
        }

        public void UpdateDesc(string newDesc)
        {
            m_DataContextBhv.SetStringValue(DATA_CONTEXT_DESC_KEY, newDesc);
        }

        /// <summary>
        /// Requests a close without running either callback.
        /// </summary>
        public void ForceClose()
        {
            m_screenBhv.TryCloseScreen();
        }

        public void OnConfirmPressed()
        {
            // The callback runs before the close request. A null confirm action simply closes the
            // dialog.
            m_ConfirmAction?.Invoke();

            m_screenBhv.TryCloseScreen();
        }

        public void OnDeclinePressed()
        {
            m_DeclineAction?.Invoke();

            m_screenBhv.TryCloseScreen();
        }
    }
}
