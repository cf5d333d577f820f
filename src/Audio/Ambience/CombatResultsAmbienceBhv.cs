/*
 * Plays the results ambience only on the first RESULTS entry that directly follows COMBAT, and
 * only when that COMBAT was not entered from HERO_STORY_INTRO. It stops the ambience when RESULTS
 * is exited. Unlike the other ambience components, Play and Stop here do not check whether the
 * event reference is set.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public class CombatResultsAmbienceBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        #region Private Members

        [SerializeField]
        private EventReference m_eventRef;

        /// <summary>
        /// This is a one-shot flag. Entering COMBAT from HERO_STORY_INTRO sets it false, so the
        /// RESULTS that follows stays silent. Entering COMBAT from any other mode sets it true, and
        /// the first RESULTS entry plays the ambience and clears the flag.
        /// </summary>
        private bool m_canPlayAmbience;

        #endregion

        #region GameMode Interface

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // The previous mode is read up front, because both branches depend on it.
            GameModeType beforeMode = Singleton<GameModeMgr>.Instance.GetPreviousMode();

            // Ambience should not be played through every iteration.
            if (enteringGameMode == GameModeType.COMBAT)
            {
                m_canPlayAmbience = beforeMode != GameModeType.HERO_STORY_INTRO;
            }
            else if (enteringGameMode == GameModeType.RESULTS && beforeMode == GameModeType.COMBAT && m_canPlayAmbience)
            {
                // Prevent result from entering multiple times.
                m_canPlayAmbience = false;
                Play();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.RESULTS)
            {
                Stop();
            }
        }

        #endregion

        #region Private Functions

        private void Play()
        {
            AudioMgr.Instance.Play(m_eventRef);
        }

        private void Stop()
        {
            AudioMgr.Instance.Stop(m_eventRef, true);
        }

        #endregion
    }
}
