/*
 * Plays one ambience event through AudioMgr while the HERO_STORY_INTRO game mode is active. It
 * starts when entry into that mode begins and stops without fadeout once the exit completes; all
 * other modes are ignored.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public class HeroStoryIntroAmbienceBhv : 
        MonoBehaviour,
        IGameModeEnterStart,
        IGameModeExitComplete
    {
        #region Fields
        
        [SerializeField]
        private EventReference m_eventRef;

        #endregion

        #region Methods

        /// <summary>
        /// isLoad is not used, so entering from a load plays exactly as a normal entry does.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.HERO_STORY_INTRO)
            {
                Play();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.HERO_STORY_INTRO)
            {
                Stop();
            }
        }

        private void Play()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_eventRef);
        }

        private void Stop()
        {
            // We stop immediately because we don't want the reward screen SFX to play.
            SingletonMonoBehaviour<AudioMgr>.Instance.Stop(m_eventRef, allowFadeout: false);
        }
    
        #endregion
    }
}
