/*
 * Shows a modal whose buttons depend on its type: Ok, YesNo or YesNoCancel. OnScreenPushed copies
 * the type, the text and the callbacks from UiModalPushParams, then creates one localized button
 * per choice under the buttons container in a fixed order. The button getters rely on that order,
 * with index 0 for Ok or Yes, 1 for No and 2 for Cancel. They return null for buttons the type
 * lacks, so listener setup skips those buttons. Only cancel and the close button move the screen
 * to Closing here.
 */
using System;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Locale;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Screens
{
    public class UiModalBhv : UiScreenBhv
    {
        [Header("UI Modal")]
        [SerializeField]
        private UiModalType m_modalType = UiModalType.Ok;
        [SerializeField]
        private DataContextBhv m_dataContextBhv = null;

        [Header("UI Modal - Buttons")]
        [SerializeField]
        private GameObject m_buttonPrefab = null;
        [SerializeField]
        private GameObject m_buttonsGO = null;

        /// <summary>
        /// Callbacks for each button, copied from the push params; which ones are set depends on
        /// the factory method used.
        /// </summary>
        private Action m_okAction = null;
        private Action m_yesAction = null;
        private Action m_noAction = null;
        private Action m_cancelAction = null;

        // ----------------------------------------------------------------------

        private string TitleText
        {
            set
            {
                m_dataContextBhv.SetStringValue("title_text", value);
            }
        }

        private string BodyText
        {
            set
            {
                m_dataContextBhv.SetStringValue("body_text", value);
            }
        }

        private Button GetButton(int index)
        {
            // Reads the Button on the child at the given index; an index past the child count
            // throws.
            return m_buttonsGO.transform.GetChild(index).GetComponent<Button>();
        }

        private Button OkButton
        {
            get
            {
                return m_modalType == UiModalType.Ok ? GetButton(0) : null;
            }
        }

        private Button YesButton
        {
            get
            {
                return m_modalType == UiModalType.YesNo || m_modalType == UiModalType.YesNoCancel
                    ? GetButton(0) : null;
            }
        }

        private Button NoButton
        {
            get
            {
                return m_modalType == UiModalType.YesNo || m_modalType == UiModalType.YesNoCancel
                    ? GetButton(1) : null;
            }
        }

        private Button CancelButton
        {
            get
            {
                return m_modalType == UiModalType.YesNoCancel
                    ? GetButton(2) : null;
            }
        }

        // ----------------------------------------------------------------------

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void AddListeners()
        {
            base.AddListeners();

            // The null-conditional operator skips buttons the current type lacks; for example, a
            // YesNo modal gets no Ok or Cancel listener.
            OkButton   ?.onClick.AddListener(HandleButtonOk);
            YesButton  ?.onClick.AddListener(HandleButtonYes);
            NoButton   ?.onClick.AddListener(HandleButtonNo);
            CancelButton?.onClick.AddListener(HandleButtonCancel);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            OkButton   ?.onClick.RemoveListener(HandleButtonOk);
            YesButton  ?.onClick.RemoveListener(HandleButtonYes);
            NoButton   ?.onClick.RemoveListener(HandleButtonNo);
            CancelButton?.onClick.RemoveListener(HandleButtonCancel);
        }

        public override void OnScreenPushed(UiScreenPushParams pushParams)
        {
            // Instantiates the button prefab under the buttons container and sets the text on its
            // first child from the localization key; the order of creation fixes each button's
            // child index.
            void createButton(string locKey)
            {
                GameObject instance = Instantiate(m_buttonPrefab);
                GameObjectUtils.SetParent(instance, m_buttonsGO);
                instance.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Localization.Instance.GetString(locKey);
            }

            // set up text and actions from push params
            UiModalPushParams modalParams = (UiModalPushParams)pushParams;

            // The type is stored before any buttons are made, so both the switch and the getters
            // use the pushed type; pushParams must be UiModalPushParams, or the cast above throws.
            m_modalType = modalParams.modalType;

            m_okAction = modalParams.okAction;
            m_yesAction = modalParams.yesAction;
            m_noAction = modalParams.noAction;
            m_cancelAction = modalParams.cancelAction;

            // setup text contexts
            TitleText = modalParams.titleText;
            BodyText = modalParams.bodyText;

            // make buttons
            switch (m_modalType)
            {
                case UiModalType.Ok:
                    createButton("modal_button_ok");
                    break;

                case UiModalType.YesNo:
                    createButton("modal_button_yes");
                    createButton("modal_button_no");
                    break;

                case UiModalType.YesNoCancel:
                    createButton("modal_button_yes");
                    createButton("modal_button_no");
                    createButton("modal_button_cancel");
                    break;

                // An unrecognized type logs an error and returns before base.OnScreenPushed runs.
                default:
                    Debug.LogError($"Unrecognized {nameof(UiModalType)} \"{m_modalType}\".", gameObject);
                    return;
            }

            base.OnScreenPushed(pushParams);
        }

        // ----------------------------------------------------------------------

        private void HandleButtonOk()
        {
            // Ok, yes and no callbacks are invoked without a null check; the factory for each
            // type sets the callbacks its buttons use.
            m_okAction();
        }

        private void HandleButtonYes()
        {
            m_yesAction();
        }

        private void HandleButtonNo()
        {
            m_noAction();
        }

        private void HandleButtonCancel()
        {
            m_cancelAction?.Invoke();
            // The screen moves to Closing after the optional callback runs.
            ScreenState = UiScreenState.Closing;
        }

        /// <summary>
        /// The close button behaves exactly like cancel, calling the cancel callback when one is set.
        /// </summary>
        public void HandleCloseButton()
        {
            HandleButtonCancel();
        }
    }
}
