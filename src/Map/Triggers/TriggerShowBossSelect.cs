/*
 * Hides the driving UI and opens the boss select screen, then reports itself as executing until
 * that screen has opened and closed again. m_waitingToShow covers the gap between the request and
 * the screen becoming active, and Update clears it once the screen reports active. After Execute,
 * it listens for the signature VFX event and plays the optional director; OnLeave removes that
 * listener. On completion it activates the coach torch and rechecks mouse driving.
 */
using System;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine.Playables;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Shows the boss select screen.
    /// </summary>
    [Serializable]
    public class TriggerShowBossSelect : TriggerBhv
    {
        // - FIELDS - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        // variables
        private bool m_waitingToShow;
        [UnityEngine.SerializeField] private PlayableDirector m_signatureVfxDirector;

        // - FUNCTIONS- - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        /// <summary>
        /// Execute Trigger logic
        /// Show the boss select screen.
        /// </summary>
        public override void Execute()
        {
            SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(false);
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowBossSelectScreen();

            EventManager.AddListener<EventBossSelectSignatureVfx>(HandleEventBossSelectSignatureVfx);

            m_waitingToShow = true;
        }

        private void Update()
        {
            // The pending flag is cleared only after the screen is seen active, so IsExecuting
            // stays true during the frames before the screen opens.
            if (m_waitingToShow && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsBossSelectActive)
            {
                m_waitingToShow = false;
            }
        }

        /// <summary>
        /// Whether the boss select is pending or still shown.
        /// </summary>
        public override bool IsExecuting()
        {
            return m_waitingToShow || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsBossSelectActive;
        }

        public override void OnLeave()
        {
            EventManager.RemoveListener<EventBossSelectSignatureVfx>(HandleEventBossSelectSignatureVfx);
        }

        public override void OnExecuteComplete()
        {
            SingletonMonoBehaviour<GameUIBhv>.Instance.ActivateStageCoachTorch();
            SingletonMonoBehaviour<GameUIBhv>.Instance.CheckToEnableMouseDriving();
        }

        private void HandleEventBossSelectSignatureVfx(EventBossSelectSignatureVfx obj)
        {
            // The director is optional; if none is assigned, the event is ignored.
            if (m_signatureVfxDirector != null)
            {
                m_signatureVfxDirector.Play();
            }
        }
    }
}
