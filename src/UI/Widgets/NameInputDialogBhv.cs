/*
 * Asks for a line of text, keeps the last accepted entry, and hands it to the caller's confirm or
 * decline callback before closing its screen. Init must run before the screen opens: it stores the
 * callbacks and the character limit, and fills the title and button labels through the data
 * context. Opening focuses the field and starts an edit. On a controller it also hands editing to
 * the platform virtual keyboard and copies the result back once the keyboard closes. While an edit
 * is in progress, a can-drive check is registered on the player's vehicle, and it is removed when
 * the edit completes.
 */
using System;
using System.Collections;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Platform;
using Assets.Code.Game;
using Assets.Code.Inputs;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Assets.Code.Utils;
using Assets.Code.Map;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Managers;

namespace Assets.Code.UI.Widgets
{
    public class NameInputDialogBhv : UiScreenWidgetBhv
    {
        private const string DATA_CONTEXT_TITLE_KEY = "confirmation_title";
        private const string DATA_CONTEXT_DESC_KEY = "confirmation_desc";
        private const string DATA_CONTEXT_CONFIRM_KEY = "confirmation_label";
        private const string DATA_CONTEXT_DECLINE_KEY = "decline_label";

        [SerializeField] private UiScreenBhv m_screenBhv;

        [SerializeField] private GameObject m_AcceptBtn;
        [SerializeField] private GameObject m_DeclineBtn;

        [SerializeField] private TMP_Text m_TitleText;
        [SerializeField] private TMP_InputField m_InputField;

        /// <summary>
        /// True from the start of an edit until it completes or the field is deselected; Update
        /// only cancels editing while this is set.
        /// </summary>
        public bool IsInputtingText { get { return m_IsInputtingText; }}

        private DataContextBhv m_DataContextBhv;
        private Action<string> m_ConfirmAction;
        private Action<string> m_DeclineAction;

        private bool m_IsInputtingText;

        /// <summary>
        /// Last non-empty text accepted by OnEditNameComplete, or the default from Init; the
        /// callbacks receive this value, not the live field text.
        /// </summary>
        private string m_lastValidString;
        private int m_characterLimit;

        protected override void Awake()
        {
            base.Awake();

            m_DataContextBhv = GetComponent<DataContextBhv>();
        }

        /// <summary>
        /// The decline button is hidden when no decline callback is given. The same limit is set on
        /// the field and later passed to the virtual keyboard, so a limit of 12 applies to both.
        /// </summary>
        public void Init(string title, string defaultString, int characterLimit, Action<string> confirmBtnAction, string confirmBtnLabel, Action<string> declineBtnAction = null, string declineBtnLabel = null)
        {
            if (declineBtnAction == null)
            {
                m_DeclineBtn.SetActive(false);
            }
            
            m_characterLimit = characterLimit;
            m_ConfirmAction = confirmBtnAction;
            m_DeclineAction  = declineBtnAction;
            
            m_DataContextBhv.SetStringValue(DATA_CONTEXT_TITLE_KEY, title);

            // Seeds the fallback, so clearing the field during the first edit restores the
            // default.
            m_lastValidString = defaultString;

            m_InputField.characterLimit = m_characterLimit;
            m_InputField.text = defaultString;
            
            m_DataContextBhv.SetStringValue(DATA_CONTEXT_CONFIRM_KEY, confirmBtnLabel);
            m_DataContextBhv.SetStringValue(DATA_CONTEXT_DECLINE_KEY, declineBtnLabel);
        }

        protected override void AddListeners()
        {
            base.AddListeners();

            InputSystemBhv.AddListener("ExitMenu", HandleDeclinePressed);
            InputSystemBhv.AddListener("Submit", HandleOnConfirmPressed);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            InputSystemBhv.RemoveListener("ExitMenu", HandleDeclinePressed);
            InputSystemBhv.RemoveListener("Submit", HandleOnConfirmPressed);
        }

        public override void OnScreenOpenStart() 
        {
            base.OnScreenOpenStart();

            // Clearing the selection and turning off navigation events keeps directional input
            // from moving focus off the field while the dialog is up; OnScreenCloseCompleted turns
            // navigation back on.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.sendNavigationEvents = false;
        }

        public override void OnScreenOpenCompleted()
        {
            base.OnScreenOpenCompleted();

            // Focus is given only once opening has completed, and OnEdittingName then starts an
            // edit straight away.
            EventSystem.current.SetSelectedGameObject(m_InputField.gameObject);
            m_InputField.ActivateInputField();
            OnEdittingName();
        }

