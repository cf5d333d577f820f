using System.Linq;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Run;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// The stagecoach screen through the start: in DRIVING past the start stop's boss select, the StageCoach key (V) opens the
    /// driving stagecoach screen on the coach's slots. Driving, the code opens it read-only unless the game's editor pref
    /// `stage_coach_always_editable` is on, so this player's run sets it, with the coach starting with the `iron_plating`
    /// upgrade (+5 armour maximum) equipped by `stage_coach_test_start_stage_coach_upgrades`. The upgrade is double-clicked
    /// off to the player's inventory (the armour maximum falls to 0), the inventory opened by its key (I) and the upgrade
    /// double-clicked back into the coach's general slot (5 again); the Rename key (N) clears the coach's name field, a name
    /// typed is kept as the coach's name. And the pause menu's exit game button in a run asks to confirm; its exit button quits.
    /// </summary>
    public class StageCoachStartTests
    {
        [Fact]
        public void TheStageCoachKeyOpensTheCoachWhoseUpgradeChangesItsArmourAndItsNameIsRenamed()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "mode DRIVING", "stagecoach screen open: iron_plating in General, armour max 5", "unequipped: armour max 0, inventory iron_plating",
                "inventory open", "equipped: armour max 5, inventory empty", "renamed Rattler",
            }, StartHarness.Run<StageCoachPlayer>(frames: 2000));
        }

        [Fact]
        public void ThePauseMenusExitGameButtonQuitsTheRunOnceConfirmed()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "mode DRIVING", "pause menu open", "exit confirmation open" },
                StartHarness.Run<StageCoachPlayer>(frames: 2000, option: "exit"));
        }
    }

    // A run's player that stops once the start stop's boss is chosen: with no option it works the stagecoach screen (above), then
    // quits; with "exit" it opens the pause menu (Escape), clicks its exit game button and the dialog's exit button.
    public class StageCoachPlayer : RunPlayer
    {
        private bool m_stopped, m_prefs;
        private int m_step;

        private void Awake()
        {
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) Seen.Add(type + ": " + message); };
        }

        // At the main menu, before the run is made: the editor prefs as a build started with them reads them.
        protected override void Update()
        {
            if (!m_prefs && Option == null && Singleton<GameModeMgr>.HasInstance() && GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
                Assets.Code.Utils.TextBasedEditorPrefs.SetEditorPrefsFromStringArray(new[] { "stage_coach_always_editable-True", "stage_coach_test_start_stage_coach_upgrades-iron_plating" }, m_prefs = true);
            base.Update();
        }

        protected override bool Notes(GameModeType mode) => mode == GameModeType.DRIVING;

        protected override bool BossChosen() => m_stopped = true;

        protected override void Drive()
        {
            if (!m_stopped) { base.Drive(); return; }
            Key(Keys.W, false);
            if (Option == "exit") PauseExit();
            else Coach();
        }

        private void Coach()
        {
            CommonUiBhv ui = CommonUiBhv.Instance;
            StageCoachConfigUiBhv sheet = ui.FindStageCoachSheetInstance();
            switch (m_step++)
            {
                case 0: Key(Keys.V, true); break;
                case 1: Key(Keys.V, false); break;
                case 2:
                    if (sheet == null || sheet.IsAnimating) { m_step--; break; }
                    Seen.Add($"stagecoach screen open: {Slot(sheet).Item.GetItemDefinition().m_id} in General, armour max {ArmourMax()}");
                    Click(Slot(sheet).transform);
                    Click(Slot(sheet).transform);
                    break;
                case 3: Seen.Add($"unequipped: armour max {ArmourMax()}, inventory {Inventory()}"); Key(Keys.I, true); break;
                case 4: Key(Keys.I, false); break;
                case 5:
                    var item = FindObjectsOfType<PlayerInventoryItemBhv>().FirstOrDefault(i => i.Item?.GetItemDefinition().m_id == "iron_plating");
                    if (item == null) { m_step--; break; }
                    Seen.Add("inventory open");
                    Click(item.transform);
                    Click(item.transform);
                    break;
                case 6:
                    Seen.Add($"equipped: armour max {ArmourMax()}, inventory {Inventory()}");
                    // Back on the coach's slot (the pointer selects it), the Rename key.
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(Slot(sheet).gameObject);
                    Key(Keys.N, true);
                    break;
                case 7: Key(Keys.N, false); break;
                case 8:
                    var name = sheet.transform.Find("coachNameInputLabel").GetComponent<TMPro.TMP_InputField>();
                    name.text = "Rattler";
                    name.DeactivateInputField();
                    Seen.Add("renamed " + RunBhv.Instance.StageCoach.GetStageCoachName());
                    Application.Quit();
                    break;
            }
        }

        private void PauseExit()
        {
            switch (m_step++)
            {
                case 0: Key(Keys.Escape, true); break;
                case 1:
                    Key(Keys.Escape, false);
                    var pause = ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) > 0 ? FindObjectOfType<PauseMenuUiControllerBhv>() : null;
                    if (pause == null) { m_step = 0; break; }
                    Seen.Add("pause menu open");
                    Click(pause.transform.Find("exitGameButton"));
                    break;
                case 2:
                    var dialog = FindObjectOfType<ConfirmationDialogBhv>();
                    if (dialog == null) { m_step--; break; }
                    Seen.Add("exit confirmation open");
                    Click(dialog.transform.Find("DeclineButton"));
                    break;
            }
        }

        // The coach's first general slot on the screen.
        private static InventoryItemStageCoachUpgradeBhv Slot(StageCoachConfigUiBhv sheet) =>
            sheet.transform.Find("generalSlots").GetComponentsInChildren<InventoryItemStageCoachUpgradeBhv>().First();

        private static float ArmourMax() => RunBhv.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_ARMOR_MAX_VALUE);

        private static string Inventory()
        {
            string items = string.Join(",", RunBhv.Instance.PlayerInventory.GetValidItems().Select(i => i.GetItemDefinition().m_id).Where(i => i != "gold"));
            return items == "" ? "empty" : items;
        }
    }
}
