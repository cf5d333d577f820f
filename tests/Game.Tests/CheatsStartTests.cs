using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Code.Audio;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// Cheats and the developer console, as a player started with -allowEditorPrefs (an editor prefs file turning cheats on)
    /// and -consoleEnabled reaches them: the options' debug button at the main menu, in DRIVING the cheat hotkeys and the
    /// console's key, and the pause menu's cheat buttons.
    /// </summary>
    public class CheatsStartTests
    {
        [Fact]
        public void CheatHotkeysTheConsoleKeyAndThePauseMenusCheatsWorkInARunStartedWithEditorPrefsAndTheConsole()
        {
            string folder = StartHarness.NewFolder();
            // The game reads its switches from the process's command line (Environment.GetCommandLineArgs): set for the run, then put back.
            FieldInfo commandLine = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic);
            object started = commandLine.GetValue(null);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Data", "StreamingAssets", "editor_prefs.txt"), "enable_cheats - true\n");
                commandLine.SetValue(null, new[] { Environment.GetCommandLineArgs()[0], "-allowEditorPrefs", "-consoleEnabled" });
                Assert.Equal(new[]
                {
                    "exit code 0", "quit", "options: tooltip test screen, every item, 10 skills, 5 paths", "mode DRIVING", "mode HERO_SELECT", "mode DRIVING",
                    "shift+G: gold +10", "F9: console shown", "F9: console hidden", "P: debug audio player", "alt+J: actor editor on 4 heroes, combat items flask", "pause menu: cheat buttons shown", "debug achievements shown", "cheat menu: AddGold gold +10",
                }, StartHarness.Run<CheatsPlayer>(folder));
            }
            finally
            {
                commandLine.SetValue(null, started);
                Directory.Delete(folder, true);
            }
        }
    }

    // A run player who first opens the main menu's settings and their tooltip test button, then starts a new game; once the party
    // is picked and the run drives on, presses the cheat hotkeys (shift+G, P, alt+J) and the console's key (F9, twice), then opens
    // the pause menu (Escape, until the screens the cheats opened have gone back), the debug achievement screen and the cheat menu,
    // clicks its AddGold cheat and quits.
    public class CheatsPlayer : RunPlayer
    {
        private int m_step, m_frames, m_gold, m_menu;

        // The main menu's settings first: its debug button opens the tooltip test screen; both are closed (Backspace) before new game.
        protected override string MenuButton => "buttonsGO/SettingsButton";

        protected override void Update()
        {
            base.Update();
            if (m_menu > 3 || GameModeMgr.CurrentMode != GameModeType.MAIN_MENU || FindObjectOfType<OptionsMenuUiBhv>() == null && m_menu == 0) return;
            var tooltips = FindObjectOfType<Assets.Code.UI.DebugTooltipTestScreenWidgetBhv>();
            switch (m_menu++)
            {
                case 0: Click(FindObjectOfType<OptionsMenuUiBhv>().transform.Find("TooltipTestButton")); break;
                case 1:
                    if (tooltips != null) Seen.Add($"options: tooltip test screen, {(tooltips.transform.Find("itemParent").childCount == Assets.Code.Library.Library<string, Assets.Code.Item.ItemDefinition>.Instance.GetLibraryElements().Count ? "every" : "not every")} item, {tooltips.transform.Find("skillsParent").childCount} skills, {tooltips.transform.Find("pathParent").childCount} paths");
                    Key(Keys.Backspace, true);
                    break;
                case 2: Key(Keys.Backspace, false); break;
                case 3:
                    if (tooltips == null && FindObjectOfType<OptionsMenuUiBhv>() == null) Click(FindObjectOfType<MainMenuUiScreenBhv>().transform.Find("newGameButton"));
                    else { Key(Keys.Backspace, true); m_menu = 2; }
                    break;
            }
        }

        protected override bool Notes(GameModeType mode) => mode == GameModeType.DRIVING || mode == GameModeType.HERO_SELECT;

        private static int Gold => RunBhv.Instance.PlayerInventory.GetGoldQty();

        protected override void Drive()
        {
            if (!m_picked || ++m_frames < 30) { base.Drive(); return; }
            switch (m_step++)
            {
                case 0: m_gold = Gold; Key(Keys.LeftShift, true); Key(Keys.G, true); break;
                case 1: Key(Keys.G, false); Key(Keys.LeftShift, false); break;
                case 2: Seen.Add($"shift+G: gold +{Gold - m_gold}"); Key(Keys.F9, true); break;
                case 3: case 5: Key(Keys.F9, false); break;
                case 4: Seen.Add("F9: console " + (Debug.developerConsoleVisible ? "shown" : "hidden")); Key(Keys.F9, true); break;
                case 6: Seen.Add("F9: console " + (Debug.developerConsoleVisible ? "shown" : "hidden")); Key(Keys.P, true); break;
                case 7: Key(Keys.P, false); break;
                case 8:
                    if (FindObjectOfType<DebugAudioPlayerWidgetBhv>() != null) Seen.Add("P: debug audio player");
                    Key(Keys.LeftAlt, true); Key(Keys.J, true);
                    break;
                case 9: Key(Keys.J, false); Key(Keys.LeftAlt, false); break;
                case 10:
                    var editor = FindObjectOfType<DebugCombatActorEditorWindowBhv>();
                    if (editor != null) Seen.Add($"alt+J: actor editor on {editor.transform.Find("actorDropdown").GetComponent<TMPro.TMP_Dropdown>().options.Count} heroes, combat items " +
                            string.Join(" ", editor.transform.Find("combatItemDropdown").GetComponent<TMPro.TMP_Dropdown>().options.Select(o => o.text)));
                    break;
                case 11: Key(Keys.Escape, true); break;
                case 12:
                    Key(Keys.Escape, false);
                    var pause = ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) > 0 ? FindObjectOfType<PauseMenuUiControllerBhv>() : null;
                    if (pause == null) { m_step = 11; break; }
                    Transform buttons = pause.transform.Find("cheatButtons");
                    if (buttons.gameObject.activeInHierarchy) Seen.Add("pause menu: cheat buttons shown");
                    Click(buttons.Find("AchievementsButton"));
                    break;
                case 13:
                    if (FindObjectOfType<DebugAchievementsWidgetBhv>() != null) Seen.Add("debug achievements shown");
                    Click(FindObjectOfType<PauseMenuUiControllerBhv>().transform.Find("cheatButtons/CheatMenuButton"));
                    break;
                case 14:
                    m_gold = Gold;
                    Click(FindObjectOfType<DebugCheatMenuUiBhv>().transform.Find("Container/AddGold"));
                    Seen.Add($"cheat menu: AddGold gold +{Gold - m_gold}");
                    Application.Quit();
                    break;
            }
        }
    }
}
