using System.Linq;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Item;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// The stagecoach screen through the start: at the first inn (its stagecoach tab labelled by its key), its store sells the `iron_plating` upgrade (+5 armour maximum)
    /// for the party's gold; the inn's stagecoach sub-screen opens editable on the coach's slots, and the upgrade double-clicked
    /// in the party's inventory is equipped in the coach's general slot (the armour maximum 1, the coach's own, to 6), which the narrator notes; the
    /// wainwright's armour repair (the inn's run value transaction, 1 armour for 1 gold) is refused for want of gold;
    /// the Rename key (N) clears the coach's name field, a name typed is kept as the coach's name. And in DRIVING, the StageCoach
    /// key (V) opens the driving stagecoach screen read-only; the pause menu's options button opens the options, where the music
    /// volume set reaches its VCA; and the pause menu's exit game button in a run asks to confirm:
    /// its close button (X) closes the confirmation and the game goes on; asked again, its exit button quits. That run begins with
    /// the profile's subtitles option switched off at the menu, so the intro cinematic's line writes its text on a hidden canvas.
    /// </summary>
    public class StageCoachStartTests
    {
        [Fact]
        public void TheUpgradeBoughtAtTheInnIsEquippedOnTheCoachWhoseArmourRisesAndItsNameIsRenamed()
        {
            string[] run = StartHarness.Run<StageCoachPlayer>(frames: 8000);
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "mode DRIVING", "store sells bandage, iron_plating, hound; gold 2", "bought iron_plating, gold 0",
                "stagecoach tab: sub_screen_stage_coach", "stagecoach screen open: editable, armour max 1",
                "equipped: iron_plating in General, armour max 6, inventory empty", "repair (1 gold) refused: armour 0, gold 0", "renamed Rattler",
            }, run.Where(s => !s.StartsWith("narration ")));
            // The upgrade equipped (a General slot's item) narrated, its subtitle shown.
            Assert.Contains("narration stagecoach_item_equip_0 in INN: shown \"Bolted fast; the coach wears it well.\"", run);
        }

        [Fact]
        public void TheStageCoachKeyOpensTheCoachReadOnlyWhileDrivingAndThePauseMenusExitGameButtonQuitsOnceConfirmed()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "subtitles off: cinematic line \"The road waits, and so does what rules at its end.\" hidden",
                "mode DRIVING", "stagecoach screen open: read-only, armour max 1", "pause menu options: music 0.25, its VCA 0.25",
                "pause menu open", "exit confirmation open",
                "exit confirmation closed by its X, still in DRIVING", "pause menu open", "exit confirmation open" },
                StartHarness.Run<StageCoachPlayer>(frames: 2000, option: "exit"));
        }
    }

    // A run's player: with no option it drives to the first inn and, once it waits on the player, buys the upgrade at the store,
    // opens the stagecoach sub-screen, equips the upgrade from the inventory and renames the coach (above), then quits; with
    // "exit" it switches the profile's subtitles option off at the menu, notes the intro cinematic's line once its text is written
    // (and whether the cinematic subtitles' canvas shows it), stops once the start stop's boss is chosen, opens and closes the
    // stagecoach screen (V), opens the pause menu (Escape) and its options (the music volume set, then closed), clicks its exit game button and the dialog's close button (X), then again the exit game button and the dialog's exit button.
    public class StageCoachPlayer : RunPlayer
    {
        private bool m_stopped;
        protected int m_step;
        private int m_pause;

        // The upgrade bought at the inn's store and equipped from the inventory.
        protected virtual string Upgrade => "iron_plating";

        // The errors logged at the inn or once stopped (the road's fight logs its enemy's missing art).
        private void Awake() => NoteErrors(() => m_stopped || GameModeMgr.CurrentMode == GameModeType.INN);

        protected override bool Notes(GameModeType mode) => mode == GameModeType.DRIVING;

        protected override bool BossChosen() => m_stopped = Option == "exit";

        protected override void Drive()
        {
            if (!m_stopped) { base.Drive(); return; }
            Key(Keys.W, false);
            PauseExit();
        }

        protected override void InMode(GameModeType mode)
        {
            if (mode != GameModeType.INN) return;
            Transform inn = FindObjectOfType<InnPresentationBhv>().transform;
            if (InnBhv.Instance.GetInnState() == InnState.WAIT_TO_CLOSE_RESULTS)
            {
                CloseInnResults();
                return;
            }
            if (InnBhv.Instance.GetInnState() != InnState.WAIT_ON_PLAYER) return;
            StageCoachConfigUiBhv sheet = CommonUiBhv.Instance.FindStageCoachSheetInstance();
            switch (m_step++)
            {
                // The sub-screens' tabs, in order: the region's results, the next region, the stagecoach, the end of the run, the store.
                case 0: Click(inn.Find("SubScreens/Buttons").GetChild(4).Find("Button")); break;
                case 1:
                    var store = FindObjectOfType<InnStoreUiBhv>();
                    if (store == null || store.IsAnimating || store.ItemContainerBhv.GetElementCount() == 0) { m_step--; break; }
                    var items = Enumerable.Range(0, store.ItemContainerBhv.GetElementCount()).Select(i => store.ItemContainerBhv.GetElement(i)).Where(i => ItemUtils.IsValid(i.Item)).ToList();
                    Seen.Add($"store sells {string.Join(", ", items.Select(i => i.Item.GetItemDefinition().m_id))}; gold {RunBhv.Instance.PlayerInventory.GetGoldQty()}");
                    // A store item is bought with a double click.
                    var plating = items.First(i => i.Item.GetItemDefinition().m_id == Upgrade).transform;
                    Click(plating);
                    Click(plating);
                    break;
                case 2:
                    Seen.Add($"bought {Inventory()}, gold {RunBhv.Instance.PlayerInventory.GetGoldQty()}");
                    // The tab's label: its key (no English text ships for it), in the missing key's colour.
                    Seen.Add("stagecoach tab: " + System.Text.RegularExpressions.Regex.Replace(inn.Find("SubScreens/Buttons").GetChild(2).Find("Label").GetComponent<TMPro.TextMeshProUGUI>().text, "<[^>]+>", ""));
                    Click(inn.Find("SubScreens/Buttons").GetChild(2).Find("Button"));
                    break;
                case 3:
                    if (sheet == null || sheet.IsAnimating || FindObjectOfType<InnStoreUiBhv>() != null) { m_step--; break; }
                    Seen.Add($"stagecoach screen open: {(sheet.IsEditable ? "editable" : "read-only")}, armour max {ArmourMax()}");
                    // The upgrade double-clicked in the party's inventory goes to the coach's slot.
                    var item = FindObjectsOfType<PlayerInventoryItemBhv>().First(i => i.Item?.GetItemDefinition().m_id == Upgrade);
                    Click(item.transform);
                    Click(item.transform);
                    break;
                case 4:
                    Seen.Add($"equipped: {Slot(sheet).Item.GetItemDefinition().m_id} in General, armour max {ArmourMax()}, inventory {Inventory()}");
                    // The wainwright's armour repair (the inn's run value transaction armour_repair: 1 armour for 1 gold), clicked with no gold.
                    Transform repair = sheet.transform.Find("armorRepairBtnContainer").GetChild(0);
                    Click(repair);
                    Seen.Add($"repair ({repair.Find("DataContextBhv").GetComponent<Assets.Code.Data.DataContextBhv>().GetStringValue("cost_label")}) refused: armour {RunBhv.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_ARMOR)}, gold {RunBhv.Instance.PlayerInventory.GetGoldQty()}");
                    // Back on the coach's slot (the pointer selects it), the Rename key.
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(Slot(sheet).gameObject);
                    Key(Keys.N, true);
                    break;
                case 5: Key(Keys.N, false); break;
                case 6:
                    var name = sheet.transform.Find("coachNameInputLabel").GetComponent<TMPro.TMP_InputField>();
                    name.text = "Rattler";
                    name.DeactivateInputField();
                    Seen.Add("renamed " + RunBhv.Instance.StageCoach.GetStageCoachName());
                    Application.Quit();
                    break;
            }
        }

        private bool m_heard, m_cinematicLineSeen;

        // The coach item's narration once it plays (its line and subtitle noted). With "exit", the profile's subtitles option (what
        // the options' subtitles toggle reads and writes) is kept off on every menu frame, up to new game; in the intro cinematic, its
        // line noted once the cinematic subtitles write its text, with whether their canvas is shown while it plays.
        protected override void Update()
        {
            base.Update();
            if (!m_heard && AudioPlayer.Narrating("stagecoach_item_equip") is string line) { Seen.Add(line); m_heard = true; }
            if (Option != "exit" || m_cinematicLineSeen || !Singleton<GameModeMgr>.HasInstance()) return;
            if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
                Assets.Code.Options.OptionsGame.Instance.ProfileOptions.SetBoolValue(OptionsValue.SUBTITLES_ENABLED, false);
            else if (GameModeMgr.CurrentMode == GameModeType.CINEMATIC && Assets.Code.Subtitles.CinematicSubtitlesMgr.HasInstance())
            {
                Transform subtitles = Assets.Code.Subtitles.CinematicSubtitlesMgr.Instance.transform;
                string text = subtitles.Find("dataContextBhv").GetComponent<Assets.Code.Data.DataContextBhv>().GetStringValue(Assets.Code.Subtitles.SubtitlesUtils.DATA_CONTEXT_KEY_SUBTITLES_TEXT);
                if (string.IsNullOrEmpty(text)) return;
                bool subtitlesOn = Assets.Code.Options.OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.SUBTITLES_ENABLED);
                Seen.Add($"subtitles {(subtitlesOn ? "on" : "off")}: cinematic line \"{text}\" {(subtitles.Find("Canvas").GetComponent<Canvas>().enabled ? "shown" : "hidden")}");
                m_cinematicLineSeen = true;
            }
        }

        private void PauseExit()
        {
            StageCoachConfigUiBhv sheet = CommonUiBhv.Instance.FindStageCoachSheetInstance();
            switch (m_step++)
            {
                // The StageCoach key opens the driving stagecoach screen, and closes it.
                case 0: Key(Keys.V, true); break;
                case 1: Key(Keys.V, false); break;
                case 2:
                    if (sheet == null || sheet.IsAnimating) { m_step--; break; }
                    Seen.Add($"stagecoach screen open: {(sheet.IsEditable ? "editable" : "read-only")}, armour max {ArmourMax()}");
                    Key(Keys.V, true);
                    break;
                case 3: Key(Keys.V, false); break;
                // Once it is gone, the pause menu's options button; on the audio tab the music volume set to 0.25, then the options'
                // back button.
                case 4: if (sheet != null) m_step--; else Key(Keys.Escape, true); break;
                case 5:
                    Key(Keys.Escape, false);
                    var pause = ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) > 0 ? FindObjectOfType<Assets.Code.UI.Controllers.PauseMenuUiControllerBhv>() : null;
                    if (pause == null) m_step = 4;
                    else Click(pause.transform.Find("OptionsButton"));
                    break;
                case 6:
                    if (Options == null || Options.ScreenState != UiScreenState.Open) { m_step--; break; }
                    Click(Options.transform.Find("Tabs/AUDIOTab"));
                    break;
                case 7: Music.value = 0.25f; break;
                case 8:
                    Seen.Add($"pause menu options: music {Music.value}, its VCA {MusicVca()}");
                    Click(Options.transform.Find("BackButton"));
                    break;
                case 9: if (CommonUiBhv.Instance.IsOptionsMenuActive()) m_step--; break;
                // Then the pause menu's exit game button, and the dialog's close button (X): it closes, the game goes on.
                case 10:
                    if (!PauseMenu(ref m_pause, "exitGameButton", "CloseButton", "exit confirmation open")) m_step--;
                    break;
                case 11:
                    if (FindObjectOfType<Assets.Code.UI.Widgets.ConfirmationDialogBhv>() != null) { m_step--; break; }
                    Seen.Add($"exit confirmation closed by its X, still in {GameModeMgr.CurrentMode.GetName()}");
                    m_pause = 0;
                    break;
                // Then the pause menu's exit game button again (Escape went back from the pause menu), and the dialog's exit button.
                case 12:
                    if (!PauseMenu(ref m_pause, "exitGameButton", "DeclineButton", "exit confirmation open")) m_step--;
                    break;
            }
        }

        private static OptionsMenuUiBhv Options => FindObjectOfType<OptionsMenuUiBhv>();

        // The options' music volume slider (its row on the audio tab), and the volume of the music's VCA.
        private static UnityEngine.UI.Slider Music => FindObjectsOfType<OptionsPoolItemBhv>().First(row =>
            row.GetComponent<Assets.Code.Data.DataContextBhv>().GetStringValue("option_name") == OptionsValue.MUSIC_VOLUME.m_locKey).GetComponentInChildren<UnityEngine.UI.Slider>();

        private static float MusicVca()
        {
            var music = Assets.Code.Audio.AudioVolumeUtils.GetVcaGuid(Assets.Code.Audio.AudioVolumeUtils.GetVcaPath(Assets.Code.Audio.AudioVolumeType.Music));
            FMODUnity.RuntimeManager.StudioSystem.getVCAByID(music, out FMOD.Studio.VCA vca);
            vca.getVolume(out float volume);
            return volume;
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
