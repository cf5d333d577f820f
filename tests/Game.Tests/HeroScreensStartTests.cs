using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// The hero screens through the start, in DRIVING once the party is picked at hero select (before the road's ambush): the
    /// CharacterSheet key (C) opens the character sheet on the party's first hero with the hero's stats, CycleLeftPanel (the
    /// comma) browses to the next party hero, the key again closes it; the Relationships key (R) opens it on its relationships
    /// tab with the hero's teammates and their affinities; the TokenReferenceView key (T) shows the token glossary while held.
    /// On the sheet's skills the hero's skill is swapped for its second, which its skill bar offers in the ambush; a trinket
    /// looted at a cache (Forest's, embarked on at the first inn; the cache's second table) is double-clicked from the inventory (I)
    /// onto the sheet's hero, whose health maximum rises (and, its tag filling the hero's trinket slots, its set's bonus raises the hero's crit chance); the sheet's name field left empty keeps the hero's name (the one
    /// given at hero select), and a name typed there (the game's keys held back meanwhile) is in the save the game makes on the road
    /// after the ambush. At hero select, the shown hero's random name button and RenamePet (H) held (the name edit) rename it,
    /// and the party picked shows its name.
    /// </summary>
    public class HeroScreensStartTests
    {
        [Fact]
        public void TheCharacterSheetBrowsesThePartyAndShowsTheirStatsAndAffinities()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "mode DRIVING", "sheet open on hero_a: health 20/20, tab Skills, quirks Steady Clumsy Cough", "next hero hero_b: health 20/20", "sheet closed",
                "relationships of hero_a, tab Relationships: hero_b affinity_leaning_level_neutral 0, hero_c affinity_leaning_level_neutral 0, hero_d affinity_leaning_level_neutral 0",
                "glossary held open: 1 token", "glossary closed",
            }, StartHarness.Run<HeroScreensPlayer>(frames: 3000));
        }

        [Fact]
        public void ASkillSwappedOnTheCharacterSheetIsTheOneTheHerosSkillBarOffersInTheNextBattle()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "mode DRIVING", "hero_a equips jab", "mode COMBAT", "hero_a's skill bar: jab" },
                StartHarness.Run<HeroScreensPlayer>(frames: 6000, option: "skills"));
        }

        [Fact]
        public void ALootedTrinketEquippedFromTheInventoryRaisesItsHerosStat()
        {
            Assert.Equal(new[] { "looted lucky_charm", "lucky_charm equipped: hero_a health max +5", "trinket set lucky: hero_a crit chance +0.05", "trinkets in the inventory: none" },
                StartHarness.Run<TrinketPlayer>(frames: 16000)[^4..]);
        }

        [Fact]
        public void AHeroRenamedOnTheCharacterSheetKeepsTheNameInTheSave()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "hero select: random names differ", "hero select: name edit held, named Brand", "party name The Lantern Bearers", "mode DRIVING",
                "hero_a renamed to nothing keeps Brand", "C held back while typing: sheet open", "hero_a renamed Rattler", "mode COMBAT", "mode RESULTS", "mode DRIVING", "saved: Rattler",
            },
                StartHarness.Run<HeroScreensPlayer>(frames: 8000, option: "rename"));
        }
    }

    // A run's player that stops in DRIVING once the party is picked and works the hero screens as its option says (above); with
    // "skills" and "rename" it then drives on through the ambush.
    public class HeroScreensPlayer : RunPlayer
    {
        private int m_step, m_selectStep, m_rolls;
        private string m_firstName;

        // The errors logged until the screens are worked (the road battle's are the combat tests' own).
        private void Awake() => NoteErrors(() => m_step >= 0);

        protected override bool Notes(GameModeType mode) => m_picked && mode != GameModeType.CINEMATIC;

        protected override void Drive()
        {
            if (!m_picked || m_step < 0) { base.Drive(); Saved(); return; }
            Key(Keys.W, false);
            if (Option == "rename") Rename();
            else if (Option == "skills") Skills();
            else Sheet();
        }

        // "rename" at hero select, before the party is picked: the shown hero's random name button, then RenamePet (H) held until
        // the name edit starts, a name typed and the field left; once the party is picked, its name.
        protected override void HeroSelect()
        {
            if (Option != "rename" || m_selectStep < 0 || CommonUiBhv.Instance.IsTutorialArchiveDisplaying)
            {
                base.HeroSelect();
                return;
            }
            Transform select = FindObjectOfType<HeroSelectBhv>().transform;
            var name = select.Find("Name").GetComponent<TMPro.TMP_InputField>();
            switch (m_selectStep++)
            {
                case 0:
                    // Clicked again (up to 20 times) until the name differs from the first it gave.
                    Click(select.Find("randomNameButton"));
                    m_firstName ??= name.text;
                    if (name.text == m_firstName && ++m_rolls < 20) { m_selectStep--; break; }
                    Seen.Add("hero select: random names " + (name.text == m_firstName ? "all " + m_firstName : "differ"));
                    Key(Keys.H, true);
                    break;
                case 1:
                    if (!CommonUiBhv.Instance.IsInputtingText) { m_selectStep--; break; }
                    Key(Keys.H, false);
                    name.text = "Brand";
                    name.DeactivateInputField();
                    Seen.Add("hero select: name edit held, named " + string.Join(",", LibraryActors.LibraryActorsInstance.GetLibraryElements().Where(a => a.ActorName == "Brand").Select(a => a.ActorName)));
                    break;
                case 2:
                    base.HeroSelect();
                    GameObject party = select.Find("PartyName/Text").gameObject;
                    Seen.Add("party name " + (party.activeSelf ? select.Find("PartyName").GetComponent<DataContextBhv>().GetStringValue("party_name") : "hidden"));
                    m_selectStep = -1;
                    break;
            }
        }

        // The sheet's name field: its edit button clears it, the field is left empty (the hero keeps its name), then
        // edited again (the field selected, the game's keys held back while typing: C pressed then leaves the sheet open), a name
        // is typed and the field left; the sheet closed, the player drives on through the road's ambush, after which the game
        // saves on the road.
        private void Rename()
        {
            var name = Open()?.transform.Find("characterSheetTopBarBhv/characterSheetActorTitleBhv/nameInputField").GetComponent<TMPro.TMP_InputField>();
            ActorInstance hero = SheetHero(Open());
            switch (m_step++)
            {
                case 0: Key(Keys.C, true); break;
                case 1: Key(Keys.C, false); break;
                case 2:
                case 4:
                    if (Open() == null) { m_step--; break; }
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null); // the press deselects the field, as the mouse's does
                    Click(Open().transform.Find("characterSheetTopBarBhv/characterSheetActorTitleBhv/editNameObj"));
                    if (m_step > 3) Key(Keys.C, true); // the second edit: C pressed while typing
                    break;
                case 3:
                    name.text = "";
                    name.DeactivateInputField();
                    Seen.Add($"{hero.ActorDataId} renamed to nothing keeps {hero.ActorName}");
                    break;
                case 5: Key(Keys.C, false); break;
                case 6:
                    if (Open() == null) { Seen.Add("C closed the sheet while typing"); Application.Quit(); break; }
                    Seen.Add("C held back while typing: sheet open");
                    name.text = "Rattler";
                    name.DeactivateInputField();
                    Seen.Add($"{hero.ActorDataId} renamed {hero.ActorName}");
                    Key(Keys.C, true);
                    break;
                case 7: Key(Keys.C, false); m_step = -1; break;
            }
        }

        // The sheet's skills: the hero's equipped skill clicked off, the other clicked on; the sheet closed, the player drives on.
        private void Skills()
        {
            switch (m_step++)
            {
                case 0: Key(Keys.C, true); break;
                case 1: Key(Keys.C, false); break;
                case 2:
                    if (Open() == null) { m_step--; break; }
                    ClickSkills(Open(), "strike", "jab");
                    Seen.Add(Equips(SheetHero(Open())));
                    Key(Keys.C, true);
                    break;
                case 3: Key(Keys.C, false); m_step = -1; break;
            }
        }

        // In the battle, the first hero's skill bar on its turn; each hero takes its turn with its equipped skill.
        protected override void Fight()
        {
            ActorInstance hero = Assets.Code.Combat.CombatBhv.Instance.GetCurrentActor();
            if (hero == null || hero.TeamIndex != 0 || Assets.Code.Combat.CombatBhv.Instance.CurrentBattleState != Assets.Code.Combat.BattleState.IN_TURN_SELECT) return;
            var bar = FindObjectsOfType<SelectableSkillButton>().Select(b => b.SkillId).ToArray();
            if (hero.ActorDataId == "hero_a" && bar.Length > 0 && Option == "skills")
            {
                Seen.Add($"hero_a's skill bar: {string.Join(",", bar)}");
                Application.Quit();
                return;
            }
            TakeTurn(hero.GetEquippedCombatSkillIds()[0]);
        }

        // Back on the road after the battle, the save's files that hold the name.
        private void Saved()
        {
            if (Option != "rename" || Singleton<GameModeMgr>.Instance.GetPreviousMode() != GameModeType.RESULTS) return;
            if (System.IO.Directory.GetFiles(Application.persistentDataPath, "*", System.IO.SearchOption.AllDirectories).Any(f => System.IO.File.ReadAllText(f).Contains("\"Rattler\"")))
            {
                Seen.Add("saved: Rattler");
                Application.Quit();
            }
        }

        private void Sheet()
        {
            CommonUiBhv ui = CommonUiBhv.Instance;
            switch (m_step++)
            {
                case 0: Key(Keys.C, true); break;
                case 1: Key(Keys.C, false); break;
                case 2:
                    if (Open() == null) { m_step--; break; }
                    Seen.Add($"sheet open on {Hero(Open())}: health {Stat(Open(), "health_string")}, tab {Open().ActiveTab}, quirks {Quirks(Open())}");
                    Key(Keys.Comma, true);
                    break;
                case 3: Key(Keys.Comma, false); break;
                case 4:
                    Seen.Add($"next hero {Hero(Open())}: health {Stat(Open(), "health_string")}");
                    Key(Keys.C, true);
                    break;
                case 5: Key(Keys.C, false); break;
                case 6:
                    if (ui.IsCharacterSheetActive) { m_step--; break; }
                    Seen.Add("sheet closed");
                    Key(Keys.R, true);
                    break;
                case 7: Key(Keys.R, false); break;
                case 8:
                    if (Open() == null) { m_step--; break; }
                    var mates = Open().GetComponentsInChildren<CharacterSheetRelationshipActorUiBhv>().Select(m => m.GetComponent<DataContextBhv>())
                        .Select(m => $"{LibraryActors.LibraryActorsInstance.GetLibraryElement((uint)m.GetValue("actor_guid").IntValue).ActorDataId} {m.GetValue("affinity_name").StringValue} {m.GetValue("affinity_leaning_ticks").IntValue}");
                    Seen.Add($"relationships of {Hero(Open())}, tab {Open().ActiveTab}: {string.Join(", ", mates)}");
                    Key(Keys.R, true);
                    break;
                case 9: Key(Keys.R, false); break;
                case 10:
                    if (ui.IsCharacterSheetActive) { m_step--; break; }
                    Key(Keys.T, true);
                    break;
                case 11:
                    if (!ui.IsTokenReferenceViewActive) { m_step--; break; }
                    Seen.Add($"glossary held open: {FindObjectOfType<TokenGlossaryWidgetBhv>().GetComponentsInChildren<DataContextBhv>().Length} token");
                    Key(Keys.T, false);
                    break;
                case 12:
                    if (ui.IsTokenReferenceViewActive) { m_step--; break; }
                    Seen.Add("glossary closed");
                    Application.Quit();
                    break;
            }
        }

        internal static CharacterSheetUiBhv Open()
        {
            var screen = CommonUiBhv.Instance.GetCharacterSheetInstance();
            return screen != null && screen.ScreenState == Assets.Code.UI.Screens.UiScreenState.Open ? screen.GetWidget<CharacterSheetUiBhv>() : null;
        }

        // The hero the sheet shows (none without a sheet).
        internal static ActorInstance SheetHero(CharacterSheetUiBhv sheet) => sheet == null ? null : LibraryActors.LibraryActorsInstance.GetLibraryElement(sheet.ActorGuid);

        private static string Hero(CharacterSheetUiBhv sheet) => SheetHero(sheet).ActorDataId;

        // The sheet's skill buttons clicked in turn: an equipped skill clicked goes off, another goes on.
        protected static void ClickSkills(CharacterSheetUiBhv sheet, params string[] skills)
        {
            foreach (string skill in skills)
                Click(sheet.GetComponentsInChildren<CharacterSheetSkillButtonBhv>().First(b => b.SkillId == skill).transform);
        }

        // The skills the hero equips, as noted.
        protected static string Equips(ActorInstance hero) => $"{hero.ActorDataId} equips {string.Join(",", hero.GetEquippedCombatSkillIds())}";

        // The quirk entries the sheet shows (its positive and negative lists, the disease's holder): their names, colours left out.
        internal static string Quirks(CharacterSheetUiBhv sheet) => string.Join(" ", System.Linq.Enumerable.Select(
            sheet.GetComponentsInChildren<Assets.Code.UI.CharacterSheetQuirkBhv>(false), quirk => System.Text.RegularExpressions.Regex.Replace(
                quirk.GetComponent<DataContextBhv>().GetValue("quirk_name").StringValue, "<[^>]*>", "")));

        private static string Stat(CharacterSheetUiBhv sheet, string key) => sheet.GetComponentInChildren<CharacterSheetStatsUiBhv>(true).GetComponent<DataContextBhv>().GetValue(key).StringValue;
    }

    // The Forest stops' player (the first inn's Forest card, its stops on the way), stopped once the cache's loot is taken: the
    // sheet opened on the first hero (C), the inventory (I), the trinket double-clicked onto the sheet's hero; it notes the trinkets
    // looted, how the hero's health maximum changed (the oasis may have raised it before), the trinket set its tag fills the hero's
    // one trinket slot with and the set's bonus to the hero's crit chance, and the trinkets left in the inventory.
    public class TrinketPlayer : CacheLootedPlayer
    {
        private float m_healthMax, m_critChance;

        protected override void AfterCache()
        {
            ActorInstance hero = HeroScreensPlayer.SheetHero(HeroScreensPlayer.Open());
            switch (m_step++)
            {
                case 0:
                    Seen.Add("looted " + Trinkets());
                    Key(Keys.C, true);
                    break;
                case 1: Key(Keys.C, false); break;
                case 2:
                    if (hero == null) { m_step--; break; }
                    m_healthMax = hero.GetClampedStatValue(ActorStatType.HEALTH_MAX);
                    m_critChance = hero.GetClampedStatValue(ActorStatType.CRIT_CHANCE);
                    Key(Keys.I, true);
                    break;
                case 3: Key(Keys.I, false); break;
                case 4:
                    var item = FindObjectsOfType<Assets.Code.UI.Items.PlayerInventoryItemBhv>().FirstOrDefault(i => i.Item?.GetItemDefinition().m_id == "lucky_charm");
                    if (item == null) { m_step--; break; }
                    Click(item.transform);
                    Click(item.transform);
                    break;
                case 5:
                    Seen.Add($"{string.Join(",", hero.GetTrinketInventory().GetValidItems().Select(i => i.GetItemDefinition().m_id))} equipped: {hero.ActorDataId} health max {hero.GetClampedStatValue(ActorStatType.HEALTH_MAX) - m_healthMax:+0;-0;0}");
                    var set = ((Assets.Code.Trinket.TrinketItemInventory)hero.GetTrinketInventory()).CurrentTrinketSetDefinition;
                    Seen.Add($"trinket set {set?.m_Id ?? "none"}: {hero.ActorDataId} crit chance {hero.GetClampedStatValue(ActorStatType.CRIT_CHANCE) - m_critChance:+0.00;-0.00;0}");
                    Seen.Add("trinkets in the inventory: " + Trinkets());
                    Application.Quit();
                    break;
            }
        }

        private static string Trinkets()
        {
            string trinkets = string.Join(",", Assets.Code.Run.RunBhv.Instance.PlayerInventory.GetValidItems().Select(i => i.GetItemDefinition())
                .Where(i => i.m_type == Assets.Code.Item.ItemType.TRINKET).Select(i => i.m_id));
            return trinkets == "" ? "none" : trinkets;
        }
    }
}
