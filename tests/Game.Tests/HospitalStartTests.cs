using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A hospital through the start: in the next region, after its hero story stop (whose story wounds the hero who chose it),
    /// the stagecoach reaches the hospital stop; its enter-node screen entered, the hospital opens on its treatment tab with the
    /// first hero browsed; a full heal is bought with its button for the cost the rules give (the driving rules' heal cost, 4,
    /// times the share of health missing: the story's 5 of 20, and 4 more when the road's ambush clawed that hero), the hero's
    /// health is full; the pharmacy tab opened, its bandage (the stop's loot table `hospital_pharmacy`) is bought for its cost
    /// into the inventory, and the hospital closed, the stop completes in DRIVING.
    /// </summary>
    public class HospitalStartTests
    {
        [Fact]
        public void TheHospitalStopSellsAFullHealForItsCostAndDrivingGoesOn()
        {
            string[] all = StartHarness.Run<HospitalPlayer>(frames: 10000, option: "hero story"), seen = all.Where(s => !s.StartsWith("sfx ") && !s.StartsWith("pharmacy")).ToArray()[^9..];
            var open = System.Text.RegularExpressions.Regex.Match(seen[1], @"^hospital open: hero_a (\d+)/20, gold 2$");
            Assert.True(open.Success, seen[1]);
            int missing = 20 - int.Parse(open.Groups[1].Value);
            Assert.Contains(missing, new[] { 5, 9 });
            AssertHealedAndTreated(all, seen, missing);
            Assert.Equal(new[] { "sfx healTotal", "sfx cureQuirk", "sfx cureDisease" }, all.Where(s => s.StartsWith("sfx "))); // the store sounds, each in its turn
        }

        // After the heal, the quirks generated at the party's pick (hero_a's rows: one of each tag) are treated for the costs
        // hero.Rules.csv names: the disease's cure (4) refused for want of gold, then, with the gold cheat's 10 more, the positive
        // quirk locked (2), the negative one removed (3) and the disease cured (4).
        // With the cheat's 10 more, the pharmacy (its title noted) sells its bandage for 2.
        private static void AssertHealedAndTreated(string[] all, string[] seen, int missing)
        {
            int gold = 2 - (int)System.Math.Ceiling(4 * missing / 20f);
            Assert.Equal(new[] { "reached Hospital", seen[1], $"healed: hero_a 20/20, gold {gold}", "quirks: steady clumsy cough",
                $"cure refused: steady clumsy cough, gold {gold}", $"locked: steady (locked) clumsy cough, gold {gold + 8}",
                $"removed: steady (locked) cough, gold {gold + 5}", $"cured: steady (locked), gold {gold + 1}", "stop done in DRIVING" }, seen);
            Assert.Equal(new[] { $"pharmacy: hospital_title hospital_tab_pharmacy, gold {gold + 11}", $"pharmacy bought: gold {gold + 9}, bandages 1" }, all.Where(s => s.StartsWith("pharmacy")));
        }

        // The party browser moved on by its key: with hero_b first in the party, the hospital opens on hero_b; CycleLeftPanel browses
        // to the second hero, hero_a (wounded by its story), whom the full heal then heals; the therapy tab is opened by the tab key
        // (E: the full heal's button, pressed, gave the screen its focus); the hospital is left by its hold key (HoldExitMenu,
        // Backspace held: the hospital blocks the ordinary back), and the stop completes.
        [Fact]
        public void TheHospitalsPartyBrowserHealsTheSecondHeroBrowsedToByItsKey()
        {
            string[] all = StartHarness.Run<HospitalBrowsePlayer>(frames: 10000, option: "hero story"), seen = all.Where(s => !s.StartsWith("sfx ") && !s.StartsWith("tab ") && !s.StartsWith("pharmacy")).ToArray()[^9..];
            var open = System.Text.RegularExpressions.Regex.Match(seen[1], @"^hospital open: hero_a (\d+)/20, gold 2$");
            Assert.True(open.Success, seen[1]);
            AssertHealedAndTreated(all, seen, 20 - int.Parse(open.Groups[1].Value));
            Assert.Equal(new[] { "tab key: hospital_title hospital_tab_therapy", "tab key: hospital_title hospital_tab_pharmacy" }, all.Where(s => s.StartsWith("tab ")));
        }
    }

    // The hospital player with hero_b picked first, so hero_a (whom the story wounds) is the party's second hero: at the hospital
    // it presses CycleLeftPanel (the comma), whose handler browses the party browser to the next hero, before the heal; it opens
    // the therapy tab with NextTab (E), and the pharmacy with E from therapy, noting the hospital's title each time.
    public class HospitalBrowsePlayer : HospitalPlayer
    {
        private int m_browse, m_tab;

        protected override int FirstPicked => 1;

        protected override int Browsed => 1;

        protected override bool Browse()
        {
            Key(UnityEngine.InputSystem.Key.Comma, m_browse == 0);
            return m_browse++ < 2;
        }

        protected override bool Tab(Transform hospital, string tab)
        {
            Key(UnityEngine.InputSystem.Key.E, m_tab % 3 == 0);
            if (m_tab % 3 == 2) Seen.Add("tab key: " + Title(hospital));
            return m_tab++ % 3 < 2;
        }

        // Backspace held (and kept held: the player quits once the stop completes).
        protected override void Leave(Transform hospital) => Key(UnityEngine.InputSystem.Key.Backspace, true);
    }

    // The hero story's player, driving on after the story; at the hospital it notes the browsed hero's health and the gold, presses
    // the full heal (the pointer down and up on it, then its click), notes them again, treats the quirks on the therapy tab and
    // opens the pharmacy (10 more gold by the cheat), notes its title, buys its item (a double click), notes the gold and the
    // bandages, and closes the hospital; it quits once the stop completes.
    public class HospitalPlayer : HeroStoryPlayer
    {
        private int m_step;
        private readonly System.Collections.Generic.HashSet<string> m_heard = new System.Collections.Generic.HashSet<string>();

        private void Start()
        {
            EventManager.AddListener<EventReachedNode>(evt => { if (evt.m_NodeType == Assets.Code.Map.Generation.NodeType.HOSPITAL) Seen.Add("reached Hospital"); });
            EventManager.AddListener<EventExecuteNodeCompleted>(evt =>
            {
                if (evt.m_NodeType != Assets.Code.Map.Generation.NodeType.HOSPITAL) return;
                Seen.Add("stop done in " + GameModeMgr.CurrentMode.GetName());
                Application.Quit();
            });
        }

        protected override void StoryDone() { }

        protected override void Update()
        {
            base.Update();
            if (!CommonUiBhv.HasInstance() || !CommonUiBhv.Instance.IsHospitalActive) return;
            foreach (string sound in new[] { "healTotal", "cureQuirk", "cureDisease" })
                if (Assets.Code.Audio.AudioEventUtils.IsEventPlaying("event:/sfx/store/" + sound) && m_heard.Add(sound)) Seen.Add("sfx " + sound);
            UiScreenBhv screen = CommonUiBhv.Instance.GetActiveHospitalInstance();
            if (screen.IsAnimating) return;
            Transform hospital = screen.transform;
            switch (m_step++)
            {
                case 0:
                    if (Browse()) { m_step--; break; }
                    Seen.Add("hospital open: " + Hero());
                    Transform heal = hospital.Find("fullHealBtn");
                    ExecuteEvents.Execute(heal.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                    ExecuteEvents.Execute(heal.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                    Click(heal);
                    break;
                case 1:
                    Seen.Add("healed: " + Hero());
                    Seen.Add("quirks: " + Quirks());
                    Click(hospital.Find("cureDiseaseButton"));
                    break;
                case 2:
                    Seen.Add("cure refused: " + Quirks() + ", gold " + Gold());
                    Assets.Code.Game.Cheats.OnAddGold("AddGold", new Assets.Code.Inputs.InputActionDelegateValues(true, false, false, 1f));
                    break;
                case 3:
                    if (Tab(hospital, "TherapyTab")) { m_step--; break; }
                    Click(hospital.Find("positiveQuirksParent/Quirk"));
                    Click(hospital.Find("lockQuirksButton"));
                    break;
                case 4:
                    Seen.Add("locked: " + Quirks() + ", gold " + Gold());
                    Click(hospital.Find("negativeQuirksParent/Quirk"));
                    Click(hospital.Find("removeQuirksButton"));
                    break;
                case 5:
                    Seen.Add("removed: " + Quirks() + ", gold " + Gold());
                    Click(hospital.Find("cureDiseaseButton"));
                    break;
                case 6:
                    Seen.Add("cured: " + Quirks() + ", gold " + Gold());
                    Assets.Code.Game.Cheats.OnAddGold("AddGold", new Assets.Code.Inputs.InputActionDelegateValues(true, false, false, 1f));
                    break;
                case 7:
                    if (Tab(hospital, "PharmacyTab")) { m_step--; break; }
                    Seen.Add("pharmacy: " + Title(hospital) + ", gold " + Gold());
                    Transform bandage = hospital.GetComponent<HospitalScreenBhv>().GetStoreBhv().ItemContainerBhv.GetElement(0).transform;
                    Click(bandage);
                    Click(bandage);
                    break;
                case 8: Seen.Add("pharmacy bought: gold " + Gold() + ", bandages " + RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("bandage"))); Leave(hospital); break;
            }
        }

        // A tab opened (therapy, then pharmacy): its button clicked. True while the player is still opening it.
        protected virtual bool Tab(Transform hospital, string tab)
        {
            Click(hospital.Find(tab));
            return false;
        }

        // The hospital's title (its loc keys, untinted).
        protected static string Title(Transform hospital) => System.Text.RegularExpressions.Regex.Replace(hospital.GetComponent<DataContextBhv>().GetStringValue("hospital_title"), "<[^>]*>", "");

        // The hospital left: its close button.
        protected virtual void Leave(Transform hospital) => Click(hospital.Find("CloseButton"));

        // The browsed hero's quirks, each with its lock (as the hospital's rows show it).
        private string Quirks()
        {
            ActorInstance hero = Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors()[Browsed];
            var quirks = new System.Collections.Generic.List<string>();
            for (int i = 0; i < hero.QuirkContainer.GetNumberOfInstances(); i++)
            {
                Assets.Code.Quirk.QuirkInstance quirk = hero.QuirkContainer.GetInstanceAtIndex(i);
                quirks.Add(quirk.Definition.Id + (quirk.IsLocked() ? " (locked)" : ""));
            }
            return string.Join(" ", quirks);
        }

        private static int Gold() => RunBhv.Instance.PlayerInventory.GetGoldQty();

        // True while the player browses the hospital's party on (none: the first party hero, whom the hospital browses first).
        protected virtual bool Browse() => false;

        // The party hero browsed to (its place in the party).
        protected virtual int Browsed => 0;

        // The browsed hero: its health and the party's gold.
        private string Hero()
        {
            ActorInstance hero = Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors()[Browsed];
            return $"{hero.ActorDataId} {hero.HpRounded}/{hero.GetClampedStatValue(ActorStatType.HEALTH_MAX)}, gold {RunBhv.Instance.PlayerInventory.GetGoldQty()}";
        }
    }
}
