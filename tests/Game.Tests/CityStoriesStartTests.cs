using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Inn;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Run;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Story.Events;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Story;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// City's story stops through the start: the first inn's City card embarks on City, whose rows hold a cultist, an assist,
    /// a resist and a cosmic story stop (the order its generation rolls). At each the enter-node screen is entered, the story
    /// screen offers one hero the story of the stop's type (city_stories.Group.csv), held to choose it; its effects fall as
    /// the story data reads them (the cosmic story's effect also adds a negative quirk), and the stop completes in DRIVING.
    /// </summary>
    public class CityStoriesStartTests
    {
        [Fact]
        public void ACultistStoryWoundsTheHeroWhoChoosesIt()
        {
            var (hero, before, after, _) = Play("StoryCultist", "Cultist city_cultist");
            Assert.Equal(before.Select(h => h.Name == hero ? h with { Hp = h.Hp - 3 } : h), after);
        }

        // The button held plays the hold's sound (AudioPathsBhv's story choice hold) from the press; no hold finds its event
        // reference invalid.
        [Fact]
        public void AStoryChoiceHeldPlaysItsHoldSound() =>
            Assert.Contains("hold: sound playing, invalid 0", StartHarness.Shared<CityStoryPlayer>(CityStoryPlayer.Frames, "StoryCultist"));

        [Fact]
        public void AnAssistStoryHealsThePartyHeroes()
        {
            var (_, before, after, _) = Play("StoryAssist", "Assist city_assist");
            Assert.Equal(before.Select(h => h with { Hp = System.Math.Min(h.Hp + 2, h.HpMax) }), after);
        }

        // The buff's 5 more max health: the hero's health keeps its share of it (rounded, ties up).
        [Fact]
        public void AResistStoryRaisesTheChoosersMaxHealth()
        {
            var (hero, before, after, _) = Play("StoryResist", "Resist city_resist");
            Assert.Equal(before.Select(h => h.Name == hero ? h with { Hp = System.MathF.Floor(h.Hp * (h.HpMax + 5) / h.HpMax + .5f), HpMax = h.HpMax + 5 } : h), after);
        }

        // Its effect also adds each a negative quirk (clumsy, the one there is), save hero_a, who has it from the party's pick.
        [Fact]
        public void ACosmicStoryScorchesThePartyHeroesAndAddsEachANegativeQuirk()
        {
            var (_, before, after, quirks) = Play("StoryCosmic", "Cosmic city_cosmic");
            Assert.Equal(before.Select(h => h with { Hp = h.Hp - 1 }), after);
            Assert.Equal(new[] { "quirks hero_a steady clumsy cough, hero_b none, hero_c none, hero_d none", "quirks hero_a steady clumsy cough, hero_b clumsy, hero_c clumsy, hero_d clumsy" }, quirks);
        }

        // Drives to the stop (the story of its type and tag triggered), chooses its story: the chooser, the party before and after,
        // and the party's quirks before and after.
        private static (string, Hero[], Hero[], string[]) Play(string stop, string story)
        {
            string[] noted = StartHarness.Shared<CityStoryPlayer>(CityStoryPlayer.Frames, stop);
            string[] seen = noted.Where(s => !s.StartsWith("quirks ")).ToArray();
            int at = System.Array.IndexOf(seen, "reached " + stop);
            Assert.True(at > 0 && seen[1] == "quit" && seen.Contains("driving in City"), string.Join("; ", seen));
            Assert.Equal(new[] { "story " + story, "story screen open" }, seen[(at + 1)..(at + 3)]);
            Assert.StartsWith("chosen by ", seen[at + 4]);
            Assert.Equal("stop done in DRIVING", seen[at + 6]);
            return (seen[at + 4]["chosen by ".Length..], Party(seen[at + 3]), Party(seen[at + 5]), noted.Where(s => s.StartsWith("quirks ")).ToArray());
        }

        // A noted party: "hero_a 11/20, hero_b ...".
        private static Hero[] Party(string noted) => noted.Split(", ").Select(h => h.Split(' ', '/'))
            .Select(h => new Hero(h[0], float.Parse(h[1]), float.Parse(h[2]))).ToArray();

        private record Hero(string Name, float Hp, float HpMax);
    }

    // The inn's player on to City, driving on through its story stops: at each story screen it notes the party, points at and
    // holds the button of a hero offered a story until it is chosen, then lets go; once the stop of the type it was given
    // (Option) completes it notes the party again (and, for each other hero offered a choice there, the glow its button showed
    // and the chooser's leaning with it before and after, with the log's errors; then whether the hold's sound played at the
    // last press and how often a hold found its event reference invalid) and quits, but for the cosmic stop (City's
    // last), after which it drives on to City's inn, takes the region goal's loot there and, once the inn waits on the player,
    // notes the inn's quirks and quits. With the party it notes the party's quirks. Its "goal: " lines note the region goal, reward and modifier the City card offers, the goal's end, the modifier
    // on the heroes and the driving HUD, and the boss modifier rolled for the reserve hero at the party's pick.
    public class CityStoryPlayer : InnPlayer
    {
        public const int Frames = 20000;
        private readonly string m_stop = Option;
        private StoryChoiceButtonBhv m_held;
        private bool m_target, m_bossNoted, m_modifierNoted, m_lootNoted;
        private readonly System.Collections.Generic.List<string> m_errors = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<string> m_alignment = new System.Collections.Generic.List<string>();
        private StoryChoiceButtonBhv[] m_others = new StoryChoiceButtonBhv[0];
        private uint m_chooser;
        private string m_holdSound;
        private int m_holdInvalid;

        protected override bool NextRegion => true;
        protected override string Region => "City";
        protected override bool DrivesOn => true;

        private void Start()
        {
            Application.logMessageReceived += (message, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception) m_errors.Add(type + ": " + message);
                if (message.Contains("Invalid EventReference") && stack.Contains("ClickToHoldAudio")) m_holdInvalid++;
            };
            EventManager.AddListener<EventReachedNode>(evt =>
            {
                m_target = evt.m_NodeType.GetName() == m_stop;
                if (m_target) Seen.Add("reached " + m_stop);
            });
            EventManager.AddListener<EventExecuteNodeCompleted>(evt =>
            {
                if (!m_target || evt.m_NodeType.GetName() != m_stop) return;
                Seen.Add(ForestStopsPlayer.Party());
                Seen.Add(Quirks());
                Seen.Add("stop done in " + GameModeMgr.CurrentMode.GetName());
                Seen.AddRange(m_alignment.Select((a, i) => a + Leaning(m_others[i]) + " after, errors: " + string.Join("; ", m_errors.Where(e => !e.EndsWith("enemy_a does not exist")))));
                Seen.Add($"hold: sound {m_holdSound}, invalid {m_holdInvalid}");
                if (m_stop != "StoryCosmic") Application.Quit();
            });
            EventManager.AddListener<EventNextBiomeEmbarked>(evt => Seen.Add($"goal: embarked on {evt.m_biomeType.GetName()}, goal {evt.m_biomeGoal?.m_Id}, reward "
                + string.Join(" ", evt.m_biomeGoalReward?.LootPreRoll.LootRewards.Select(r => $"{r.m_id} {r.m_qty}") ?? new string[0]) + $", modifier {evt.m_biomeModifier?.m_Id}"));
            EventManager.AddListener<EventBiomeGoalFinished>(evt => Seen.Add($"goal: {evt.m_BiomeGoal.m_Id} {evt.m_BiomeGoalState}, gold {RunBhv.Instance.PlayerInventory.GetGoldQty()}, {Speed()}"));
            EventManager.AddListener<Assets.Code.UI.Events.EventPopTextSpawned>(evt =>
            {
                if (GameModeMgr.CurrentMode == GameModeType.INN && evt.m_EffectDisplayType == Assets.Code.UI.EffectDisplayType.QUIRK)
                    Seen.Add("inn quirks: pop text on " + LibraryActors.LibraryActorsInstance.GetLibraryElement(evt.m_ActorGuid).ActorDataId);
            });
            EventManager.AddListener<EventStoryTriggered>(evt => { if (m_target) Seen.Add($"story {evt.m_StoryType.GetName()} {string.Join(" ", evt.m_DrawTags)}"); });
        }

        // The party's quirks, as "quirks hero_a steady clumsy cough, hero_b none, ...".
        private static string Quirks() => "quirks " + string.Join(", ", Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors().Select(h =>
            h.ActorDataId + " " + (h.QuirkContainer.GetNumberOfInstances() == 0 ? "none"
                : string.Join(" ", Enumerable.Range(0, h.QuirkContainer.GetNumberOfInstances()).Select(i => h.QuirkContainer.GetInstanceAtIndex(i).Definition.Id)))));

        protected override void Update()
        {
            base.Update();
            if (m_wait > 0 || !CommonUiBhv.HasInstance()) return;
            GoalNotes();
            if (CommonUiBhv.Instance.IsTutorialArchiveDisplaying)
            {
                // The encounter's tutorial, shown a second into the choice (it pauses the game): closed.
                Click(FindObjectOfType<Assets.Code.UI.Widgets.TutorialArchiveWidgetBhv>().transform.Find("CloseButton"));
                m_wait = 10;
                return;
            }
            if (m_held == null && CommonUiBhv.Instance.IsStoryScreenActive)
            {
                foreach (StoryChoiceButtonBhv button in FindObjectsOfType<StoryChoiceButtonBhv>())
                    if (button.Hoverable) m_held = button;
                if (m_held == null) return;
                m_others = FindObjectsOfType<StoryChoiceButtonBhv>().Where(b => b != m_held && b.Hoverable).ToArray();
                m_chooser = m_held.ActorGuid;
                if (m_target)
                {
                    Seen.Add("story screen open");
                    Seen.Add(ForestStopsPlayer.Party());
                    Seen.Add(Quirks());
                    m_alignment.Clear();
                    m_alignment.AddRange(m_others.Select(b => Leaning(b) + " before"));
                }
                // The pointer enters the button's hover state and so the button (which takes its Selectable off) before pressing it.
                ExecuteEvents.Execute(m_held.GetComponentInChildren<UIHoverStateBhv>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                ExecuteEvents.Execute(m_held.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                ExecuteEvents.Execute(m_held.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                m_holdSound = Assets.Code.Audio.AudioEventUtils.IsEventPlaying("event:/ui/story/choice_hold") ? "playing" : "silent";
            }
            else if (m_held != null && !m_held.Hoverable)
            {
                // Chosen: the button is let go.
                ExecuteEvents.Execute(m_held.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                if (m_target) Seen.Add("chosen by " + Assets.Code.Library.Library<uint, ActorInstance>.Instance.GetLibraryElement(m_held.ActorGuid).ActorDataId);
                if (m_target)
                    for (int i = 0; i < m_others.Length; i++)
                    {
                        Color glow = m_others[i].transform.Find("glowBg").GetComponent<UnityEngine.UI.Image>().color;
                        m_alignment[i] = $"alignment: {Hero(m_others[i])} glow {glow.r} {glow.g} {glow.b} {glow.a}, " + m_alignment[i] + ", ";
                    }
                m_held = null;
            }
        }

        private static string Hero(StoryChoiceButtonBhv button) => Assets.Code.Library.Library<uint, ActorInstance>.Instance.GetLibraryElement(button.ActorGuid).ActorDataId;

        // The leaning between the held button's hero and another's.
        private string Leaning(StoryChoiceButtonBhv other) => "leaning " + RunBhv.Instance.AffinityManager.GetConnection(m_chooser, other.ActorGuid)?.GetLeaning();

        // The party's first hero's speed (City's modifier takes 1).
        private static string Speed() => "hero_a speed " + CampaignBhv.Instance.Roster.GetPartyActors()[0].GetClampedStatValue(ActorStatType.SPEED);

        // The boss modifier once the party is picked (the reserve hero's), the region modifier once driving in City (the heroes'
        // buffs from it, their speed, the driving HUD's mutator), and at City's inn the goal's loot (taken) and the gold after it.
        private void GoalNotes()
        {
            if (Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            GameModeType mode = GameModeMgr.CurrentMode;
            if (!m_bossNoted && mode == GameModeType.DRIVING && CampaignBhv.Instance.Roster?.GetPartyActors().Count == 4)
            {
                m_bossNoted = true;
                foreach (ActorInstance hero in CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.RESERVE).Select(LibraryActors.LibraryActorsInstance.GetLibraryElement).Where(a => a.BossModifier != null))
                    Seen.Add($"goal: boss modifier {hero.BossModifier.m_Id} on {hero.ActorDataId}, max health {hero.HpMax}");
            }
            if (!m_modifierNoted && mode == GameModeType.DRIVING && RunBhv.ActiveBiome.GetName() == "City" && RunBhv.Instance.RunManager.CurrentBiomeModifier != null)
            {
                m_modifierNoted = true;
                Seen.Add($"goal: in City {RunBhv.Instance.RunManager.CurrentBiomeGoal?.m_Id} {RunBhv.Instance.RunManager.CurrentBiomeGoalState}, HUD "
                    + FindObjectOfType<GameUIBhv>().GetComponent<DataContextBhv>().GetStringValue("mutator_name") + ": " + FindObjectOfType<GameUIBhv>().GetComponent<DataContextBhv>().GetStringValue("biome_goal"));
            }
            if (mode == GameModeType.INN && CommonUiBhv.Instance.IsLootActive)
            {
                if (!m_lootNoted) Seen.Add("goal: inn loot " + InnBhv.Instance.GetInnState());
                m_lootNoted = true;
                if (Time.frameCount % 10 == 0) TakeAllLoot();
            }
            if (mode == GameModeType.INN && m_lootNoted && m_sheetStep == 0 && InnBhv.Instance.GetInnState() == InnState.WAIT_ON_PLAYER)
            {
                // The battle's preload logs the skin and weapon kit the start does not provide (see the README).
                Seen.Add($"goal: inn waits, gold {RunBhv.Instance.PlayerInventory.GetGoldQty()}, {Speed()}, errors: " + string.Join("; ", m_errors.Where(e => !e.EndsWith("enemy_a does not exist"))));
                m_sheetStep = 1;
            }
        }

        // City's inn (city_inn.Group.csv) gives each hero a positive quirk as it opens. Once it waits on the player (the goal's loot
        // taken) the inn's own steps stop: the sheet (C) shows the first hero's quirks, then (comma) the next hero's; the quirks'
        // pop texts at the inn noted; the errors since the inn waited noted, and the run quits.
        private int m_sheetStep;

        protected override void InMode(GameModeType mode)
        {
            if (mode != GameModeType.INN || !m_lootNoted) base.InMode(mode);
            else if (m_sheetStep > 0) InnQuirks();
        }

        private void InnQuirks()
        {
            var sheet = HeroScreensPlayer.Open();
            switch (m_sheetStep++)
            {
                case 1: m_errors.Clear(); Key(UnityEngine.InputSystem.Key.C, true); break;
                case 2: Key(UnityEngine.InputSystem.Key.C, false); break;
                case 3:
                case 5:
                    if (sheet == null) { m_sheetStep--; break; }
                    Seen.Add($"inn quirks: sheet of {HeroScreensPlayer.SheetHero(sheet).ActorDataId}: {HeroScreensPlayer.Quirks(sheet)}");
                    if (m_sheetStep == 6) { Seen.Add("inn quirks: errors: " + string.Join("; ", m_errors)); Application.Quit(); }
                    else Key(UnityEngine.InputSystem.Key.Comma, true);
                    break;
                case 4: Key(UnityEngine.InputSystem.Key.Comma, false); break;
            }
        }
    }
}
