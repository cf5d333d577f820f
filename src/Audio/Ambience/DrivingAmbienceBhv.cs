/*
 * Starts the configured FMOD event through AudioMgr when the game mode manager begins entering
 * driving, and stops it once leaving driving completes. Because it reacts only to the DRIVING
 * mode, other mode changes leave the ambience untouched.
 */
using Assets.Code.Game;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    /// <summary>
    /// Plays the driving ambience only while the driving mode is active.
    /// </summary>
    public class DrivingAmbienceBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        #region Editor

        [SerializeField]
        private EventReference m_eventRef;

        #endregion

        #region GameMode Interface

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.DRIVING)
                Play();
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING)
                Stop();
        }

        #endregion

        #region Private Functions

        private void Play()
        {
            // An unassigned event reference makes both Play and Stop do nothing.
            if (!m_eventRef.IsNull)
            {
                AudioMgr.Instance.Play(m_eventRef);
            }
        }

        private void Stop()
        {
            if (!m_eventRef.IsNull)
            {
                // Stopped with fade-out, like the other ambiences.
                AudioMgr.Instance.Stop(m_eventRef, true);
            }
        }

        #endregion
    }
}
