/*
 * Forwards main menu queries and commands to the inspector-assigned MainMenuUiScreenBhv and
 * derives a few flags from it, the current game mode and two editor prefs.
 */
using Assets.Code.Game;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;

namespace Assets.Code.UI.Managers
{
    /// <summary>
    /// Singleton holding no state of its own beyond the screen reference.
    /// </summary>
    public class MainMenuUiBhv : SingletonMonoBehaviour<MainMenuUiBhv>
    {
        // Inspector Fields
#pragma warning disable 0649
        [UnityEngine.SerializeField]
        private MainMenuUiScreenBhv m_mainMenuBhv;
#pragma warning restore 0649

        public bool InMainMenuAndHasDisclaimerShown
        {
            // False outside MAIN_MENU even when the disclaimer has been shown.
            get { return GameModeMgr.CurrentMode == GameModeType.MAIN_MENU && HasDisclaimerShown; }
        }

        public bool HasDisclaimerShown
        {
            get
            {
                // Always show MainMenu if we have editor devFlag set to false
                if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_DISCLAIMER) ||
                   TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_START_SCREEN))
                {
                    // Either pref returns true before the menu screen is consulted.
                    return true;
                }

                // Show MainMenu if we are currently in the progress of loading the first game/cinematic and are past the disclaimer
                return m_mainMenuBhv.HasDisclaimerShown && !m_mainMenuBhv.IsPlayingOpenTimeline;
            }
        }

        public bool IsMainMenuTitleVisibleForAudio
        {
            get
            {
                // Always show MainMenu if we have editor devFlag set to false
                if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_DISCLAIMER) ||
                   TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_START_SCREEN))
                {
                    return true;
                }

                // Unlike HasDisclaimerShown, a playing opening timeline does not clear this. For
                // example, in MAIN_MENU with the disclaimer shown and the timeline playing, this
                // returns true while HasDisclaimerShown returns false.
                return GameModeMgr.CurrentMode == GameModeType.MAIN_MENU && m_mainMenuBhv.HasDisclaimerShown;
            }
        }

        /// <summary>
        /// Plain pass-throughs; m_mainMenuBhv must be assigned in the inspector or these members
        /// throw.
        /// </summary>
        public bool IsInputtingText { get { return m_mainMenuBhv.IsInputtingText; } }

        public bool IsLoadingGameOrCinematic { get { return m_mainMenuBhv.IsLoadingGameOrCinematic; } }

        public void UpdateMainMenuProfileItems()
        {
            m_mainMenuBhv.UpdateProfileItems();
        }

        public void OnMainMenuOptionsActive(bool optionsActive)
        {
            m_mainMenuBhv.OnMainMenuOptionsActive(optionsActive);
        }

        public bool IsProfileSelectWindowActive()
        {
            return m_mainMenuBhv.IsProfileSelectWindowActive();
        }

        public void CloseProfilePanels()
        {
             m_mainMenuBhv.CloseProfilePanels();
        }

        public bool IsCinematicPanelActive()
        {
            return m_mainMenuBhv.IsCinematicPanelActive();
        }

        public void CloseCinematicPanel()
        {
            m_mainMenuBhv.CloseCinematicPanelIfActive();
        }

        public void SetMainMenuSelectablesInteractable(bool interactable)
        {
            m_mainMenuBhv.SetMainMenuSelectablesEnabled(interactable);
        }
    }
}
