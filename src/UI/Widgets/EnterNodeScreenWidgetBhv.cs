/*
 * Shows the prompt for entering a node. The screen is pushed with a label key, an action to run
 * and a flag for a candle reward. On open it sets the localized label and the candle flag and
 * tells the subtitles manager; the label is re-localized on language change. Submit input selects
 * the button when performed and acts when cancelled, both handled through OnInteractButton, which
 * closes the screen and then runs the stored action. The screen reports that it blocks screen
 * close.
 */
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Subtitles;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets {

    public class EnterNodeScreenPushParams : UiScreenPushParams {

        public string m_buttonString;
        public System.Action m_onButtonPress;
        public bool m_hasLootCandle;
        /// <summary>
        /// buttonCmd runs after the screen closes; buttonString is a localization key; hasCandle
        /// sets the candle reward flag.
        /// </summary>
        public EnterNodeScreenPushParams(System.Action buttonCmd, string buttonString, bool hasCandle) {
            m_onButtonPress = buttonCmd;
            m_buttonString = buttonString;
            m_hasLootCandle = hasCandle;
        }
    }

    public class EnterNodeScreenWidgetBhv : UiScreenWidgetBhv {

        public override bool IsBlockingScreenClose => true;

        [SerializeField]
        private UiScreenBhv m_screenBhv = null;

        [SerializeField]
        private DataContextBhv m_dataContextBhv = null;

        [SerializeField]
        private Button m_interactBtn = null;

        private System.Action m_interactCmd = null;

        public override void OnScreenOpenStart() {
            base.OnScreenOpenStart();

            // The screen must be pushed with EnterNodeScreenPushParams, since any other type gives
            // null here.
            var pushParams = m_screenBhv.PushParams as EnterNodeScreenPushParams;
            SetButtonString();

            m_interactCmd = pushParams.m_onButtonPress;
            m_dataContextBhv.SetBoolValue("candle_reward", pushParams.m_hasLootCandle);

            SingletonMonoBehaviour<SubtitlesMgr>.Instance.OnEnterNodeScreenStart();
        }

        public override void OnScreenCloseStart() {
            base.OnScreenCloseStart();

            SingletonMonoBehaviour<SubtitlesMgr>.Instance.OnEnterNodeScreenClose();
        }

        protected override void AddListeners() {
            base.AddListeners();
            InputSystemBhv.AddListener("Submit", HandleInputInteract);
        }

        protected override void RemoveListeners() {
            base.RemoveListeners();
            InputSystemBhv.RemoveListener("Submit", HandleInputInteract);
        }

        void HandleInputInteract(string action, InputActionDelegateValues values) {
            // get topmostscreen/is this the top screen?
            var topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            EnterNodeScreenWidgetBhv enterNodeWidget = null;
            // Input is ignored only when the top entry is a SCREEN-type entry whose object has no
            // EnterNodeScreenWidgetBhv; a null top entry or another order type lets it through.
            if (topScreen != null && topScreen.m_screenType == ScreenStackBhv.ScreenOrderType.SCREEN && !topScreen.m_screenObj.TryGetComponent(out enterNodeWidget)) {
                return;
            }

            // Performing Submit only highlights the button; the action runs on release (canceled),
            // and both can be handled in one call.
            if (values.m_performed) {
                //set selected thing to go to
                EventSystem.current.SetSelectedGameObject(m_interactBtn.gameObject);
            }
            if (values.m_canceled) {
                //close the current screen because you picked something
                OnInteractButton();
            }
        }

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj) {
            base.HandleEventLanguageFallbacksSet(obj);

            // The label is read again so it follows the new language fallbacks.
            SetButtonString();
        }

        private void SetButtonString() {
            var pushParams = m_screenBhv.PushParams as EnterNodeScreenPushParams;
            m_dataContextBhv.SetStringValue(
                "node_button_label",
                Singleton<Localization>.Instance.GetString(pushParams.m_buttonString)
                );
        }

        public void OnInteractButton() {
            SingletonMonoBehaviour<GameUIBhv>.Instance.SetAutosaveThrobberActive(false);
            // The button is disabled before closing so it cannot be clicked again while the screen
            // closes.
            m_interactBtn.interactable = false;
            m_screenBhv.ForceCloseScreen();
            // With no action stored, the interaction only closes the screen and plays the click
            // sound.
            m_interactCmd?.Invoke();

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.NodeClickToEnter);
        }
    }
}
