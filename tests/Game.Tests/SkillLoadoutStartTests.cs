using System.IO;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// The skill loadout screen through the start: once the hero screens' player has swapped the first hero's skill for its second
    /// on the character sheet and closed it, the sheet is opened again and its loadout button opens the loadout screen on that
    /// hero. Its save button saves the hero's skills as a loadout, whose name is edited from its row (keys are held back while it
    /// is typed); the sheet's skills swapped back, the loadout's row puts its skill on the hero again; a second loadout is saved
    /// and deleted. Browsing to the next hero switches the screen's actor; the loadout button closes it, which saves the profile's
    /// loadouts, and the hero's skill bar offers the loadout's skill in the road's ambush.
    /// </summary>
    public class SkillLoadoutStartTests
    {
        [Fact]
        public void ASkillLoadoutChosenOnTheLoadoutScreenIsTheOneTheHerosSkillBarOffersInTheNextBattle()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "mode DRIVING", "hero_a equips jab", "loadout screen on hero_a: 0 loadouts",
                "saved: <color=#00FFFF>loadout_label</color>1", "naming: inputting text True, C held back: sheet open True",
                "hero_a equips strike", "loadout Jabber chosen: hero_a equips jab", "a second saved and deleted: Jabber",
                "next hero hero_b: loadout screen on hero_b: 0 loadouts", "loadout screen closed: Jabber saved True",
                "mode COMBAT", "hero_a's skill bar: jab",
            }, StartHarness.Run<SkillLoadoutPlayer>(frames: 6000, option: "skills"));
        }
    }

    // The hero screens' player swapping the first hero's skill (its "skills" option), then, the sheet closed, working the loadout
    // screen before it drives on to the battle, where it notes the hero's skill bar.
    public class SkillLoadoutPlayer : HeroScreensPlayer
    {
        private int m_step;

        protected override void Drive()
        {
            if (m_step < 0 || !Seen.Contains("hero_a equips jab")) { base.Drive(); return; }
            Key(Keys.W, false);
            CommonUiBhv ui = CommonUiBhv.Instance;
            var sheet = ui.GetCharacterSheetInstance()?.GetWidget<CharacterSheetUiBhv>();
            var loadouts = FindObjectOfType<SkillLoadoutWidgetBhv>();
            LoadoutSelectBhv[] rows = loadouts == null ? null : loadouts.GetComponentsInChildren<LoadoutSelectBhv>();
            ActorInstance hero = SheetHero(sheet);
            switch (m_step++)
            {
                case 0: Key(Keys.C, false); if (ui.IsCharacterSheetActive) m_step--; break;
                case 1: Key(Keys.C, true); break;
                case 2: Key(Keys.C, false); break;
                case 3:
                    if (sheet == null) { m_step--; break; }
                    Click(sheet.transform.Find("skillLoadoutButtonContainer/skillLoadoutButton"));
                    break;
                case 4:
                    if (loadouts == null) { m_step--; break; }
                    Seen.Add($"loadout screen on {On(loadouts)}: {rows.Length} loadouts");
                    Click(loadouts.transform.Find("SaveButton"));
                    break;
                case 5:
                    Seen.Add("saved: " + Name(rows[0]));
                    Click(rows[0].transform.Find("EditNameButton"));
                    Key(Keys.C, true);
                    break;
                case 6:
                    Seen.Add($"naming: inputting text {ui.IsInputtingText}, C held back: sheet open {ui.IsCharacterSheetActive}");
                    Key(Keys.C, false);
                    Field(rows[0]).text = "Jabber";
                    Field(rows[0]).DeactivateInputField();
                    ClickSkills(sheet, "jab", "strike");
                    Seen.Add(Equips(hero));
                    Click(rows[0].transform);
                    Seen.Add($"loadout {Name(rows[0])} chosen: {Equips(hero)}");
                    Click(loadouts.transform.Find("SaveButton"));
                    break;
                case 7:
                    Click(rows[1].transform.Find("DeleteButton"));
                    Seen.Add("a second saved and deleted: " + string.Join(",", loadouts.GetComponentsInChildren<LoadoutSelectBhv>().Select(Name)));
                    Key(Keys.Comma, true);
                    break;
                case 8: Key(Keys.Comma, false); break;
                case 9:
                    Seen.Add($"next hero {hero.ActorDataId}: loadout screen on {On(loadouts)}: {rows.Length} loadouts");
                    Click(sheet.transform.Find("skillLoadoutButtonContainer/skillLoadoutButton"));
                    break;
                case 10:
                    if (loadouts != null) { m_step--; break; }
                    bool saved = Directory.GetFiles(Application.persistentDataPath, "loadout_*.json", SearchOption.AllDirectories).Any(f => File.ReadAllText(f).Contains("\"Jabber\""));
                    Seen.Add("loadout screen closed: Jabber saved " + saved);
                    Key(Keys.C, true);
                    break;
                case 11: Key(Keys.C, false); m_step = -1; break;
            }
        }

        // The hero the loadout screen was pushed (or switched) to.
        private static string On(SkillLoadoutWidgetBhv screen) =>
            LibraryActors.LibraryActorsInstance.GetLibraryElement(((SkillLoadoutPushParams)screen.GetComponent<Assets.Code.UI.Screens.UiScreenBhv>().PushParams).m_actorGuid).ActorDataId;

        private static TMPro.TMP_InputField Field(LoadoutSelectBhv row) => row.GetComponentInChildren<TMPro.TMP_InputField>();

        private static string Name(LoadoutSelectBhv row) => Field(row).text;
    }
}
