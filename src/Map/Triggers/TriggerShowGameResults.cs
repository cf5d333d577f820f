/*
 * Hides the driving UI, reveals the coach torch, opens the game results screen and raises a
 * game-results-shown event. It reports itself as executing while the screen is pending or active,
 * using a pending flag that Update clears once the screen reports active. On completion it
 * activates the torch and rechecks mouse driving.
 */
using System;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Shows the game results screen.
    /// </summary>
    [Serializable]
    public class TriggerShowGameResults : TriggerBhv
    {
        // - FIELDS - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        // variables
        private bool m_waitingToShow;


        // - FUNCTIONS- - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        /// <summary>
        /// Execute Trigger logic
        /// Show the game results screen.
        /// </summary>
        public override void Execute()
        {
            SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(false);

            SingletonMonoBehaviour<GameUIBhv>.Instance.RevealStageCoachTorch();
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowGameResultsScreen();

            m_waitingToShow = true;

            // Raised right after the screen is requested, before the screen necessarily reports
            // itself active.
            EventGameResultsShown.Trigger();
        }

        private void Update()
        {
            // Without this pending flag, IsExecuting could return false in the frames before the
            // screen opens and end execution early.
            if (m_waitingToShow && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsGameResultsActive)
            {
                m_waitingToShow = false;
            }
        }

        /// <summary>
        /// Whether the game results are pending or still shown.
        /// </summary>
        public override bool IsExecuting()
        {
            return m_waitingToShow || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsGameResultsActive;
        }

        public override void OnExecuteComplete()
        {
            SingletonMonoBehaviour<GameUIBhv>.Instance.ActivateStageCoachTorch();

            SingletonMonoBehaviour<GameUIBhv>.Instance.CheckToEnableMouseDriving();
        }

        public override void OnLeave()
        {
        }
    }
}
