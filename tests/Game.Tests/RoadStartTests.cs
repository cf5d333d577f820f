using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// The first run's road through the start: a new game enters DRIVING, the player drives the stagecoach into the start
    /// stop, whose boss select opens; a boss is chosen; the player drives on to the hero select stop, enters it, picks four
    /// heroes and confirms them, and drives on with that party into the ambush on the road to the next stop. The first run's
    /// party tutorial is shown in hero select.
    /// </summary>
    public class RoadStartTests
    {
        [Fact]
        public void NewGameDrivesToTheStartStopWhoseBossSelectOpens()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "reached BossSelect", "mode DRIVING", "boss select open" }, StartHarness.Run<RoadPlayer>(option: "start stop"));
        }

        [Fact]
        public void TheBossChosenAtTheStartStopIsTheRunsBoss()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "reached BossSelect", "mode DRIVING", "boss select open", "boss boss_a", "boss select closed" },
                StartHarness.Run<RoadPlayer>(option: "boss"));
        }

        [Fact]
        public void HeroSelectTakesThePartyPickedAndTheStagecoachDrivesOnIntoTheRoadsAmbush()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "reached BossSelect", "mode DRIVING", "boss select open", "boss boss_a", "boss select closed", "reached HeroSelect",
                "enter node screen open", "mode HERO_SELECT", "mode DRIVING", "party hero_a,hero_b,hero_c,hero_d", "mode COMBAT",
            }, StartHarness.Run<RoadPlayer>(option: "party", frames: 6000));
        }

        [Fact]
        public void TheFirstRunShowsThePartyTutorialInHeroSelect()
        {
            string[] seen = StartHarness.Run<RoadPlayer>(option: "tutorial", frames: 6000);
            Assert.Equal(new[] { "mode HERO_SELECT", "tutorial shown party_intro" }, seen[^2..]);
        }
    }

    // A player on the first run: past the menu's first-profile panel and disclaimer, new game; in DRIVING it holds W to
    // drive, picks the boss the boss select offers and continues, enters the hero select stop, double-clicks four heroes
    // into the party and confirms it, then drives on (into the road's battle). It notes each mode entered, each stop reached
    // and what it sees.
    public class RoadPlayer : StartedPlayer
    {
        private readonly string m_goal = Option;
        private int m_menuStep;
        private int m_wait;
        private GameModeType m_mode;
        private bool m_bossOpen, m_bossChosen, m_enterOpen, m_picked;
        private int m_drivingFrames;

        private void Awake()
        {
            EventManager.AddListener<EventReachedNode>(evt => Seen.Add("reached " + evt.m_NodeType.GetName()));
        }

        protected virtual void Update()
        {
            if (m_wait > 0) { m_wait--; return; }
            if (!Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            if (GameModeMgr.CurrentMode != m_mode && (GameModeMgr.CurrentMode == GameModeType.DRIVING || GameModeMgr.CurrentMode == GameModeType.HERO_SELECT || GameModeMgr.CurrentMode == GameModeType.COMBAT))
            {
                m_mode = GameModeMgr.CurrentMode;
                Seen.Add("mode " + m_mode.GetName());
                if (m_mode == GameModeType.COMBAT) Application.Quit();
            }
            if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU) Menu();
            else if (GameModeMgr.CurrentMode == GameModeType.DRIVING) Drive();
            else if (GameModeMgr.CurrentMode == GameModeType.HERO_SELECT) HeroSelect();
        }

        private void Menu()
        {
            var screen = FindObjectOfType<MainMenuUiScreenBhv>();
            switch (m_menuStep++)
            {
                case 0: if (!CreateFirstProfile(screen.transform)) m_menuStep--; break;
                case 1: Click(screen.transform.Find("disclaimerDirector/DisclaimerButton")); break;
                case 2: Click(screen.transform.Find("newGameButton")); break;
            }
        }

        private void Drive()
        {
            CommonUiBhv ui = CommonUiBhv.Instance;
            if (!m_bossOpen && ui.IsBossSelectActive)
            {
                m_bossOpen = true;
                Key(Keys.W, false);
                Seen.Add("boss select open");
                if (m_goal == "start stop") Application.Quit();
                return;
            }
            if (m_bossOpen && !m_bossChosen)
            {
                Transform boss = FindObjectOfType<Assets.Code.UI.Widgets.BossSelectWidgetBhv>().transform;
                foreach (Transform option in boss.Find("Options"))
                    if (option.gameObject.activeSelf) Click(option);
                Click(boss.Find("ContinueButton"));
                m_bossChosen = true;
                return;
            }
            if (m_bossChosen && m_bossOpen)
            {
                if (ui.IsBossSelectActive) return;
                m_bossOpen = false;
                Seen.Add("boss " + RunBhv.Instance.RunManager.Boss.m_Id);
                Seen.Add("boss select closed");
                if (m_goal == "boss") { Application.Quit(); return; }
            }
            if (!m_enterOpen && ui.IsEnterNodeScreenActive)
            {
                m_enterOpen = true;
                Key(Keys.W, false);
                Seen.Add("enter node screen open");
                Click(FindObjectOfType<Assets.Code.UI.Widgets.EnterNodeScreenWidgetBhv>().transform.Find("EnterButton"));
                return;
            }
            if (m_picked && Seen.Count > 0 && Seen[^1].StartsWith("reached ") && !Seen[^1].EndsWith("HeroSelect"))
            {
                Application.Quit();
                return;
            }
            if (m_picked && !Seen.Contains("party " + Party()))
                Seen.Add("party " + Party());
            // The player looks before driving off: a stop the stagecoach stands at opens its screen first.
            if (!ui.IsBossSelectActive && !ui.IsEnterNodeScreenActive && ++m_drivingFrames > 60) Key(Keys.W, true);
        }

        private void HeroSelect()
        {
            CommonUiBhv ui = CommonUiBhv.Instance;
            if (ui.IsTutorialArchiveDisplaying)
            {
                if (m_goal == "tutorial")
                {
                    // The tutorial the screen shows is marked viewed.
                    foreach (var viewed in Assets.Code.Tutorial.TutorialMgr.Instance.SaveInstance.ViewedTutorials) Seen.Add("tutorial shown " + viewed.GetName());
                    Application.Quit();
                    return;
                }
                Click(FindObjectOfType<Assets.Code.UI.Widgets.TutorialArchiveWidgetBhv>().transform.Find("CloseButton"));
                m_wait = 10;
                return;
            }
            if (m_picked) return;
            PickParty();
            m_picked = true;
        }

        private static string Party()
        {
            var names = new System.Collections.Generic.List<string>();
            foreach (var actor in CampaignBhv.Instance.Roster.GetPartyActors()) names.Add(actor.ActorDataId);
            names.Sort();
            return string.Join(",", names);
        }
    }
}
