/*
 * Plays the hero-select ambience on entering HERO_SELECT and stops it on leaving. Both steps are
 * skipped when no event reference is assigned.
 */
using Assets.Code.Game;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public class HeroSelectAmbienceBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        #region Editor

        [SerializeField]
        private EventReference m_eventRef;

        #endregion

        #region GameMode Interface

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Entering any other game mode is ignored here.
            if (enteringGameMode == GameModeType.HERO_SELECT)
                Play();
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.HERO_SELECT)
                Stop();
        }

        #endregion

        #region Private Functions

        private void Play()
        {
            if (!m_eventRef.IsNull)
            {
                AudioMgr.Instance.Play(m_eventRef);
            }
        }

        private void Stop()
        {
            if (!m_eventRef.IsNull)
            {
                AudioMgr.Instance.Stop(m_eventRef, true);
            }
        }

        #endregion
    }
}
