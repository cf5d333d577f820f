using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Code.Audio;
using Assets.Code.Combat;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// Cheats and the developer console, as a player started with -allowEditorPrefs (an editor prefs file turning cheats on)
    /// and -consoleEnabled reaches them: the options' debug buttons at the main menu (the tooltip test screen, the party builder
    /// exporting a party and reading it back), in DRIVING the cheat hotkeys and the console's key, and the pause menu's cheat
    /// buttons, then in the road's battle the combat debug screen (ctrl+J); with no error logged (the combat debug cheats' actions
    /// go into the Combat map).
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
                    "exit code 0", "quit", "options: tooltip test screen, every item, 36 skills, 8 paths", "party builder: 6 heroes, 12 skills a hero",
                    "exported: battle_test_team_0-hero_a,hero_c,hero_a,hero_a; the second's skills strike,skill2,strike,strike,strike", "reopened: the second hero_c, skill2",
                    "mode DRIVING", "mode HERO_SELECT", "mode DRIVING",
                    "shift+G: gold +10", "F9: console shown", "F9: console hidden", "P: debug audio player", "alt+J: actor editor on 4 heroes, combat items flask", "pause menu: cheat buttons shown",
                    "debug achievements shown: boss_a_victory Progress: n/a INCOMPLETE", "unlock clicked: boss_a_victory Progress: n/a COMPLETE", "steam boss_a_victory True", "cheat menu: AddGold gold +10",
                    "ctrl+J: combat debug shown", "combat debug: won",
                }, StartHarness.Run<CheatsPlayer>(folder, frames: 5000));
            }
            finally
            {
                commandLine.SetValue(null, started);
                Directory.Delete(folder, true);
            }
        }
    }

    // A run player who first opens the main menu's settings and their tooltip test button, then their party builder (makes the
    // second of the party hero_c with a second skill, exports, closes and opens it again), then starts a new game; once the party
    // is picked and the run drives on, presses the cheat hotkeys (shift+G, P, alt+J) and the console's key (F9, twice), then opens
    // the pause menu (Escape, until the screens the cheats opened have gone back), the debug achievement screen (its first entry's
    // unlock clicked) and the cheat menu,
    // clicks its AddGold cheat, closes the pause menu and drives on; in the road's ambush it opens the combat debug screen (ctrl+J),
    // clicks its win button and quits at the battle's result.
    public class CheatsPlayer : RunPlayer
    {
        private int m_step, m_frames, m_gold, m_menu, m_fight, m_open;

        // The main menu's settings first: its debug buttons open the tooltip test screen and the party builder; all are closed
        // (Backspace) before new game.
        protected override string MenuButton => "buttonsGO/SettingsButton";

        // Any error the game logs up to the battle (the cheats' actions go into their maps as the start begins; the battle's enemy
        // has no skin or weapon kit art, which its lookups log), and any exception.
        private void Awake()
        {
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error && m_step < 15 || type == LogType.Exception) Seen.Add(type + ": " + message); };
            // The battle the combat debug screen's win button ends.
            Assets.Code.Events.EventManager.AddListener<Assets.Code.Combat.Events.EventBattleResult>(e =>
            {
                Seen.Add("combat debug: " + (e.m_BattleResult.IsFightComplete ? "won" : "lost"));
                Application.Quit();
            });
        }

        protected override void Update()
        {
            base.Update();
            if (m_menu > 9 || GameModeMgr.CurrentMode != GameModeType.MAIN_MENU || FindObjectOfType<OptionsMenuUiBhv>() == null && m_menu == 0) return;
            var tooltips = FindObjectOfType<Assets.Code.UI.DebugTooltipTestScreenWidgetBhv>();
            var builder = FindObjectOfType<DebugEditorPrefPartyBuilder>();
            switch (m_menu++)
            {
                case 0: Click(FindObjectOfType<OptionsMenuUiBhv>().transform.Find("TooltipTestButton")); break;
                case 1:
                    // Held open a while: its items' icons and backgrounds load and show.
                    if (++m_open < 30) { m_menu--; break; }
                    if (tooltips != null) Seen.Add($"options: tooltip test screen, {(tooltips.transform.Find("itemParent").childCount == Assets.Code.Library.Library<string, Assets.Code.Item.ItemDefinition>.Instance.GetLibraryElements().Count ? "every" : "not every")} item, {tooltips.transform.Find("skillsParent").childCount} skills, {tooltips.transform.Find("pathParent").childCount} paths");
                    Key(Keys.Backspace, true);
                    break;
                case 2: case 5: case 8: Key(Keys.Backspace, false); break;
                case 3:
                    if (tooltips != null) { Key(Keys.Backspace, true); m_menu = 2; break; }
                    Click(FindObjectOfType<OptionsMenuUiBhv>().transform.Find("PartyBuilderButton"));
                    break;
                case 4:
                    // A party built: the second of the four hero_c, with its second starting skill in its second slot, and exported.
                    var heroes = Get(builder, "m_heroClassDropdown");
                    Click(builder.transform.Find("PartyButton"));
                    Seen.Add($"party builder: {heroes.options.Count} heroes, {Get(builder, "m_skillSlotOne").options.Count} skills a hero");
                    Get(builder, "m_rosterPositionDropdown").value = 1;
                    heroes.value = 2;
                    Get(builder, "m_skillSlotTwo").value = 2;
                    Click(builder.transform.Find("ExportButton"));
                    string[] lines = File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "demo_editor_prefs.txt"));
                    Seen.Add($"exported: {lines.First(l => l.StartsWith("battle_test_team_0"))}; the second's skills {string.Join(",", lines.First(l => l.StartsWith("hero_test_start_skills")).Split('-', ',')[6..11])}");
                    Key(Keys.Backspace, true);
                    break;
                case 6:
                    if (builder != null) { Key(Keys.Backspace, true); m_menu = 5; break; }
                    Click(FindObjectOfType<OptionsMenuUiBhv>().transform.Find("PartyBuilderButton"));
                    break;
                case 7:
                    // Opened again, it reads the exported party back.
                    Click(builder.transform.Find("PartyButton"));
                    Get(builder, "m_rosterPositionDropdown").value = 1;
                    TMP_Dropdown hero = Get(builder, "m_heroClassDropdown"), skill = Get(builder, "m_skillSlotTwo");
                    Seen.Add($"reopened: the second {hero.options[hero.value].text}, {skill.options[skill.value].text}");
                    Key(Keys.Backspace, true);
                    break;
                case 9:
                    if (tooltips == null && builder == null && FindObjectOfType<OptionsMenuUiBhv>() == null) Click(FindObjectOfType<MainMenuUiScreenBhv>().transform.Find("newGameButton"));
                    else { Key(Keys.Backspace, true); m_menu = 8; }
                    break;
            }
        }

        private static TMP_Dropdown Get(DebugEditorPrefPartyBuilder builder, string field) =>
            (TMP_Dropdown)typeof(DebugEditorPrefPartyBuilder).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(builder);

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
                    // The debug achievement screen's list (each entry's name, progress and complete labels); the first one's unlock clicked.
                    Transform list = FindObjectOfType<DebugAchievementsWidgetBhv>().transform.Find("Scroll/Content");
                    Func<string> entries = () => string.Join("; ", list.Cast<Transform>().Select(e => string.Join(" ", e.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text))));
                    Seen.Add("debug achievements shown: " + entries());
                    Click(list.GetChild(0).Find("UnlockButton"));
                    Seen.Add("unlock clicked: " + entries());
                    Click(FindObjectOfType<PauseMenuUiControllerBhv>().transform.Find("cheatButtons/CheatMenuButton"));
                    break;
                case 14:
                    Seen.Add("steam boss_a_victory " + (Steamworks.SteamUserStats.GetAchievement("boss_a_victory", out bool achieved) && achieved));
                    m_gold = Gold;
                    Click(FindObjectOfType<DebugCheatMenuUiBhv>().transform.Find("Container/AddGold"));
                    Seen.Add($"cheat menu: AddGold gold +{Gold - m_gold}");
                    break;
                // The pause menu closed (Escape, until its screens have gone back), the coach drives on to the road's ambush.
                case 15: Key(Keys.Escape, true); m_wait = 5; break;
                case 16: Key(Keys.Escape, false); m_wait = 5; if (ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) > 0) m_step = 15; break;
                default: base.Drive(); break;
            }
        }

        // The road's ambush: on the party's first turn, ctrl+J (the Combat map's cheat) shows the combat debug screen, whose win
        // button ends the battle won.
        protected override void Fight()
        {
            if (CombatBhv.Instance.CurrentBattleState != BattleState.IN_TURN_SELECT) return;
            Transform debug = CombatUiBhv.Instance.transform.Find("debugContainer");
            switch (m_fight++)
            {
                case 0: Key(Keys.LeftCtrl, true); Key(Keys.J, true); break;
                case 1: Key(Keys.J, false); Key(Keys.LeftCtrl, false); break;
                case 2:
                    if (debug.gameObject.activeInHierarchy) Seen.Add("ctrl+J: combat debug shown");
                    Click(debug.Find("WinButton"));
                    break;
            }
        }
    }
}
