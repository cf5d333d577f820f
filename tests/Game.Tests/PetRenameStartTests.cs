using System.IO;
using System.Linq;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Item;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// A pet on the coach renamed through the string input dialog: the first inn's store gives the `hound` (a pet, which can't
    /// be unequipped), equipped on the coach's pet slot once confirmed; submitting on it opens the name dialog, whose confirmed
    /// name is the pet's and shows in its tooltip, and whose cancel leaves it. The name is kept in the run's save (a continue
    /// finds it).
    /// </summary>
    public class PetRenameStartTests
    {
        [Fact]
        public void APetOnTheCoachIsRenamedThroughTheNameDialogWhoseCancelLeavesItAndTheNameIsKeptInTheSave()
        {
            string folder = StartHarness.NewFolder();
            try
            {
                Assert.Equal(new[]
                {
                    "exit code 0", "quit", "mode DRIVING", "store sells bandage, iron_plating, hound; gold 2", "bought hound, gold 2",
                    "stagecoach tab: sub_screen_stage_coach", "stagecoach screen open: editable, armour max 1", "equipping asks to confirm", "hound in the Pet slot, named <color=#00FFFF>item_name_hound</color>",
                    "name dialog: <color=#00FFFF>change_pet_name_title</color>, <color=#00FFFF>item_name_hound</color>", "renamed Biscuit, tooltip names it",
                    "cancelled: Biscuit", "next region chosen",
                }, StartHarness.Run<PetRenamePlayer>(folder, 8000));
                Assert.Equal(new[] { "exit code 0", "quit", "continued: hound named Biscuit" }, StartHarness.Run<PetRenamePlayer>(folder, 1000, "continue"));
            }
            finally { Directory.Delete(folder, true); }
        }
    }

    // The stagecoach player with the pet: it gets the hound from the inn's store onto the coach (above; free, so the gold stays),
    // confirms the equip, submits (a click) on the pet's slot, types a name in the dialog, ends the edit and confirms with Enter;
    // then types another and cancels; then picks the next region (which saves) and quits. With "continue" it continues the run
    // from the menu and notes the pet's name at the inn.
    public class PetRenamePlayer : StageCoachPlayer
    {
        protected override string Upgrade => "hound";

        protected override string MenuButton => Option == "continue" ? "continueButton" : base.MenuButton;

        protected override void InMode(GameModeType mode)
        {
            if (mode != GameModeType.INN || m_step < 4 && Option != "continue") { base.InMode(mode); return; }
            if (InnBhv.Instance.GetInnState() != InnState.WAIT_ON_PLAYER) return;
            var dialog = FindObjectOfType<NameInputDialogBhv>();
            Transform inn = FindObjectOfType<InnPresentationBhv>().transform;
            if (Option == "continue")
            {
                Seen.Add($"continued: {Pet().GetItemDefinition().m_id} named {Pet().GetName()}");
                Application.Quit();
                return;
            }
            switch (m_step++)
            {
                case 4:
                    var confirm = FindObjectOfType<ConfirmationDialogBhv>();
                    if (confirm == null) { m_step--; break; }
                    Seen.Add("equipping asks to confirm");
                    Click(confirm.transform.Find("ConfirmButton"));
                    break;
                case 5:
                    Seen.Add($"{Pet().GetItemDefinition().m_id} in the Pet slot, named {Pet().GetName()}");
                    Click(Slot().transform);
                    break;
                case 6:
                case 8:
                    // Once open, the dialog edits its field: a name typed there and the edit ended; the first confirmed with Enter
                    // (Submit), the second declined.
                    if (dialog == null || !dialog.IsInputtingText) { m_step--; break; }
                    bool confirming = m_step == 7;
                    var field = dialog.transform.Find("Name").GetComponent<TMPro.TMP_InputField>();
                    if (confirming) Seen.Add($"name dialog: {dialog.GetComponent<Assets.Code.Data.DataContextBhv>().GetStringValue("confirmation_title")}, {field.text}");
                    field.text = confirming ? "Biscuit" : "Rex";
                    field.DeactivateInputField();
                    if (confirming) Key(Keys.Enter, true);
                    else Click(dialog.transform.Find("DeclineButton"));
                    break;
                case 7:
                    Key(Keys.Enter, false);
                    if (dialog != null && dialog.isActiveAndEnabled) { m_step--; break; }
                    // The pet's slot hovered shows its tooltip.
                    ExecuteEvents.Execute(Slot().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                    bool named = FindObjectsOfType<TooltipCanvasElementBhv>().Any(t => t.GetComponentInChildren<TMPro.TextMeshProUGUI>().text.Contains("Biscuit"));
                    Seen.Add($"renamed {Pet().GetName()}, tooltip {(named ? "names it" : "does not name it")}");
                    Click(Slot().transform);
                    break;
                case 9:
                    if (dialog != null && dialog.isActiveAndEnabled) { m_step--; break; }
                    Seen.Add("cancelled: " + Pet().GetName());
                    // The sub-screens' tabs: the next region's.
                    Click(inn.Find("SubScreens/Buttons").GetChild(1).Find("Button"));
                    break;
                case 10:
                    var choice = FindObjectOfType<SubScreenBiomeChoiceBhv>();
                    if (choice == null || choice.IsAnimating) { m_step--; break; }
                    Click(choice.transform.Find("Choice0"));
                    break;
                case 11:
                    if (!InnBhv.Instance.HasSelectedBiomeChoice()) { m_step--; break; }
                    Seen.Add("next region chosen");
                    Application.Quit();
                    break;
            }
        }

        // The coach's pet slot on the screen, and the pet in the coach.
        private static InventoryItemStageCoachUpgradeBhv Slot() =>
            CommonUiBhv.Instance.FindStageCoachSheetInstance().transform.Find("petSlots").GetComponentsInChildren<InventoryItemStageCoachUpgradeBhv>().First();

        private static IReadOnlyItemInstance Pet() => RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.PET).GetValidItems().Single();
    }
}
