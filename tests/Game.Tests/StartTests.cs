using System;
using System.IO;
using System.Reflection;
using Assets.Code.Game;
using Assets.Code.Profile;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Video;
using Game.Tests.Core;
using LoadingSequencer.Src;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The start behind the licence check: Program.Main installs every system, loads the main menu, signs in to analytics,
    /// opens the user report screen on F8, and the menu's quit button, through its confirmation, ends the start. Quitting
    /// ends the player for good, so the run happens in a fresh copy of the game and engine, in a working folder holding a
    /// copy of the shipped Data folder.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void TheStartReachesTheMainMenuWhereF8OpensTheUserReportAnalyticsSignsInAndQuitEndsIt()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "intro played to its end", "GameInstaller Loaded", "MainMenuSystemsInstaller Loaded", "MainMenuUiBhv installed",
                "mode MAIN_MENU", "current profile", "user report screen pushed on Pause, paused", "user report screen closed, running",
                "logged: Analytics authentication successful", "logged: Event sent",
            }, StartHarness.Run<MenuPlayer>());
        }

        // New game with no run to continue, on a profile that has not seen the intro: the game plays the intro cinematic
        // in the CINEMATIC mode (driving follows it).
        [Fact]
        public void TheMainMenusNewGameButtonStartsTheRunWithItsIntroCinematic()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "mode CINEMATIC", "video BossSelect" }, StartHarness.Run<MenuPlayer>(option: "new run"));
        }
    }

    // A player at the main menu: once MAIN_MENU is entered it notes what was installed, then continues past the
    // first-profile panel and the disclaimer, presses F8 for the user report screen and closes it, presses quit and confirms.
    // Or, for a new run, presses new game and, once the cinematic mode is entered, notes it and closes the game.
    public class MenuPlayer : StartedPlayer
    {
        private readonly bool m_newRun = Option == "new run";
        private int m_step;
        private bool m_intro;
        private readonly System.Collections.Generic.List<string> m_analytics = new System.Collections.Generic.List<string>();

        private void Awake()
        {
            Application.logMessageReceived += (message, stack, type) =>
            {
                // The analytics sign-in and each event sent (the profile created at the first-profile panel among them).
                if (message == "Analytics authentication successful") m_analytics.Add("logged: " + message);
                else if (System.Text.RegularExpressions.Regex.IsMatch(message, "^Event [0-9a-f]{32} sent$")) m_analytics.Add("logged: Event sent");
            };
        }

        private void Update()
        {
            // The loading scene's intro: seen playing, then seen ended by the video player.
            var video = VideoPlayerControllerBhv.HasInstance(false) ? VideoPlayerControllerBhv.Instance : null;
            if (!m_newRun && video != null && video.IsPlaying && video.GetComponent<UnityEngine.Video.VideoPlayer>().clip.name == "Intro") m_intro = true;
            else if (m_intro && video != null && !video.IsPlaying) { Seen.Add("intro played to its end"); m_intro = false; }
            if (m_newRun && m_step == 4 && GameModeMgr.CurrentMode == GameModeType.CINEMATIC && !Singleton<GameModeMgr>.Instance.IsChangingState())
            {
                Seen.Add("mode " + GameModeMgr.CurrentMode.GetName());
                if (VideoPlayerControllerBhv.Instance.IsPlaying) Seen.Add("video " + VideoPlayerControllerBhv.Instance.GetComponent<UnityEngine.Video.VideoPlayer>().clip.name);
                Application.Quit();
            }
            if (GameModeMgr.CurrentMode != GameModeType.MAIN_MENU || Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            if (m_newRun && m_step == 0) m_step = 1;
            var screen = FindObjectOfType<MainMenuUiScreenBhv>();
            ScreenStackBhv stack = ScreenStackBhv.Instance;
            switch (m_step++)
            {
                case 0:
                    var installer = (MonoBehaviourInstaller)Globals.MainInstaller;
                    var menuInstaller = FindObjectOfType<MainMenuSystemsInstaller>();
                    Seen.Add("GameInstaller " + installer.State);
                    Seen.Add("MainMenuSystemsInstaller " + menuInstaller.State);
                    if (menuInstaller.Systems.Get<MainMenuUiBhv>(createIfMissing: false) != null) Seen.Add("MainMenuUiBhv installed");
                    Seen.Add("mode " + GameModeMgr.CurrentMode.GetName());
                    if (ProfileBhv.Instance.GetCurrentProfile() != null) Seen.Add("current profile");
                    break;
                case 1:
                    // The first-profile panel's create button continues once a name is typed.
                    var name = screen.transform.Find("gdprDirector/Name").GetComponent<TMPro.TMP_InputField>();
                    if (name.text == "") { name.text = "Darkest"; m_step--; break; }
                    Click(screen.transform.Find("gdprDirector/ContinueButton"));
                    break;
                case 2: Click(screen.transform.Find("disclaimerDirector/DisclaimerButton")); break;
                case 3 when m_newRun: Click(screen.transform.Find("newGameButton")); break;
                case 3: Key(UnityEngine.InputSystem.Key.F8, true); break;
                case 4:
                    if (stack.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) == 0) { m_step--; break; }
                    if (stack.GetLayerScreen<UserReportingUiBhv>(ScreenStackBhv.Layer.Pause, 0) != null && Time.timeScale == 0f)
                        Seen.Add("user report screen pushed on Pause, paused");
                    Key(UnityEngine.InputSystem.Key.F8, false);
                    SingletonMonoBehaviour<CommonUiBhv>.Instance.HideUserReportScreen();
                    break;
                case 5:
                    if (stack.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) != 0) { m_step--; break; }
                    if (Time.timeScale == 1f) Seen.Add("user report screen closed, running");
                    break;
                case 6: Click(screen.transform.Find("buttonsGO/ExitButton")); break;
                case 7:
                    Seen.AddRange(m_analytics);
                    Click(FindObjectOfType<Assets.Code.UI.Widgets.ConfirmationDialogBhv>().transform.Find("ConfirmButton"));
                    break;
            }
        }
    }
}
