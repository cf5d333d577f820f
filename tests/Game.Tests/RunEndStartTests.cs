using System.Linq;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Run.Queries;
using Assets.Code.UI;
using Assets.Code.UI.HeroSelect;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Story;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A run to its end through the start: the first inn's Farm, its stops and its inn, whose only choice (the run's one typical
    /// region done) is the boss's end region; embarked on, its mountain stop starts the boss's battle. Won, the run ends as a
    /// victory (its log, its score's victory lines, its candles on the profile) and the next run starts at the game results stop,
    /// whose screen shows it, then reaches the Altar of Hope, where a memory is bought and placed on a hero who survived the boss
    /// (the sheet and hero select's card show it); lost, the run ends with the party dead and the next run's results show that.
    /// The boss rolls hero_a its run goal (run_goals.Group.csv: reach the mountain stop), which the driving HUD's region panel
    /// shows; met at the mountain stop, it is in the run's log, adds its score (run_goals_class) to the run's end and is counted
    /// on the profile.
    /// </summary>
    public class RunEndStartTests
    {
        [Fact]
        public void ARunWonAtTheBossEndsAsAVictoryWithItsScoreAndCandles()
        {
            string[] seen = StartHarness.Run<RunEndPlayer>(frames: 24000, option: "won");
            Assert.Equal(new[]
            {
                "next region MountainBrain", "mode EMBARK", "reached Gate", "mode DRIVING", "driving in MountainBrain", "title shown, driving HUD False", "title ended, driving HUD True",
                "region panel: hero_a Reach the mountain (0/1), 5 candles",
                "reached StoryCultistMountain01", "story screen open", "StoryCultistMountain01: chooser -2", "reached Bridge",
                "reached StoryCultistMountain02", "story screen open", "StoryCultistMountain02: party -1", "reached Mountain", "run goal reach_mountain met by hero_a, 5", "mode COMBAT", "boss_a_actor fought",
                "game over victory, run log inn, inn_bonus, then boss_kill, run_goal", "mode DRIVING",
                "results victory: run_goals_class 5, first_end_boss_victory 10, victory 20, inn_bonus 10", "candles 45", "profile run goals: reach_mountain 1",
                "RunEnded victory, candles 45: run_goals_class 5, first_end_boss_victory 1, victory 1, inn_bonus 10", "steam boss_a_victory True", "profile summary: Victory over the End Boss, icon boss_a_victory",
                "mode ALTAR_OF_HOPE", "candles 45", "unlocked sturdy_wheels, candles 44", "unlocked hero_a_path, candles 43",
                "narration altar_of_hope_upgrade_track_max_0 in ALTAR_OF_HOPE: shown \"The track is full; the altar has no more to give it.\"", "collection currency: gold", "collection rest: bandage",
                "memory heroes 4, the altar sells nothing", "unlocked memory_pack, candles 42, the altar sells boss_memory", "memory boss_memory placed on hero_a, candles 40", "sheet of hero_a, memories boss_memory",
                "mode HERO_SELECT", "hero select card of hero_a: memory shown True", "hero select paths hero_a, hero_a_path",
            }, seen[System.Array.LastIndexOf(seen, "next region MountainBrain")..].Where(line => !line.StartsWith("holding ")));
        }

        [Fact]
        public void ARunLostAtTheBossEndsWithThePartyDead()
        {
            Assert.Equal(new[] { "boss_a_actor fought", "game over party_dead", "mode DRIVING", "results party_dead: run_goals_class 5, inn_bonus 10" },
                StartHarness.Run<RunEndPlayer>(frames: 24000, option: "lost")[^4..]);
        }
    }

    // The hero story's player driving on through Farm (the hospital closed unused) and its inn to the boss's end region: at the
    // boss it strikes ("won") or passes ("lost") each hero's turn; it notes the game over and the run's log while the battle
    // ends, then the game results screen of the next run, and quits there after a lost run; after a won run it notes the RunEnded
    // event, the achievement on Steam and, through the pause menu, the profile summary's achievements, closes them, drives on to
    // the altar (its tabs as the inn's player takes them, then the memories) and quits at hero select.
    public class RunEndPlayer : HeroStoryPlayer
    {
        private readonly string m_goal = Option;
        private bool m_fought;
        private StoryChoiceButtonBhv m_storyHeld;
        private string m_chooser;
        private System.Collections.Generic.Dictionary<string, float> m_before;
        private int m_summaryStep, m_panelStep, m_summaryWait;

        protected override bool NextRegion => true;
        protected override bool DrivesOn => true;
        protected override string Region => RunBhv.Instance.RunManager.GetIsNextBiomeEndBiome() ? RunBhv.Instance.RunManager.Boss.m_EndBiomeType.GetName() : "Farm";

        protected override void StoryDone() { }

        // The game over, as the run ends: its reason, and on a victory the run's log (the chapter before the end region's, then
        // the end region's own, where the boss's kill is).
        // In the end region: each stop reached, the gate's title shown and ended (and the driving HUD with it), each cultist
        // mountain story's stop done: the health each hero lost or gained by it (its chooser's as "chooser"; "party" when alike).
        private void Start()
        {
            EventManager.AddListener<EventGameOver>(evt => Seen.Add("game over " + evt.m_score.GetGameOverReason().GetName() + (evt.m_score.GetIsVictory()
                ? $", run log {Log(-1)}, then {Log(null)}" : "")));
            EventManager.AddListener<EventReachedNode>(evt => { if (InEndRegion) Seen.Add("reached " + evt.m_NodeType.GetName()); });
            EventManager.AddListener<Assets.Code.Map.Events.EventBiomeTitleStateChanged>(evt =>
            {
                if (!InEndRegion) return;
                Seen.Add("title " + (evt.m_isDisplaying ? "shown" : "ended") + ", driving HUD " + GameUIBhv.Instance.IsDrivingUIActive);
                if (!evt.m_isDisplaying && m_panelStep == 0) m_panelStep = 1;
            });
            EventManager.AddListener<Assets.Code.Run.Events.EventRunGoalCompleted>(evt => Seen.Add($"run goal {evt.m_RunGoalId} met by " +
                Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>.Instance.GetLibraryElement(evt.m_ActorGuid).ActorDataId + ", " + evt.m_Score));
            EventManager.AddListener<EventExecuteNodeCompleted>(evt =>
            {
                if (!InEndRegion || !evt.m_NodeType.GetName().StartsWith("StoryCultistMountain")) return;
                var changes = Party().Where(h => h.Value != m_before[h.Key]).Select(h => (h.Key == m_chooser ? "chooser" : h.Key, h.Value - m_before[h.Key])).ToList();
                Seen.Add(evt.m_NodeType.GetName() + ": " + (changes.Count == m_before.Count && changes.All(c => c.Item2 == changes[0].Item2) ? $"party {changes[0].Item2:+0;-0}"
                    : string.Join(", ", changes.Select(c => $"{c.Item1} {c.Item2:+0;-0}"))));
            });
        }

        // A chapter of the run's log (null the current one, -1 the one before): its entries' types.
        private static string Log(int? chapter) => string.Join(", ", QueryRunLogChapter.Trigger(chapter, true).DisplayedLogEntries.Select(e => e.m_RunLogEntryType.GetName()).Distinct());

        private static bool InEndRegion => RunBhv.ActiveBiome.m_SubType == BiomeSubType.END;

        private static System.Collections.Generic.Dictionary<string, float> Party() => CampaignBhv.Instance.Roster.GetPartyActors().ToDictionary(h => h.ActorDataId, h => h.HpRounded);

        // The region panel (B) opened once the end region's title has ended: each hero's goal it shows (its hero, text and candle
        // score) noted, then closed.
        private void RegionPanel()
        {
            switch (m_panelStep++)
            {
                case 1: Key(UnityEngine.InputSystem.Key.B, true); break;
                case 2: Key(UnityEngine.InputSystem.Key.B, false); break;
                case 3:
                    if (!GameUIBhv.Instance.IsBiomePanelActive) { m_panelStep = 1; break; }
                    Seen.Add("region panel: " + string.Join(", ", FindObjectsOfType<BiomePanelHeroGoalBhv>().Select(g => g.GetComponent<DataContextBhv>())
                        .Select(d => $"{CampaignBhv.Instance.Roster.GetPartyActors()[d.name[^1] - '0'].ActorDataId} {d.GetStringValue("actor_goal")}, {d.GetStringValue("candle_score")} candles")));
                    Key(UnityEngine.InputSystem.Key.B, true);
                    break;
                case 4: Key(UnityEngine.InputSystem.Key.B, false); break;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (m_panelStep > 0 && m_panelStep < 5) RegionPanel();
            if (m_summaryStep > 0 && !CommonUiBhv.Instance.IsGameResultsActive && m_summaryWait-- <= 0) ProfileSummary();
            // The encounter's tutorial, shown a second into a story's choice (it pauses the game): closed.
            if (CommonUiBhv.HasInstance() && CommonUiBhv.Instance.IsTutorialArchiveDisplaying && GameModeMgr.CurrentMode == GameModeType.DRIVING)
                Click(FindObjectOfType<TutorialArchiveWidgetBhv>().transform.Find("CloseButton"));
            // A cultist mountain story: the button of the hero offered it held until chosen (the party's health and the chooser kept),
            // then let go.
            if (m_storyHeld == null && CommonUiBhv.HasInstance() && CommonUiBhv.Instance.IsStoryScreenActive && InEndRegion)
            {
                m_storyHeld = FindObjectsOfType<StoryChoiceButtonBhv>().FirstOrDefault(b => b.Hoverable);
                if (m_storyHeld == null) return;
                m_chooser = Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>.Instance.GetLibraryElement(m_storyHeld.ActorGuid).ActorDataId;
                m_before = Party();
                ExecuteEvents.Execute(m_storyHeld.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            }
            else if (m_storyHeld != null && !m_storyHeld.Hoverable)
            {
                ExecuteEvents.Execute(m_storyHeld.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                m_storyHeld = null;
            }
            if (CommonUiBhv.HasInstance() && CommonUiBhv.Instance.IsHospitalActive && !CommonUiBhv.Instance.GetActiveHospitalInstance().IsAnimating)
                Click(CommonUiBhv.Instance.GetActiveHospitalInstance().transform.Find("CloseButton"));
        }

        protected override void Fight()
        {
            bool boss = RunBhv.ActiveBiome.m_SubType == BiomeSubType.END;
            if (boss && !m_fought) Seen.Add(Team(1)[0].ActorDataId + " fought");
            m_fought |= boss;
            TakeTurn(boss && m_goal == "lost" ? null : "strike");
        }

        // The last run's results on the screen: its reason and its score lines (each scoring line's reason and points), and on a
        // victory the profile's candles.
        protected override void GameResultsOpen()
        {
            ScoreInstance score = CampaignBhv.Instance.LastRunScore;
            Seen.Add($"results {score.GetGameOverReason().GetName()}: " + string.Join(", ", FindObjectOfType<GameOverScreenWidgetBhv>().GetComponentsInChildren<GameOverScoreLabelBhv>()
                .Select(l => l.GetComponentInChildren<DataContextBhv>()).Select(d => System.Text.RegularExpressions.Regex.Replace(d.GetStringValue("score_reason"), "<[^>]*>|results_scoring_", "") + " " + d.GetStringValue("score_value")).Where(line => !line.EndsWith(" 0"))));
            if (score.GetIsVictory()) Seen.Add("candles " + ProfileBhv.Instance.GetCurrentProfile().ProfileValues.GetValue(ProfileValueType.CANDLES));
            if (score.GetIsVictory()) Seen.Add("profile run goals: reach_mountain " + PlayerCollectionMgr.Instance.SaveInstance.GetRunGoalCompletedCount("reach_mountain"));
            if (!score.GetIsVictory()) { Application.Quit(); return; }
            // A won run's end in the PlayFab stand-in's log (its RunEnded event's score lines and reason) and its achievement on Steam.
            var data = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadLines(System.IO.Path.Combine(Application.persistentDataPath, "PlayFabLocal", "events.log"))
                .Single(l => l.Contains("\"EventName\":\"RunEnded\"")))["Body"]["EventData"];
            Seen.Add($"RunEnded {data["GameOverReason"]}, candles {data["CandlesAdded"]}: " + string.Join(", ", Assets.Code.Score.ScoreType.GetInstances().Where(t => score.GetScore(t) != 0).Select(t => $"{t.GetName()} {data[t.GetName()]}")));
            Seen.Add("steam boss_a_victory " + (Steamworks.SteamUserStats.GetAchievement("boss_a_victory", out bool achieved) && achieved));
            m_summaryStep = 1;
        }

        // After a won run's results: Escape opens the pause menu, whose profile button opens the profile summary; its achievements
        // (title and icon) are noted, then both are closed.
        private void ProfileSummary()
        {
            switch (m_summaryStep++)
            {
                case 1: Key(UnityEngine.InputSystem.Key.Escape, true); break;
                case 2:
                    Key(UnityEngine.InputSystem.Key.Escape, false);
                    var pause = ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) > 0 ? FindObjectOfType<Assets.Code.UI.Controllers.PauseMenuUiControllerBhv>() : null;
                    if (pause == null) { m_summaryStep = 1; break; }
                    Click(pause.transform.Find("ProfileButton"));
                    break;
                case 3:
                    var summary = FindObjectOfType<ProfileSummaryWidgetBhv>();
                    if (summary == null || summary.GetComponent<UiScreenBhv>().ScreenState != UiScreenState.Open) { m_summaryStep = 3; break; }
                    Seen.Add("profile summary: " + string.Join(", ", summary.transform.Find("AchievementPool").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<DataContextBhv>())
                        .Select(d => d.GetStringValue("achievement_title") + ", icon " + d.GetSpriteValue("achievement_icon").name)));
                    m_summaryStep = 10;
                    break;
                // Escape pressed and let go until the summary and the pause menu are closed: the player drives on to the altar.
                case 10: Key(UnityEngine.InputSystem.Key.Escape, true); break;
                case 11: Key(UnityEngine.InputSystem.Key.Escape, false); m_summaryWait = 30; break;
                case 12:
                    bool open = FindObjectOfType<ProfileSummaryWidgetBhv>() != null || ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) > 0;
                    m_summaryStep = open ? 10 : 0;
                    break;
            }
        }

        // The altar after the won run: the collection, then the memories tab: the memory track's milestone held until
        // bought (the altar's store, empty till then, gets the memory its loot table gives), the first hero's memory slot clicked (the heroes listed
        // are the boss's survivors) and the memory the panel offers clicked, bought for candles and placed on the hero; the hero's
        // portrait right-clicked opens the sheet, which shows the memory; the sheet's key closes it, then the tab is closed.
        private int m_memoryStep;
        private Assets.Code.Actor.ActorInstance m_remembered;

        protected override bool AltarSubScreens() => Collection() && Memories();

        // The altar's memory store: none before memory_pack is bought (its loot table locked behind it).
        private static string Sold() => string.Join(", ", Assets.Code.AltarOfHope.AltarOfHopeBhv.Instance.GetMemoryStoreInventory().GetValidItems()
            .Select(i => i.GetItemDefinition().m_id).DefaultIfEmpty("nothing"));

        private bool Memories()
        {
            var screen = FindObjectOfType<AltarMemorySubScreenBhv>();
            ProfileInstance profile = ProfileBhv.Instance.GetCurrentProfile();
            switch (m_memoryStep++)
            {
                case 0: Click(AltarTab("memories")); m_wait = 10; break;
                case 1:
                    Seen.Add($"memory heroes {screen.GetComponentsInChildren<AltarMemoryActorBhv>().Length}, the altar sells {Sold()}");
                    ExecuteEvents.Execute(screen.GetComponentInChildren<ProgressTrackMilestoneBhv>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                    break;
                case 2:
                    if (!profile.GetIsUnlocked("memory_pack")) { m_memoryStep--; break; }
                    ExecuteEvents.Execute(screen.GetComponentInChildren<ProgressTrackMilestoneBhv>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                    Seen.Add($"unlocked memory_pack, candles {profile.ProfileValues.GetValue(ProfileValueType.CANDLES)}, the altar sells {Sold()}");
                    Click(screen.GetComponentInChildren<AltarMemoryBhv>().transform);
                    m_wait = 5;
                    break;
                case 3: Click(screen.GetComponentInChildren<AltarSelectMemoryBhv>().transform); break;
                case 4:
                    m_remembered = Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>.Instance.GetLibraryElements(a => a.GetMemoryInventory().GetNumberOfFilledSlots() > 0).Single();
                    Seen.Add($"memory {m_remembered.GetMemoryInventory().GetValidItems().Single().GetItemDefinition().m_id} placed on {m_remembered.ActorDataId}, candles {profile.ProfileValues.GetValue(ProfileValueType.CANDLES)}");
                    // The first hero's row, whose slot was clicked: its portrait right-clicked.
                    ExecuteEvents.Execute(screen.GetComponentInChildren<AltarMemoryActorBhv>().transform.Find("Portrait").gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
                    m_wait = 20;
                    break;
                case 5:
                    Seen.Add($"sheet of {Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>.Instance.GetLibraryElement(CommonUiBhv.Instance.ActiveCharacterSheetActorGuid.Value).ActorDataId}, memories " +
                        string.Join(", ", FindObjectOfType<CharacterSheetStatsUiBhv>().transform.Find("memoryPool").GetComponentsInChildren<Assets.Code.UI.Items.UninteractableRewardItemBhv>().Select(i => i.transform.Find("itemIcon").GetComponent<UnityEngine.UI.Image>().sprite?.name)));
                    Key(UnityEngine.InputSystem.Key.C, true);
                    break;
                case 6: Key(UnityEngine.InputSystem.Key.C, false); m_wait = 20; break;
                case 7: Click(screen.transform.Find("CloseButton")); break;
                default: return screen == null;
            }
            return false;
        }

        // The next run's hero select: the remembered hero's card shows its memory.
        protected override void HeroSelect()
        {
            if (m_remembered != null && FindObjectsOfType<HeroSelectActorUIBhv>().FirstOrDefault(e => e.ActorInstance == m_remembered) is HeroSelectActorUIBhv card)
            {
                Seen.Add($"hero select card of {m_remembered.ActorDataId}: memory shown {card.transform.Find("memoriedObject").gameObject.activeSelf}");
                m_remembered = null;
            }
            base.HeroSelect();
        }
    }
}
