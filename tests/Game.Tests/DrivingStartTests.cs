using System.Linq;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.Generation;
using Assets.Code.Run;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A run from the main menu: new game enters DRIVING on a region the game generates itself, and the pause menu's return
    /// to the main menu ends the run; continue enters the mode the run's save names.
    /// </summary>
    public class DrivingStartTests
    {
        [Fact]
        public void NewGameEntersDrivingOnAGeneratedRegionAndThePauseMenuReturnsToTheMainMenu()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "mode DRIVING", "region ValleyIntro: 4 rows, stops BossSelect HeroSelect Inn Dummy, 3 links", "road tiles placed", "stagecoach at the BossSelect stop",
                "pause menu open", "mode MAIN_MENU", "run ended",
            }, StartHarness.Run<DrivingPlayer>());
        }

        // A run saved while driving is continued from the main menu after a restart.
        [Fact]
        public void ContinueEntersTheModeTheSavedRunNames()
        {
            string folder = StartHarness.NewFolder();
            try
            {
                Assert.Equal(new[] { "exit code 0", "quit", "mode DRIVING", "run saved in DRIVING" }, StartHarness.Run<DrivingPlayer>(folder, option: "save"));
                Assert.Equal(new[] { "exit code 0", "quit", "continue offered, the save names DRIVING", "mode DRIVING", "run started", "stagecoach on the map" },
                    StartHarness.Run<DrivingPlayer>(folder, option: "continue"));
            }
            finally { System.IO.Directory.Delete(folder, true); }
        }
    }

    // A player at the main menu. By default: starts a new game, looks at the region once driving, opens the pause menu and
    // returns to the main menu. With "save": starts a new game and, once driving, the run is saved as its first stop saves it
    // when the stagecoach arrives, then quits. With "continue" (after a restart): continues the saved run. Any error or
    // exception the game logs is noted, and any NaN it logs (an audio parameter it could not set).
    public class DrivingPlayer : StartedPlayer
    {
        private int m_step, m_pause;
        private bool m_saved;

        private void Awake()
        {
            Application.logMessageReceived += (message, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert || message.Contains("NaN")) Seen.Add(type + ": " + message);
                if (message.StartsWith("Save finished")) m_saved = true;
            };
        }

        // A pointer press on a button: it takes the selection (the first-profile panel's name field loses it), then is clicked.
        private static void Press(Transform button)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);
            Click(button);
        }

        private void Update()
        {
            if (Singleton<GameModeMgr>.Instance == null || Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU) AtMainMenu(FindObjectOfType<MainMenuUiScreenBhv>());
            else if (GameModeMgr.CurrentMode == GameModeType.DRIVING) Driving();
        }

        private void AtMainMenu(MainMenuUiScreenBhv screen)
        {
            switch (m_step++)
            {
                case 0: if (!CreateFirstProfile(screen.transform)) m_step--; break;
                case 1: Press(screen.transform.Find("disclaimerDirector/DisclaimerButton")); break;
                case 2 when Option == "continue":
                    // Pressed until the menu takes it (once the disclaimer has closed).
                    Transform continueButton = screen.transform.Find("continueButton");
                    string offered = "continue offered, the save names " + Assets.Code.Utils.Serialization.SaveUtils.GetGameModeTypeFromSave().GetName();
                    if (continueButton.gameObject.activeInHierarchy && !Seen.Contains(offered)) Seen.Add(offered);
                    Press(continueButton);
                    m_step--;
                    break;
                case 2: Press(screen.transform.Find("newGameButton")); break;
                case 5:
                    Seen.Add("mode MAIN_MENU");
                    if (!SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted) Seen.Add("run ended");
                    Application.Quit();
                    break;
                default: m_step--; break;
            }
        }

        private void Driving()
        {
            switch (m_step++)
            {
                case 3 when Option == "continue":
                    Seen.Add("mode DRIVING");
                    if (SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted) Seen.Add("run started");
                    if (MapMgrBhv.Instance.IsPlayable()) Seen.Add("stagecoach on the map");
                    Application.Quit();
                    break;
                case 3 when Option == "save":
                    Seen.Add("mode DRIVING");
                    Assets.Code.Utils.Serialization.SaveUtils.SaveCurrentGameMode(NodeType.BOSS_SELECT.GetName());
                    break;
                case 4 when Option == "save":
                    if (!m_saved) { m_step--; break; }
                    Seen.Add("run saved in " + GameModeMgr.CurrentMode.GetName());
                    Application.Quit();
                    break;
                case 3:
                    Seen.Add("mode DRIVING");
                    Map map = MapMgrBhv.Instance.GetMap();
                    var rows = map.GetCurrentBiomeScaffold().GetRowScaffolds();
                    Seen.Add($"region {map.GetCurrentBiomeType().GetName()}: {rows.Count} rows, stops " +
                        string.Join(" ", rows.SelectMany(r => r.GetNodeInstances()).Select(n => n.NodeType.GetName())) + $", {rows.Sum(r => r.GetNodeLinks().Count)} links");
                    if (FindObjectsOfType<TileRoadBhv>().Length > 0) Seen.Add("road tiles placed");
                    TileNodeBhv start = FindObjectsOfType<TileNodeBhv>().First(t => t.GetNodeType() == NodeType.BOSS_SELECT);
                    Vector3 coach = MapMgrBhv.Instance.GetVehicleControl().gameObject.transform.position;
                    if (Vector3.Distance(coach, start.transform.position) < GameConstants.TILE_SIZE) Seen.Add("stagecoach at the BossSelect stop");
                    break;
                // Escape goes back first (the stop's boss select screen), so it is pressed until the pause menu opens.
                case 4:
                    if (!PauseMenu(ref m_pause, "MainMenuButton", "ConfirmButton")) m_step--;
                    break;
            }
        }
    }
}
