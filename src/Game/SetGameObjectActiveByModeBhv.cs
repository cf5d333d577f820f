/*
 * Shows or hides its GameObject and raises UnityEvents according to the game mode. The mode-enter
 * callback, the mode-exit callback (when enabled), Awake and the Execute context-menu command all
 * go through EvaluateMode. EvaluateMode tests the mode's flag against a serialized bit mask, can
 * invert the result, and forces it to false on exit. m_WasModeActive holds the last result, so the
 * events fire only when that result changes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Assets.Code.Game
{
    public class SetGameObjectActiveByModeBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        [SerializeField]
        [Utils.Attributes.Flag(typeof(GameModeType), true)]
        private int m_ActiveOnModeTypeMask = 0;

        [SerializeField]
        private bool m_InvertMask = false;

        [SerializeField]
        private bool m_UpdateOnExit = true;

        [SerializeField]
        private bool m_ChangeGameObjectActive = true;

        /// <summary>
        /// Starts true, so a first evaluation that yields false fires m_OnModeDeactive, while a
        /// first result of true fires nothing.
        /// </summary>
        private bool m_WasModeActive = true;

        [Header("Unity Events")]
        [SerializeField]
        private UnityEvent m_OnModeActive;
        [SerializeField]
        private UnityEvent m_OnModeDeactive;

        #region Mode Changes

        #region IGameModeEnterStart
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            EvaluateMode(enteringGameMode, true);
        }
        #endregion IGameModeEnterStart

        #region IGameModeExitComplete
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (!m_UpdateOnExit)
                return;

            EvaluateMode(exitingGameMode, false);
        }
        #endregion IGameModeExitComplete

        private void EvaluateMode(GameModeType currentMode, bool enteringMode)
        {
            // Example: mask 0b0101 with a mode flag of 0b0100 gives a nonzero AND, so the mode
            // counts as active; a flag of 0b0010 gives zero, so it does not.
            bool isModeActive = (currentMode.m_flag & m_ActiveOnModeTypeMask) != 0;

            if (m_InvertMask)
            {
                isModeActive = !isModeActive;
            }

            // If we're exiting this mode, then force the "mode" to change to false.
            // This eg addresses the main menu case (since the main menu isn't given
            // a non-null "exit" mode), since just checking "isModeActive" for the
            // exit mode fails since the new mode won't have one of our flags.
            if (isModeActive && !enteringMode)
            {
                isModeActive = false;
            }

            // The object's active state is written on every evaluation, even when the result is
            // unchanged; only the events are gated by m_WasModeActive.
            if (m_ChangeGameObjectActive)
            {
                gameObject.SetActive(isModeActive);
            }

            if (isModeActive != m_WasModeActive)
            {
                if (isModeActive)
                {
                    m_OnModeActive.Invoke();
                }
                else
                {
                    m_OnModeDeactive.Invoke();
                }
                m_WasModeActive = isModeActive;
            }
        }

        private void OnDisable()
        {

        }

        #endregion Mode Changes

        [ContextMenu("Execute")]
        public void Execute()
        {
            // Lets the check be rerun from the inspector context menu against the current mode.
            EvaluateMode(GameModeMgr.CurrentMode, true);
        }

        private void Awake()
        {
            // Evaluates once on Awake against GameModeMgr.CurrentMode, so the object starts in the
            // right state before any mode callback arrives.
            EvaluateMode(GameModeMgr.CurrentMode, true);
        }
    }
}
