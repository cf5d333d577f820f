/*
 * Runs the credits screen. The list scrolls down on its own after a spell without user dragging,
 * and holding any key fills a progress bar that closes the screen when full. Opening resets the
 * scroll to the top, clears the hold state and registers the AnyKey listener, which maps press and
 * release to OnExitHeld and OnExitRelease. Drag callbacks pause and resume the autoscroll. Update
 * advances both timers with unscaled time, so they run even when time scale is zero. When the
 * close completes, the hold audio stops and CommonUiBhv is notified.
 */
using Assets.Code.Audio;
using FMODUnity;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Math;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Utils;

namespace Assets.Code.UI.Widgets
{
    public class CreditsScreenWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField]
        private UiScreenBhv m_screenBhv;

        [SerializeField]
        private float m_inactiveDurationBeforeAutoscroll = 2.5f;
        [SerializeField]
        private float m_scrollSpeed = 1;

        [SerializeField]
        private ScrollRect m_creditsScroll;

        [SerializeField]
        private float m_exitScreenSkipLength = 1;

        [SerializeField]
        private Image m_exitProgressBar;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_ownersLabel;

        private bool m_userDragging = false;
        private bool m_userDraggingComplete = false;

        /// <summary>
        /// Per-frame step factor. With m_scrollSpeed at 1, each frame moves 0.0001 of the
        /// normalized range, so a full pass from top to bottom takes 10000 frames; the step does
        /// not depend on frame time.
        /// </summary>
        private float m_autoscrollScaler = 0.0001f;
        private float m_accInactiveTime = 0f;

        private float m_holdProgressTime = 0f;
        private bool m_exitHeld = false;
        
        private EventReference HoldEventRef => AudioPathsBhv.StoryChoiceHold;

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            InputSystemBhv.AddListener("AnyKey", HandleSkipAction);
            m_accInactiveTime = 0f;
            m_exitHeld = false;
            m_holdProgressTime = 0f;
            m_creditsScroll.verticalNormalizedPosition = 1f;

            // Setting both flags to true means a drag has just finished, so autoscroll begins once
            // m_inactiveDurationBeforeAutoscroll (2.5 s by default) has passed.
            m_userDragging = true;
            m_userDraggingComplete = true;

            // The random result picks one of two fixed orderings of the owner names.
            if (RandomContainer.Range(RandomIdentifier.UI,0, 2) == 0)
            {
                m_ownersLabel.text = "Alex Rowan & Sam Hollis";
            }
            else
            {
                m_ownersLabel.text = "Sam Hollis & Alex Rowan";
            }
        }

        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            InputSystemBhv.RemoveListener("AnyKey", HandleSkipAction);
        }

        public override void OnScreenCloseCompleted()
        {
            base.OnScreenCloseCompleted();
            AudioParamUtils.StopClickToHoldAudio(HoldEventRef);
            SingletonMonoBehaviour<CommonUiBhv>.Instance.OnCreditsClosed();
        }

        protected override void Update()
        {
            if (m_userDraggingComplete)
            {
                // Counts time since the last drag ended. When it passes the threshold, autoscroll
                // is released and the timer restarts; it keeps cycling harmlessly while no drag
                // happens.
                m_accInactiveTime += Time.unscaledDeltaTime;

                if (m_accInactiveTime > m_inactiveDurationBeforeAutoscroll)
                {
                    m_userDragging = false;
                    m_accInactiveTime = 0f;
                }
            }

            if (!m_userDragging)
            {
                m_creditsScroll.verticalNormalizedPosition -= m_scrollSpeed * m_autoscrollScaler;
            }

            if (m_exitHeld)
            {
                m_exitProgressBar.gameObject.SetActive(true);
                m_holdProgressTime += Time.unscaledDeltaTime;
            }
            else
            {
                m_exitProgressBar.gameObject.SetActive(false);
            }

            // For example, with m_exitScreenSkipLength at 1, a 0.4 s hold gives a fill of 0.4.
            // Once the fill reaches 1, the close is requested.
            m_exitProgressBar.fillAmount = m_holdProgressTime / m_exitScreenSkipLength;

            if (m_exitProgressBar.fillAmount >= 1)
            {
                m_screenBhv.TryCloseScreen();
            }
        }

        /// <summary>
        /// Pauses autoscroll and stops the inactivity timer until OnUserDraggingComplete is called.
        /// </summary>
        public void OnUserDragging()
        {
            m_userDragging = true;
            m_userDraggingComplete = false;
            m_accInactiveTime = 0f;
        }

        public void OnUserDraggingComplete()
        {
            m_userDraggingComplete = true;
            m_accInactiveTime = 0f;
        }

        public void OnExitHeld()
        {
            m_exitHeld = true;
            m_holdProgressTime = 0;
            AudioParamUtils.StartClickToHoldAudio(HoldEventRef);
        }

        public void OnExitRelease()
        {
            m_exitHeld = false;
            m_holdProgressTime = 0;
            AudioParamUtils.StopClickToHoldAudio(HoldEventRef);
        }

        /// <summary>
        /// Only the start and cancel phases matter here; the performed phase is ignored.
        /// </summary>
        private void HandleSkipAction(string actionName, InputActionDelegateValues values)
        {
            if (values.m_started)
            {
                OnExitHeld();
            }
            else if (values.m_canceled)
            {
                OnExitRelease();
            }
        }
    }
}