        public override void OnScreenCloseCompleted()
        {
            base.OnScreenCloseCompleted();

            EventSystem.current.sendNavigationEvents = true;
        }

        /// <summary>
        /// Submit and ExitMenu input become clicks on the accept and decline button objects, so
        /// they run through whatever click handlers those buttons have.
        /// </summary>
        private void HandleOnConfirmPressed(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                InputEventUtils.ExecuteButtonClick(m_AcceptBtn);
            }
        }

        private void HandleDeclinePressed(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                InputEventUtils.ExecuteButtonClick(m_DeclineBtn);
            }
        }

        public void SetTitleFontSize(int size)
        {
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

        public void ForceClose()
        {
            m_screenBhv.TryCloseScreen();
        }

        /// <summary>
        /// Passes the last accepted text, so characters typed in an edit that has not yet completed
        /// are not included; the screen is asked to close whether or not a callback is set.
        /// </summary>
        public void OnConfirmPressed()
        {
            if (m_ConfirmAction != null)
            {
                m_ConfirmAction(m_lastValidString);
            }
            m_screenBhv.TryCloseScreen();
        }

        public void OnDeclinePressed()
        {
            if (m_DeclineAction != null)
            {
                m_DeclineAction(m_lastValidString);
            }
            m_screenBhv.TryCloseScreen();
        }

        /// <summary>
        /// Waits one frame at a time until the platform reports the keyboard closed; an empty
        /// keyboard result leaves the field text unchanged before completion runs.
        /// </summary>
        private IEnumerator SetInputFieldOnVirtualKeyboard()
        {
            while (PlatformMgr.Instance.VirtualKeyboardActive)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(PlatformMgr.Instance.LastVirtualKeyboardInput))
            {
                OnEditNameComplete(); 
                yield break;
            } 

            m_InputField.text = PlatformMgr.Instance.LastVirtualKeyboardInput;
            OnEditNameComplete();
        }

        public void OnEdittingName()
        {
            // Only controller input opens the virtual keyboard, and the coroutine starts only when
            // the platform reports that the keyboard was shown.
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                if (PlatformMgr.Instance.ShowVirtualKeyboard((uint)m_characterLimit, m_lastValidString))
                {
                    StartCoroutine(SetInputFieldOnVirtualKeyboard());
                }
            }

            m_IsInputtingText = true;

            // The can-drive delegate is registered only when a map manager exists and returns a
            // vehicle control; OnEditNameComplete removes it again.
            if (MapMgrBhv.HasInstance(false))
            {
                IVehicleControl playerCharacter = MapMgrBhv.Instance.GetVehicleControl();
                if (playerCharacter != null)
                {
                    playerCharacter.RegisterCanDriveDelegate(Delegate_CanDrive);
                }
            }
        }
        
        private bool Delegate_CanDrive()
        {
            return !CommonUiBhv.Instance.IsInputtingText;
        }

        public void OnDeselect()
        {
            m_IsInputtingText = false;
        }

        /// <summary>
        /// An empty field is refilled with the last accepted text instead of being accepted; for
        /// example, clearing "Ann" and completing leaves "Ann" both in the field and in the stored
        /// value.
        /// </summary>
        public void OnEditNameComplete()
        {
            if (string.IsNullOrEmpty(m_InputField.text))
            {
                m_InputField.text = m_lastValidString;
            }
            else
            {
                m_lastValidString = m_InputField.text;
            }

            m_IsInputtingText = false;
            
            AudioMgr.Instance.Play(AudioPathsBhv.MinorClickBack);

            if (MapMgrBhv.HasInstance(false))
            {
                IVehicleControl playerCharacter = MapMgrBhv.Instance.GetVehicleControl();
                if (playerCharacter != null)
                {
                    playerCharacter.UnregisterCanDriveDelegate(Delegate_CanDrive);
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            // A negative CancelAxis ends text entry on the field, but not while the virtual
            // keyboard is up, because that path completes through the coroutine.
            if (InputSystemBhv.Instance.GetAxis("CancelAxis") < 0f)
            {
                if (!PlatformMgr.Instance.VirtualKeyboardActive && IsInputtingText)
                {
                    m_InputField.DeactivateInputField();
                }
            }
        }
    }
}
