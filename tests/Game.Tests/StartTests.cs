using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Code.Game;
using Assets.Code.Profile;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Video;
using LoadingSequencer.Src;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The start behind the licence check: Program.Main plays the intro, installs every system and loads the main menu, where
    /// analytics signs in, the quit button through its confirmation ends the start, and new game opens the run's cinematic.
    /// Each run happens in a fresh copy of the game and engine (StartHarness).
    /// </summary>
    public class StartTests
    {
        // The loading scene's intro plays to its end without a mode change while the install waits, then every system is
        // installed and the main menu entered with its music and ambience and a current profile; no event reference is found invalid.
        [Fact]
        public void TheStartPlaysTheIntroAndReachesTheMainMenuWithItsSystems()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "intro played to its end", "GameInstaller Loaded", "MainMenuSystemsInstaller Loaded", "MainMenuUiBhv installed",
                "mode MAIN_MENU", "audio music/main_menu, ambience/main_menu", "current profile",
            }, StartHarness.Run<MenuPlayer>());
        }

        // Analytics signs in and sends its events (the profile created at the menu's first-profile panel among them).
        [Fact]
        public void AnalyticsSignsInAndSendsItsEvents()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "logged: Analytics authentication successful", "logged: Event sent" }, StartHarness.Run<MenuPlayer>(option: "analytics"));
        }

        // The main menu's quit button opens its confirmation; confirming quits the game.
        [Fact]
        public void TheMainMenusQuitButtonEndsTheGameThroughItsConfirmation()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "confirmation shown" }, StartHarness.Run<MenuPlayer>(option: "quit"));
        }

        // New game with no run to continue, on a profile that has not seen the intro: the game plays the intro cinematic
        // in the CINEMATIC mode with its subtitle; a key pressed shows its skip prompt, Space held skips it before its end, and driving follows.
        [Fact]
        public void TheMainMenusNewGameButtonStartsTheRunWithItsIntroCinematic()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "mode CINEMATIC", "video BossSelect", "subtitle: The road waits, and so does what rules at its end.", "skip prompt shown", "skipped", "mode DRIVING" },
                StartHarness.Run<MenuPlayer>(option: "new run"));
        }
    }

    // A player at the main menu. By default it notes the intro and, once MAIN_MENU is entered, what was installed and the menu's
    // music and ambience playing (and any event reference found invalid), then closes the game. Otherwise it continues past the
    // first-profile panel and then: for "analytics", closes the game once the sign-in and an event sent are logged; for "quit",
    // continues past the disclaimer, presses quit and confirms; for
    // "new run", continues past the disclaimer, presses new game and, once the cinematic mode is entered, notes it and closes the game.
    public class MenuPlayer : StartedPlayer
    {
        private int m_step, m_skip = -1;
        private bool m_intro;
        private readonly List<string> m_analytics = new List<string>();

        private void Awake()
        {
            if (Option == null) Application.logMessageReceived += (message, stack, type) => { if (message.Contains("Invalid EventReference")) Seen.Add(message); };
            if (Option != "analytics") return;
            Application.logMessageReceived += (message, stack, type) =>
            {
                string seen = message == "Analytics authentication successful" ? "logged: " + message
                    : Regex.IsMatch(message, "^Event [0-9a-f]{32} sent$") ? "logged: Event sent" : null;
                if (seen != null && !m_analytics.Contains(seen)) m_analytics.Add(seen);
            };
        }

        private void Update()
        {
            if (Option == null) NoteTheIntro();
            if (m_analytics.Count == 2)
            {
                Seen.AddRange(m_analytics);
                m_analytics.Clear();
                Application.Quit();
            }
            if (Option == "new run" && m_skip >= 0) { SkipTheCinematic(); return; }
            if (Option == "new run" && GameModeMgr.CurrentMode == GameModeType.CINEMATIC && !Singleton<GameModeMgr>.Instance.IsChangingState())
            {
                Seen.Add("mode " + GameModeMgr.CurrentMode.GetName());
                var video = VideoPlayerControllerBhv.Instance.GetComponent<UnityEngine.Video.VideoPlayer>();
                if (VideoPlayerControllerBhv.Instance.IsPlaying) Seen.Add("video " + video.clip.name);
                video.loopPointReached += _ => Seen.Add("played to its end");
                m_skip = 0;
            }
            if (GameModeMgr.CurrentMode != GameModeType.MAIN_MENU || Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            var screen = FindObjectOfType<MainMenuUiScreenBhv>();
            switch (m_step++)
            {
                case 0 when Option == null:
                    var installer = (MonoBehaviourInstaller)Globals.MainInstaller;
                    var menuInstaller = FindObjectOfType<MainMenuSystemsInstaller>();
                    Seen.Add("GameInstaller " + installer.State);
                    Seen.Add("MainMenuSystemsInstaller " + menuInstaller.State);
                    if (menuInstaller.Systems.Get<MainMenuUiBhv>(createIfMissing: false) != null) Seen.Add("MainMenuUiBhv installed");
                    Seen.Add("mode " + GameModeMgr.CurrentMode.GetName());
                    Seen.Add("audio " + string.Join(", ", new[] { "music/main_menu", "ambience/main_menu" }.Where(e => Assets.Code.Audio.AudioEventUtils.IsEventPlaying("event:/" + e))));
                    if (ProfileBhv.Instance.GetCurrentProfile() != null) Seen.Add("current profile");
                    Application.Quit();
                    break;
                case 0: if (!CreateFirstProfile(screen.transform)) m_step--; break;
                case 1 when Option != "analytics": Click(screen.transform.Find("disclaimerDirector/DisclaimerButton")); break;
                case 2 when Option == "new run": Click(screen.transform.Find("newGameButton")); break;
                case 2 when Option == "quit": Click(screen.transform.Find("buttonsGO/ExitButton")); break;
                case 3 when Option == "quit":
                    var dialog = FindObjectOfType<Assets.Code.UI.Widgets.ConfirmationDialogBhv>();
                    if (dialog == null) { m_step--; break; }
                    Seen.Add("confirmation shown");
                    Click(dialog.transform.Find("ConfirmButton"));
                    break;
            }
        }

        // The cinematic: a key (X) pressed and let go shows the skip prompt, then Space held until the cinematic is left; quits in
        // DRIVING.
        private void SkipTheCinematic()
        {
            switch (m_skip++)
            {
                case 0: Key(UnityEngine.InputSystem.Key.X, true); break;
                case 1: Key(UnityEngine.InputSystem.Key.X, false); break;
                case 2:
                    // The cinematic's subtitle (its row in cinematic_subtitles.Group.csv, from its start) on the shown subtitles canvas.
                    var subtitles = FindObjectOfType<Assets.Code.Subtitles.CinematicSubtitlesMgr>().transform;
                    if (subtitles.Find("Canvas").GetComponent<Canvas>().enabled)
                        Seen.Add("subtitle: " + subtitles.Find("dataContextBhv").GetComponent<Assets.Code.Data.DataContextBhv>().GetStringValue("subtitles_text"));
                    if (FindObjectOfType<VideoSkipScreenWidgetBhv>() != null) Seen.Add("skip prompt shown");
                    Key(UnityEngine.InputSystem.Key.Space, true);
                    break;
                case 3:
                    if (GameModeMgr.CurrentMode == GameModeType.CINEMATIC) { m_skip--; break; }
                    Seen.Add("skipped");
                    Key(UnityEngine.InputSystem.Key.Space, false);
                    break;
                case 4:
                    if (GameModeMgr.CurrentMode != GameModeType.DRIVING || Singleton<GameModeMgr>.Instance.IsChangingState()) { m_skip--; break; }
                    Seen.Add("mode DRIVING");
                    Application.Quit();
                    break;
            }
        }

        // The loading scene's intro: seen playing, then seen ended by the video player.
        private void NoteTheIntro()
        {
            var video = VideoPlayerControllerBhv.HasInstance(false) ? VideoPlayerControllerBhv.Instance : null;
            if (video != null && video.IsPlaying && video.GetComponent<UnityEngine.Video.VideoPlayer>().clip.name == "Intro") m_intro = true;
            else if (m_intro && video != null && !video.IsPlaying) { Seen.Add("intro played to its end"); m_intro = false; }
        }
    }
}
