using System.Linq;
using Assets.Code.Game;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    /// <summary>
    /// Picks the results-screen ambience from the mode the player arrived from, combat or
    /// non-combat.
    /// </summary>
    public class HeroStoryResultsAmbienceBhv : 
        MonoBehaviour,
        IGameModeEnterStart,
        IGameModeExitComplete
    {
        #region Fields

        [SerializeField]
        private EventReference m_combatEventRef;

        [SerializeField] 
        private EventReference m_nonCombatEventRef;

        /// <summary>
        /// Set on entering combat and cleared after one use, so the combat ambience plays at most
        /// once per combat started from the intro.
        /// </summary>
        private bool m_canPlayCombatAmbience;

        #endregion

        #region Methods

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            GameModeType previousMode = Singleton<GameModeMgr>.Instance.GetPreviousMode();
            if (enteringGameMode == GameModeType.COMBAT)
            {
                // Since the combat screen is on its own game mode we only want to play the
                // combat results ambience when the previous mode is the intro.
                // (This will ignore combats resumptions -- otherwise they would also play the combat
                // ambience when they enter the results. It will also prevent double playing in the case where
                // we just finished combat, go to the results, click on home, and then go back into results.)
                m_canPlayCombatAmbience = previousMode == GameModeType.HERO_STORY_INTRO;
            }
            else if (enteringGameMode == GameModeType.RESULTS)
            {
                // Left as a null reference when no branch matches, for example results entered
                // from another mode, so nothing plays.
                EventReference eventRef = new();
                
                bool fromIntro = previousMode == GameModeType.HERO_STORY_INTRO;
                bool fromDriving = previousMode == GameModeType.DRIVING;
                bool fromCombat = previousMode == GameModeType.COMBAT;
                
                // The intro and driving routes take priority over the combat check and always use
                // the non-combat ambience.
                if (fromIntro || fromDriving)
                {
                    eventRef = m_nonCombatEventRef;
                }
                else if (fromCombat && m_canPlayCombatAmbience)
                {
                    // Go into results from the combat screen for the first time (has not been cleared yet), just
                    // play the combat ambience since it takes priority. Once played we switch the bool to false to
                    // ensure we don't play it again and only play it once.
                    m_canPlayCombatAmbience = false;
                    eventRef = m_combatEventRef;
                }
                
                // Skips playback when no branch picked an event, or when the picked event is
                // unassigned in the inspector.
                if (!eventRef.IsNull)
                {
                    Play(eventRef);
                }
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.RESULTS)
            {
                // Both events are stopped because this method does not record which one was
                // played.
                Stop(m_nonCombatEventRef);
                Stop(m_combatEventRef);
            }
        }

        private void Play(EventReference eventRef)
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef);
        }

        private void Stop(EventReference eventRef)
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Stop(eventRef, allowFadeout: false);
        }
    
        #endregion
    }
}
