using System.IO;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Run.Queries;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The first run's region ends at its inn, reached by driving: the inn buys its bonus, saves, and a continue comes back to
    /// it; the next region is chosen there and embarked on; the run ends there with its score and candles.
    /// </summary>
    public class InnStartTests
    {
        // The inn's bonus is bought with the party's gold (the start's and the road ambush's loot) while it pays for another, the inn
        // saves itself, and the menu's continue enters the inn again.
        [Fact]
        public void TheInnBuysItsBonusWithItsCostAndSavesAndAContinueComesBackToIt()
        {
            string folder = StartHarness.NewFolder();
            try
            {
                Assert.Equal(new[] { "mode INN", "results shown", "inn waits on the player", "bonus warm_meal", "bonus warm_meal", "gold 2", "saved in INN" },
                    StartHarness.Run<InnPlayer>(folder, 8000, "inn")[^7..]);
                Assert.Equal(new[] { "mode INN", "inn waits on the player" }, StartHarness.Run<InnPlayer>(folder, 3000, "continue")[^2..]);
            }
            finally { Directory.Delete(folder, true); }
        }

        // Embark pressed before a card is chosen shows the cards; the region offered at the inn is chosen on its card, the inn left for it, its embark left, and DRIVING begins in it.
        [Fact]
        public void TheNextRegionChosenAtTheInnIsEmbarkedOnAndDrivenIn()
        {
            Assert.Equal(new[] { "embark before a card: the cards shown", "next region Farm", "mode EMBARK", "mode DRIVING", "driving in Farm" },
                StartHarness.Run<InnPlayer>(frames: 8000, option: "next region")[^5..]);
        }

        // The inn's end-run screen shows the run's score; ending the run there gives the profile that score in candles, and the
        // run's log holds the inn and its bonus.
        [Fact]
        public void ARunEndedAtTheInnShowsItsScoreWritesItsLogAndGivesTheProfileItsCandles()
        {
            Assert.Equal(new[] { "score 10", "run log inn, inn_bonus", "mode DRIVING", "candles 10" }, StartHarness.Run<InnPlayer>(frames: 8000, option: "run end")[^4..]);
        }

        // The inn keeps the party's inventory open on its rest items (its slot count, filled / limit); its store sells a rest item for its gold.
        [Fact]
        public void TheInnShowsThePartysRestItemsAndItsStoreSellsOneForItsCost()
        {
            Assert.Equal(new[] { "inventory shows rest", "gold 2", "bandage 1, gold 0, slots 1 / 8" }, StartHarness.Run<InnPlayer>(frames: 8000, option: "store")[^3..]);
        }

        // A rest item bought at the inn's store is picked in the party's inventory and used on a hero through its rest slot: its
        // buff (5 more max health, until the next inn) is the hero's at once, and the item is used up.
        [Fact]
        public void ARestItemBoughtAtTheInnIsUsedOnAHeroThroughItsRestSlot()
        {
            Assert.Equal(new[] { "hero_a max health 20", "hero_a max health 25, bandages 0" }, StartHarness.Run<InnPlayer>(frames: 8000, option: "rest")[^2..]);
        }

        // With candles, the run begun after the inn's end starts at the Altar of Hope: its unlock is bought with a candle, then
        // on the classes tab the first class's unlock (its track named after the class, its last milestone narrated, no error
        // logged); the collection tab shows the items collected so far by its default filter (currencies: the ambush's gold)
        // and, a tab key on, by the next (rest items: the bandage); then on the cosmetics tab hero_a's two cosmetics, a candle
        // each, and on the items tab an item unlock rolled from its unlock table (the item given, and the cache's trinket table
        // rolls it once unlocked); the profile summary's item share moves from none to all, its cosmetic share from none to two
        // of its three; hero select follows, where the path the class's unlock gives is listed among the class's paths and the
        // hero's weapon kit and palette cycle, then the kit back to the hero's own art, loaded with the palette on (no error
        // logged).
        [Fact]
        public void TheNextRunStartsAtTheAltarOfHopeWhereAnUnlockIsBoughtBeforeHeroSelect()
        {
            Assert.Equal(new[] { "mode ALTAR_OF_HOPE", "candles 10", "unlocked sturdy_wheels, candles 9", "unlocked hero_a_path, candles 8",
                "narration altar_of_hope_upgrade_track_max_0 in ALTAR_OF_HOPE: shown \"The track is full; the altar has no more to give it.\"",
                "profile summary before: items 0%, cosmetics 0%", "cache_trinket rolls lucky_charm", "collection currency: gold", "collection rest: bandage",
                "presented Palette, Weapon Kit; unlocked hero_a_kit True, hero_a_palette True, candles 6", "unlocked hope_charm, candles 5, inventory 1",
                "profile summary after: items 100%, cosmetics 67%", "cache_trinket rolls lucky_charm, hope_charm",
                "mode HERO_SELECT", "hero select paths hero_a, hero_a_path",
                "hero select hero_a: weapon kit hero_a_kit (art hero_a_kit), palette hero_a_palette; marks False, False", "hero select kit back: art hero_a loaded, palette hero_a_palette" },
                StartHarness.Run<InnPlayer>(frames: 12000, option: "altar")[^17..]);
        }
    }

    // The run player on the first run, through the road's ambush to the inn (or, with "continue", back into it from the menu);
    // at the inn it closes the region's results, then as the option says: notes the bonus, gold and save ("inn"), waits for the
    // continued inn ("continue"), picks the next region and embarks ("next region"), ends the run ("run end", "altar"), or opens
    // the store, notes the inventory's filter and the gold, and buys the store's item ("store"); at the altar it opens the
    // upgrades, holds the milestone until it is bought, clicks the first class's portrait on the classes tab, notes the collection
    // tab's items by two filters, holds hero_a's button on the cosmetics tab for each of its cosmetics, holds the items tab's
    // reward button until its item is rolled (the profile summary, opened from the pause menu, read before and after), embarks
    // and confirms leaving with candles left over; at the next hero select it notes the shown hero's paths, then cycles its
    // weapon kit and palette.
    public class InnPlayer : RunPlayer
    {
        private readonly string m_goal = Option;
        private int m_innStep, m_altarStep;
        private bool m_embarked;

        // The next region is embarked on to drive in it, or to drive on to its hero story stop.
        protected virtual bool NextRegion => m_goal == "next region" || m_goal == "hero story";

        // The region picked among the inn's choices, and whether the player drives on in it.
        protected virtual string Region => "Farm";
        protected virtual bool DrivesOn => m_goal == "altar" || m_goal == "hero story";

        protected override string MenuButton => m_goal == "continue" ? "continueButton" : "newGameButton";

        protected override void InMode(GameModeType mode)
        {
            if (mode == GameModeType.INN) Inn();
            else if (mode == GameModeType.EMBARK && !m_embarked) { Click(FindObjectOfType<EmbarkUiBhv>().transform.Find("mouseEmbarkBtn")); m_embarked = true; }
            else if (mode == GameModeType.ALTAR_OF_HOPE) Altar();
        }

        // At a fork (Valley's) the coach slows down and waits for a route: the player steers toward the stop most in line with the
        // coach's heading (the road it keeps to by itself), holding that arrow until its route is chosen.
        protected virtual bool ChoosesRoute => true;
        private UnityEngine.InputSystem.Key m_routeKey = UnityEngine.InputSystem.Key.None;
        private bool m_forkListened;

        private void ChooseRouteAtForks()
        {
            m_forkListened = true;
            EventManager.AddListener<Assets.Code.Map.Events.EventIntersectionStateChanged>(evt =>
            {
                if (!ChoosesRoute || evt.m_ToIntersectionState != Assets.Code.Map.IntersectionState.SLOW_DOWN) return;
                Vector2 coach = Assets.Code.Map.MapMgrBhv.Instance.GetCarriagePos2D(), left = Vector2.Perpendicular(Assets.Code.Map.MapMgrBhv.Instance.GetVehicleDir2D());
                Vector2 stop = FindObjectsOfType<Assets.Code.Map.Generation.TileNodeBhv>().Select(n => new Vector2(n.transform.position.x, n.transform.position.z))
                    .Where(n => Vector2.Dot(n - coach, Assets.Code.Map.MapMgrBhv.Instance.GetVehicleDir2D()) > 0f).OrderBy(n => (n - coach).sqrMagnitude).Take(2)
                    .OrderBy(n => Mathf.Abs(Vector2.Dot(left, n - coach))).First();
                m_routeKey = Vector2.Dot(left, stop - coach) > 0f ? UnityEngine.InputSystem.Key.LeftArrow : UnityEngine.InputSystem.Key.RightArrow;
                Key(m_routeKey, true);
            });
            EventManager.AddListener<Assets.Code.Map.Events.EventRoadIntersectionOptionSelected>(evt =>
            {
                if (m_routeKey != UnityEngine.InputSystem.Key.None) Key(m_routeKey, false);
                m_routeKey = UnityEngine.InputSystem.Key.None;
            });
        }

        protected override void Drive()
        {
            if (!m_forkListened) ChooseRouteAtForks();
            // The route choice's tutorial, shown as the coach first reaches an intersection (Valley's fork), closed.
            if (CommonUiBhv.Instance.IsTutorialArchiveDisplaying) { Click(FindObjectOfType<TutorialArchiveWidgetBhv>().transform.Find("CloseButton")); return; }
            if (m_embarked || m_innStep == 5)
            {
                if (m_embarked) Seen.Add("driving in " + RunBhv.ActiveBiome.GetName());
                else Seen.Add("candles " + ProfileBhv.Instance.GetCurrentProfile().ProfileValues.GetValue(ProfileValueType.CANDLES));
                if (!DrivesOn) Application.Quit();
                m_innStep = 0; // ready for the next region's inn
                m_embarked = false;
                m_drivingFrames = 0;
            }
            base.Drive();
        }

        // The next run's hero select, after the altar: the run ends there.
        protected override void HeroSelect()
        {
            if (m_altarStep == 0) { base.HeroSelect(); return; }
            // The class's unlock at hero select: the path it unlocks is listed among the shown hero's paths.
            var select = FindObjectOfType<HeroSelectBhv>();
            var shown = (ActorBhv)typeof(HeroSelectBhv).GetField("m_SpawnedActor", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(select);
            switch (m_cycleStep)
            {
                case 0:
                    var paths = FindObjectsOfType<ActorPathSelectBhv>().Select(p => p.PathId).ToList();
                    if (paths.Count == 0) return;
                    Seen.Add("hero select paths " + string.Join(", ", paths.OrderBy(p => p)));
                    // The cosmetics bought at the altar (none after the won run's): the shown hero's weapon kit cycled by its key, its
                    // palette by its button; then the kit cycled back by its key to the hero's own art, loaded with the palette on (the
                    // errors logged meanwhile noted).
                    if (!ProfileBhv.Instance.GetCurrentProfile().GetIsUnlocked("hero_a_kit")) { Application.Quit(); return; }
                    Key(UnityEngine.InputSystem.Key.Quote, true);
                    m_cycleStep++;
                    break;
                case 1:
                    Key(UnityEngine.InputSystem.Key.Quote, false);
                    Click(select.transform.Find("heroPaletteTooltip/NextButton"));
                    m_cycleStep++;
                    break;
                case 2:
                    if (shown.IsLoading) return;
                    // Each shown once, its button's new-cosmetic mark is off.
                    Seen.Add($"hero select {shown.ActorInstance.ActorDataId}: weapon kit {shown.ActorInstance.ActorWeaponKitId} (art {shown.CurrentResourceActorArt.name}), palette {shown.CurrentPalette?.name}; " +
                        $"marks {select.transform.Find("weaponKitBtnNotification").gameObject.activeSelf}, {select.transform.Find("heroPaletteBtnNotification").gameObject.activeSelf}");
                    NoteErrors(() => m_cycleStep < 5);
                    Key(UnityEngine.InputSystem.Key.Semicolon, true);
                    m_cycleStep++;
                    break;
                case 3:
                    Key(UnityEngine.InputSystem.Key.Semicolon, false);
                    m_cycleStep++;
                    break;
                case 4:
                    if (shown.IsLoading) return;
                    Seen.Add($"hero select kit back: art {shown.CurrentResourceActorArt.name} loaded, palette {shown.CurrentPalette?.name}");
                    m_cycleStep++;
                    Application.Quit();
                    break;
            }
        }

        private int m_cycleStep;

        private void Inn()
        {
            InnState state = InnBhv.Instance.GetInnState();
            Transform inn = FindObjectOfType<InnPresentationBhv>().transform;
            if (state == InnState.WAIT_TO_CLOSE_RESULTS && m_innStep == 0)
            {
                if (!CloseInnResults()) return;
                Seen.Add("results shown");
                m_innStep++;
                return;
            }
            if (state != InnState.WAIT_ON_PLAYER) return;
            switch (m_innStep)
            {
                case 0:
                case 1:
                    Seen.Add("inn waits on the player");
                    m_innStep = 2;
                    if (m_goal == "inn")
                    {
                        foreach (var bonus in InnPresentationBhv.Instance.ActiveBonusInnDefinitions) Seen.Add("bonus " + bonus.m_Id);
                        Seen.Add("gold " + RunBhv.Instance.PlayerInventory.GetGoldQty());
                        Seen.Add("saved in " + SaveUtils.GetGameModeTypeFromSave().GetName());
                    }
                    if (m_goal == "inn" || m_goal == "continue") Application.Quit();
                    // The player looks around the inn before choosing (as before driving off): the region's rows unload meanwhile.
                    m_wait = 60;
                    break;
                case 2:
                    // The sub-screens' tabs, in order: the region's results, the next region, the stagecoach, the end of the run, the store.
                    // ("next region": the embark button, pressed before a card is chosen, shows the next region's cards.)
                    if (m_goal == "next region") Click(inn.Find("mouseEmbarkBtn"));
                    else Click(inn.Find("SubScreens/Buttons").GetChild(NextRegion ? 1 : m_goal is "store" or "rest" ? 4 : 3).Find("Button"));
                    m_innStep++;
                    break;
                case 3 when NextRegion:
                    var choice = FindObjectOfType<SubScreenBiomeChoiceBhv>();
                    if (choice == null || choice.IsAnimating) return;
                    if (m_goal == "next region") Seen.Add("embark before a card: the cards shown");
                    int card = InnBhv.Instance.GetBiomeChoices().ToList().FindIndex(c => c.m_BiomeGenerationData.GetBiomeType().GetName() == Region);
                    Click(choice.transform.Find("Choice" + card));
                    m_innStep++;
                    break;
                case 3 when m_goal is "store" or "rest":
                    var store = FindObjectOfType<InnStoreUiBhv>();
                    if (store == null || store.IsAnimating || store.ItemContainerBhv.GetElementCount() == 0) return;
                    Seen.Add("inventory shows " + string.Join(", ", CommonUiBhv.Instance.GetPlayerInventoryFilterTypes().Select(t => t.GetName())));
                    Seen.Add("gold " + RunBhv.Instance.PlayerInventory.GetGoldQty());
                    // A store item is bought with a double click.
                    Click(store.ItemContainerBhv.GetElement(0).transform);
                    Click(store.ItemContainerBhv.GetElement(0).transform);
                    m_innStep++;
                    break;
                case 4 when m_goal is "store" or "rest":
                    Seen.Add($"bandage {RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("bandage"))}, gold {RunBhv.Instance.PlayerInventory.GetGoldQty()}, " +
                        $"slots {FindObjectOfType<InventorySlotCountBhv>().GetComponent<DataContextBhv>().GetStringValue("slot_count_string")}");
                    if (m_goal == "store") Application.Quit();
                    else Click(FindObjectOfType<InnStoreUiBhv>().transform.Find("CloseButton"));
                    m_innStep++;
                    break;
                // "rest": with the store closed, the bandage is picked in the inventory the inn keeps open, then the first hero's
                // rest slot clicked; the hero noted before and after.
                case 5 when m_goal == "rest":
                    if (InnPresentationBhv.Instance.HasSubScreensActive()) return;
                    Click(FindObjectsOfType<PlayerInventoryItemBhv>().First(i => ItemUtils.IsValid(i.Item) && i.Item.GetItemDefinition().m_id == "bandage").transform);
                    m_innStep++;
                    break;
                case 6 when m_goal == "rest":
                    var slot = FindObjectOfType<RestWidgetBhv>().transform.Find("HeroSlot0").GetComponent<RestItemSlotBhv>();
                    Seen.Add(Hero(slot.GetTargetActor()));
                    Click(slot.transform);
                    Seen.Add(Hero(slot.GetTargetActor()) + ", bandages " + RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("bandage")));
                    Application.Quit();
                    break;
                case 3:
                    var endRun = FindObjectOfType<SubScreenInnEndRunBhv>();
                    if (endRun == null || endRun.IsAnimating) return;
                    Seen.Add("score " + endRun.GetComponent<DataContextBhv>().GetStringValue("total_score"));
                    Seen.Add("run log " + string.Join(", ", QueryRunLogChapter.Trigger(null, true).DisplayedLogEntries.Select(e => e.m_RunLogEntryType.GetName()).Distinct()));
                    Click(endRun.transform.Find("EndRunButton"));
                    m_innStep++;
                    break;
                case 4 when NextRegion:
                    if (!InnBhv.Instance.HasSelectedBiomeChoice() || FindObjectOfType<SubScreenBiomeChoiceBhv>() != null) return;
                    Seen.Add("next region " + InnBhv.Instance.GetSelectedBiomeChoice().m_BiomeGenerationData.GetBiomeType().GetName());
                    Click(inn.Find("mouseEmbarkBtn"));
                    m_innStep++;
                    break;
                case 4:
                case 5:
                    // The embark's or the end of the run's confirmation.
                    var dialog = FindObjectOfType<ConfirmationDialogBhv>();
                    if (dialog == null) return;
                    Click(dialog.transform.Find("ConfirmButton"));
                    m_innStep = 5;
                    break;
            }
        }

        // The altar's later sub-screens, one step a frame, true once done: the collection's, the cosmetics' and the items', between
        // the profile summary read before and after.
        protected virtual bool AltarSubScreens() => ProfileSummary("before") && Collection() && Cosmetics() && Items() && ProfileSummary("after");

        // An altar sub-screen's tab (by its label, the screen's name).
        protected static Transform AltarTab(string screen) => FindObjectOfType<AltarOfHopeUiBhv>().transform.parent.Find("SubScreens/Buttons").Cast<Transform>()
            .First(b => b.Find("Label").GetComponent<TMPro.TextMeshProUGUI>().text == Assets.Code.Locale.Localization.Instance.GetString("sub_screen_" + screen)).Find("Button");

        // The collection tab: the items it shows (each item's icon, named after the item) by its default filter (currencies),
        // then by the next (the NextTab key), then closed.
        private int m_collectionStep;

        protected bool Collection()
        {
            var collection = FindObjectOfType<AltarCollectionSubscreenBhv>();
            string Shown() => string.Join(", ", collection.GetComponentsInChildren<UninteractableRewardItemBhv>().Select(i => i.transform.Find("itemIcon").GetComponent<UnityEngine.UI.Image>().sprite?.name));
            switch (m_collectionStep++)
            {
                case 0: Click(AltarTab("collection")); m_wait = 10; break;
                case 1: Seen.Add("collection currency: " + Shown()); Key(UnityEngine.InputSystem.Key.E, true); break;
                case 2: Key(UnityEngine.InputSystem.Key.E, false); m_wait = 10; break;
                case 3: Seen.Add("collection rest: " + Shown()); Click(collection.transform.Find("CloseButton")); break;
                default: return collection == null;
            }
            return false;
        }

        // The cosmetics tab: hero_a's reward button held until one of its cosmetics is rolled, the presentation's pause continued
        // with Submit, then held again for the other. True once the tab is closed.
        private int m_cosmeticStep, m_summaryStep;
        private readonly System.Collections.Generic.HashSet<string> m_summaries = new System.Collections.Generic.HashSet<string>();
        private readonly System.Collections.Generic.List<string> m_presented = new System.Collections.Generic.List<string>();

        private bool Cosmetics()
        {
            ProfileInstance profile = ProfileBhv.Instance.GetCurrentProfile();
            var screen = FindObjectOfType<AltarCosmeticSubScreenBhv>();
            switch (m_cosmeticStep)
            {
                case 0:
                case 1:
                    Click(AltarTab("cosmetics"));
                    m_cosmeticStep = 2;
                    break;
                case 2:
                    if (screen == null || screen.IsPresenting) return false;
                    ExecuteEvents.Execute(screen.GetComponentInChildren<AltarItemRewardButtonBhv>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                    m_cosmeticStep++;
                    break;
                case 3:
                    // The presentation waits on its pause: the cosmetic rolled is named, then Submit continues it.
                    var reward = screen.transform.Find("Reward").GetComponent<UnityEngine.Playables.PlayableDirector>();
                    if (reward.state != UnityEngine.Playables.PlayState.Paused || reward.time == 0) return false;
                    m_presented.Add(screen.transform.Find("dataContextBhv").GetComponent<DataContextBhv>().GetStringValue("item_name"));
                    Key(UnityEngine.InputSystem.Key.Enter, true);
                    m_cosmeticStep++;
                    break;
                case 4:
                    Key(UnityEngine.InputSystem.Key.Enter, false);
                    m_cosmeticStep = m_presented.Count < 2 ? 2 : 5;
                    break;
                case 5:
                    if (screen.IsPresenting) return false;
                    Seen.Add($"presented {string.Join(", ", m_presented.OrderBy(p => p))}; unlocked hero_a_kit {profile.GetIsUnlocked("hero_a_kit")}, hero_a_palette {profile.GetIsUnlocked("hero_a_palette")}, candles {profile.ProfileValues.GetValue(ProfileValueType.CANDLES)}");
                    Click(screen.transform.Find("CloseButton"));
                    m_cosmeticStep++;
                    break;
                case 6:
                    return screen == null;
            }
            return false;
        }

        // The items tab: its reward button held until the roll's presentation holds for the player, then continued and closed.
        private int m_itemStep;

        private bool Items()
        {
            ProfileInstance profile = ProfileBhv.Instance.GetCurrentProfile();
            var screen = FindObjectOfType<AltarItemSubScreenBhv>();
            switch (m_itemStep)
            {
                case 0: Click(AltarTab("items")); break;
                case 1:
                    if (screen == null) return false;
                    ExecuteEvents.Execute(screen.GetComponentInChildren<AltarItemRewardButtonBhv>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                    break;
                case 2:
                    // The reward's presentation held for the player: its timeline paused partway.
                    var presentation = screen.transform.Find("rewardDirector").GetComponent<UnityEngine.Playables.PlayableDirector>();
                    if (presentation.state != UnityEngine.Playables.PlayState.Paused || presentation.time == 0) return false;
                    Seen.Add($"unlocked hope_charm, candles {profile.ProfileValues.GetValue(ProfileValueType.CANDLES)}, inventory {RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("hope_charm"))}");
                    ExecuteEvents.Execute(screen.GetComponentInChildren<AltarItemRewardButtonBhv>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                    Click(screen.transform.Find("ContinueButton"));
                    break;
                case 3:
                    if (screen.IsPresenting) return false;
                    Click(screen.transform.Find("CloseButton"));
                    break;
                default: return screen == null;
            }
            m_itemStep++;
            return false;
        }

        // The items a cache's trinket table can roll for the profile (its locked items left out).
        private static string CacheTrinkets()
        {
            var rolls = new System.Collections.Generic.HashSet<Assets.Code.Loot.Reward<Assets.Code.Loot.LootType>>();
            Assets.Code.Loot.LibraryLoot.CollectAllPossibleLoot("cache_trinket", true, rolls);
            return string.Join(", ", rolls.Select(r => r.m_id));
        }

        // The profile summary from the pause menu (one step a frame): its item and cosmetic shares noted (and what the cache's
        // trinket table rolls), the summary closed, then the pause menu. True once the menu is closed.
        private bool ProfileSummary(string when)
        {
            if (m_summaries.Contains(when)) return true;
            var pause = ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) > 0 ? FindObjectOfType<Assets.Code.UI.Controllers.PauseMenuUiControllerBhv>() : null;
            var summary = FindObjectOfType<ProfileSummaryWidgetBhv>();
            switch (m_summaryStep)
            {
                case 0: Key(UnityEngine.InputSystem.Key.Escape, true); m_summaryStep++; break;
                case 1:
                    Key(UnityEngine.InputSystem.Key.Escape, false);
                    if (pause == null) { m_summaryStep = 0; break; }
                    Click(pause.transform.Find("ProfileButton"));
                    m_summaryStep++;
                    break;
                case 2:
                    if (summary == null || summary.GetComponent<UiScreenBhv>().ScreenState != UiScreenState.Open) break;
                    DataContextBhv shares = summary.GetComponent<DataContextBhv>();
                    Seen.Add($"profile summary {when}: items {shares.GetStringValue("items_value")}, cosmetics {shares.GetStringValue("cosmetic_value")}");
                    Seen.Add("cache_trinket rolls " + CacheTrinkets());
                    Click(summary.transform.Find("CloseButton"));
                    m_summaryStep++;
                    break;
                case 3:
                    if (summary != null && summary.GetComponent<UiScreenBhv>().ScreenState != UiScreenState.Closed) break;
                    Key(UnityEngine.InputSystem.Key.Escape, true);
                    m_summaryStep++;
                    break;
                case 4:
                    Key(UnityEngine.InputSystem.Key.Escape, false);
                    m_summaryStep++;
                    break;
                case 5:
                    if (pause != null) { m_summaryStep = 3; break; }
                    m_summaries.Add(when);
                    m_summaryStep = 0;
                    return true;
            }
            return false;
        }

        private static string Hero(ActorInstance hero) => $"{hero.ActorDataId} max health {hero.HpMax}";

        private void Altar()
        {
            ProfileInstance profile = ProfileBhv.Instance.GetCurrentProfile();
            switch (m_altarStep)
            {
                case 0:
                    Seen.Add("candles " + profile.ProfileValues.GetValue(ProfileValueType.CANDLES));
                    Click(FindObjectOfType<AltarOfHopeUiBhv>().transform.parent.Find("SubScreens/Buttons").GetChild(0).Find("Button"));
                    m_altarStep++;
                    break;
                case 1:
                    var milestone = FindObjectOfType<ProgressTrackMilestoneBhv>();
                    if (milestone == null) return;
                    ExecuteEvents.Execute(milestone.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                    m_altarStep++;
                    break;
                case 2:
                    if (!profile.GetIsUnlocked("sturdy_wheels")) return;
                    Seen.Add("unlocked sturdy_wheels, candles " + profile.ProfileValues.GetValue(ProfileValueType.CANDLES));
                    ExecuteEvents.Execute(FindObjectOfType<ProgressTrackMilestoneBhv>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                    Click(FindObjectOfType<AltarGeneralSubScreenBhv>().transform.Find("CloseButton"));
                    m_altarStep++;
                    break;
                case 3:
                    // The classes tab: the first class's portrait clicked spends a candle on its track, named after the class.
                    if (FindObjectOfType<AltarGeneralSubScreenBhv>() != null) return;
                    Click(FindObjectOfType<AltarOfHopeUiBhv>().transform.parent.Find("SubScreens/Buttons").GetChild(1).Find("Button"));
                    m_altarStep++;
                    break;
                case 4:
                    // Once the stagecoach track's narration is over: the errors logged until the class's narration is heard, noted.
                    var hero = FindObjectOfType<AltarClassHeroBhv>();
                    if (hero == null || Assets.Code.Audio.Narration.NarrationMgr.Instance.IsPlaying) return;
                    NoteErrors(() => m_altarStep < 6);
                    ExecuteEvents.Execute(hero.transform.Find("Portrait").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                    m_altarStep++;
                    break;
                case 5:
                    if (!profile.GetIsUnlocked("hero_a_path") || AudioPlayer.Narrating("upgrade_track_max") is not string line) return;
                    Seen.Add("unlocked hero_a_path, candles " + profile.ProfileValues.GetValue(ProfileValueType.CANDLES));
                    Seen.Add(line);
                    Click(FindObjectOfType<AltarClassSubScreenBhv>().transform.Find("CloseButton"));
                    m_altarStep++;
                    break;
                case 6:
                    if (FindObjectOfType<AltarClassSubScreenBhv>() != null || !AltarSubScreens()) return;
                    Click(FindObjectOfType<AltarOfHopeUiBhv>().transform.Find("mouseEmbarkBtn"));
                    m_altarStep++;
                    break;
                case 7:
                    // Every unlock bought: the candles left over are confirmed before leaving.
                    var dialog = FindObjectOfType<ConfirmationDialogBhv>();
                    if (dialog == null) return;
                    Click(dialog.transform.Find("ConfirmButton"));
                    m_altarStep++;
                    break;
            }
        }
    }
}
