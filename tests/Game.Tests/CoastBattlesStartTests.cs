using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Story;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// Coast's battle stops through the start: a run driven from the menu through the first region to its inn, Coast chosen
    /// there and driven in; its generation places two dungeons, a guardian, a creature den and a warlord in its rows. At each,
    /// the stop's screen is entered, its battle (the stop's table, or the den's story choice) is fought and won, the results
    /// hand out the stop's loot table and DRIVING returns. The first dungeon's confirmation to go deeper is declined (its
    /// results follow, the party stays outside), the second's accepted (its deeper battle is fought, then the results).
    /// The warlord's battle summons an actor whose crits stress the hero they hit (a stress trigger).
    /// One run serves the four tests; each checks its stop's lines.
    /// </summary>
    public class CoastBattlesStartTests
    {
        private static string[] Lines(string stop) => StartHarness.Shared<CoastPlayer>(20000).Where(s => s.StartsWith(stop + ":")).Select(s => s.Substring(stop.Length + 2)).ToArray();

        [Fact]
        public void TheFirstDungeonsConfirmationDeclinedEndsItAfterOneBattleTheSecondsAcceptedFightsTheDeeperOne()
        {
            Assert.Equal(new[] { "entered", "battle coast_dungeon", "won", "confirmation declined (looted gold 1, upcoming gold 2)", "mode RESULTS", "loot gold +1", "done in DRIVING" }, Lines("Dungeon 1"));
            Assert.Equal(new[] { "entered", "battle coast_dungeon", "won", "confirmation accepted (looted gold 1, upcoming gold 2)", "battle coast_dungeon_deep", "won", "mode RESULTS", "loot gold +3", "done in DRIVING" }, Lines("Dungeon 2"));
        }

        [Fact]
        public void TheGuardiansBattleIsWonItsEnemysEffectResistedWithItsPopTextAndItsLootTaken()
        {
            // Its enemy's pinch gives its target the buff `chill`, which the `chill` resist (at least 1) always resists: RESIST shows.
            string[] lines = Lines("Guardian");
            Assert.Equal(new[] { "entered", "battle coast_guardian", "won", "mode RESULTS", "loot gold +4", "done in DRIVING" }, lines.Where(l => new[] { "resisted ", "pop text ", "modifier ", "coast_crab ", "enemy used ", "strike" }.All(p => !l.StartsWith(p))));
            Assert.Contains("resisted chill", lines);
            Assert.Contains("pop text resist resist_chill", lines);
        }

        [Fact]
        public void TheGuardiansBattleModifierIsShownAndItsBuffsSkillBlockRefusesTheGuardiansSnap()
        {
            // The battle's modifier (the battle's own id) applies to the crab-tagged guardian: its combat start effect gives it
            // `low_tide`, whose skill block refuses the guardian's snap, so it only pinches.
            string[] lines = Lines("Guardian");
            Assert.Equal(new[]
            {
                "modifier coast_guardian shown (icon True, coast_guardian_icon, Low Tide)", "coast_crab buffs low_tide: snap invalid_skill_block, pinch valid", "enemy used pinch",
            }, lines.Where(l => new[] { "modifier ", "coast_crab ", "enemy used " }.Any(l.StartsWith)));
        }

        [Fact]
        public void AtTheGuardianAHerosSkillModifiedByItsBondGivesItsPartnerTheModifiersBuff()
        {
            // The bond rolled at the embark to Coast modifies each hero's strike (the relationship's skill modifier tide_bond).
            Assert.Contains("strike modified by tide_bond (relationship bond): partner buffed tide_bond True", Lines("Guardian"));
        }

        [Fact]
        public void TheCreatureDensStoryChoiceStartsItsBattleWhoseStoryLootIsTaken()
        {
            Assert.Equal(new[] { "entered", "story chosen", "battle coast_den", "won", "mode RESULTS", "loot gold +5", "done in DRIVING" }, Lines("CreatureDen"));
        }

        [Fact]
        public void TheWarlordsBattleSummonsAKrakenWhoseCritsStressTriggerStressesAHeroAndIsWonItsLootTaken()
        {
            // Its configuration summons the kraken beside its enemy; the kraken's lash always crits, and the crit's stress trigger
            // stresses the hero it hits, who barks.
            string[] lines = Lines("Warlord");
            Assert.Equal(new[] { "entered", "battle coast_warlord", "summoned: enemies enemy_a, coast_kraken", "won", "mode RESULTS", "loot gold +6", "done in DRIVING" }, lines.Where(l => !l.StartsWith("stress ") && !l.StartsWith("bark ") && !l.StartsWith("torch ")));
            string[] stressed = lines.Where(l => System.Text.RegularExpressions.Regex.IsMatch(l, "^stress \\+1 from skill on hero_[abcd]$")).Select(l => l[^6..]).ToArray();
            // The stress from a skill makes a hero stressed bark (the bark trigger stress_damage; of several, the queue's
            // random priority picks which).
            Assert.Contains(lines, l => l.StartsWith("bark bark_stress_damage on ") && stressed.Contains(l[^6..]));
        }
    }

    // The inn's player on to Coast, driving on into its stops. At each battle stop it notes (prefixed by the stop) the enter-node
    // screen entered, each battle, its end, the dungeon's confirmation with the rewards it lists (declined at the first dungeon,
    // accepted at the second),
    // the results with the gold the loot gave, and the stop's end; at the den's story screen it holds the first offered choice.
    // Once Coast's five battle stops are done, it holds the coach and quits half a second later.
    public class CoastPlayer : InnPlayer
    {
        protected override bool NextRegion => true;
        protected override string Region => "Coast";
        protected override bool DrivesOn => true;

        private string m_stop, m_battle;
        private int m_dungeons, m_done, m_gold = -1, m_quitIn, m_confirming;
        private StoryChoiceButtonBhv m_held;
        private bool m_modifierSeen, m_modifiedSeen;
        private readonly System.Collections.Generic.SortedSet<string> m_enemySkills = new System.Collections.Generic.SortedSet<string>();

        private void Start()
        {
            // Any exception the game logs at a stop.
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) Note(type + ": " + message); };
            EventManager.AddListener<EventReachedNode>(e =>
            {
                if (e.m_NodeType != NodeType.DUNGEON && e.m_NodeType != NodeType.GUARDIAN && e.m_NodeType != NodeType.CREATURE_DEN && e.m_NodeType != NodeType.WARLORD) return;
                m_stop = e.m_NodeType == NodeType.DUNGEON ? "Dungeon " + ++m_dungeons : e.m_NodeType.GetName();
                m_battle = null;
                m_held = null;
            });
            // An effect resisted at a stop (the guardian's pinch's buff), and the pop text it shows.
            EventManager.AddListener<Assets.Code.Actor.Events.EventActorResist>(e => Note("resisted " + e.m_ResistId));
            EventManager.AddListener<Assets.Code.UI.Events.EventPopTextSpawned>(e =>
            {
                if (e.m_EffectDisplayType == Assets.Code.UI.EffectDisplayType.RESIST || e.m_EffectDisplayType == Assets.Code.UI.EffectDisplayType.IMMUNE) Note("pop text " + e.m_EffectDisplayType.GetName() + " " + e.m_Id);
            });
            // An actor summoned at a stop (the warlord's battle's kraken), and the stress a hero takes (the kraken's crit's trigger).
            EventManager.AddListener<Assets.Code.Actor.Events.EventSummonProcessed>(e => Note("summoned: enemies " + string.Join(", ", Team(1).Select(a => a.ActorDataId))));
            EventManager.AddListener<Assets.Code.Combat.Events.EventStressDamage>(e =>
            {
                if (e.m_TeamIndex == 0) Note($"stress +{e.m_StressDamageAmount} from {e.m_SourceType.GetName()} on {Assets.Code.Actor.LibraryActors.LibraryActorsInstance.GetLibraryElement(e.m_ActorGuid).ActorDataId}");
            });
            // The bark the stress from a skill triggers (bark.Group.csv's stress_damage), on the hero stressed.
            EventManager.AddListener<Assets.Code.Bark.Events.EventBark>(e => Note($"bark {e.m_BarkKey} on {Assets.Code.Actor.LibraryActors.LibraryActorsInstance.GetLibraryElement(e.m_ActorGuid).ActorDataId}"));
            // The guardian battle's modifier as the guardian performs its first turn: shown on the combat screen (the battle info's icon, the
            // combat screen's icon and title), applied (its combat start buff on the guardian, whose skill block refuses its snap);
            // and the skills the guardian used.
            EventManager.AddListener<Assets.Code.Combat.Events.EventBattleStateChanged>(e =>
            {
                if (e.m_CurrentActorTeamIndex != 1 || CombatBhv.Instance.CurrentBattleModifier == null) return;
                ActorInstance enemy = LibraryActors.LibraryActorsInstance.GetLibraryElement(e.m_CurrentActorActorGuid);
                if (e.m_ToBattleState != BattleState.IN_TURN_PERFORM) return;
                m_enemySkills.Add(enemy.SelectedSkillId);
                if (m_modifierSeen) return;
                m_modifierSeen = true;
                var screen = CombatUiBhv.Instance.transform.Find("dataContextBhv").GetComponent<Assets.Code.Data.DataContextBhv>();
                Note($"modifier {CombatBhv.Instance.CurrentBattleModifier.m_Id} shown (icon {FindObjectOfType<BattleInfoUiBhv>().transform.Find("battleModifierIconGO").gameObject.activeSelf}, {screen.GetSpriteValue("mutator_icon").name}, {screen.GetStringValue("battle_modifier")})");
                Note($"{enemy.ActorDataId} buffs {string.Join(",", enemy.BuffContainer.GetIds())}: snap {Assets.Code.Combat.Queries.QueryIsValidSkill.Trigger(enemy.ActorGuid, "snap").m_ValidityType?.GetName()}, pinch {Assets.Code.Combat.Queries.QueryIsValidSkill.Trigger(enemy.ActorGuid, "pinch").m_ValidityType?.GetName()}");
            });
            // A hero's skill modified by its relationship (the bond's skill modifier) at the guardian: its first use gives the
            // hero's partner the modifier's buff.
            EventManager.AddListener<Assets.Code.Buff.Events.EventBuffAdded>(e =>
            {
                if (m_stop != "Guardian" || e.Buff.m_Id != "tide_bond" || m_modifiedSeen) return;
                m_modifiedSeen = true;
                ActorInstance hero = LibraryActors.LibraryActorsInstance.GetLibraryElement(e.PerformerActorGuid);
                Note($"{hero.SelectedSkillId} modified by {hero.GetCombatSkillInstance(hero.SelectedSkillId).SkillModifier?.m_SkillModifierDefinition.m_Id} ({e.SourceType.GetName()} {e.SourceId}): partner buffed {e.Buff.m_Id} {e.TargetActorGuid != e.PerformerActorGuid}");
            });
            EventManager.AddListener<Assets.Code.Combat.Events.EventBattleResult>(e =>
            {
                if (m_enemySkills.Count > 0) Note("enemy used " + string.Join(",", m_enemySkills));
                m_enemySkills.Clear();
            });
            EventManager.AddListener<Assets.Code.Combat.Events.EventBattleResult>(e => Note(e.m_BattleResult.IsFightComplete ? "won" : "lost"));
            // The torch's changes in a battle (a torch trigger's: TorchStartTests).
            EventManager.AddListener<Assets.Code.Run.Events.EventRunValueChanged>(e =>
            {
                if (e.m_RunValueType == RunValueType.TORCH && GameModeMgr.CurrentMode == GameModeType.COMBAT) Note($"torch {e.m_PreviousValue} -> {e.m_CurrentValue}");
            });
            EventManager.AddListener<EventExecuteNodeCompleted>(e =>
            {
                if (m_stop == null) return;
                Note("done in " + GameModeMgr.CurrentMode.GetName());
                m_stop = null;
                if (++m_done == 5 && QuitsAfterStops) m_quitIn = 30;
            });
        }

        // Whether the player quits once Coast's five battle stops are done.
        protected virtual bool QuitsAfterStops => true;

        private void Note(string line)
        {
            if (m_stop != null) Seen.Add(m_stop + ": " + line);
        }

        protected override void EnterNodeScreenOpen() => Note("entered");

        // The rewards the dungeon's confirmation lists in one of its containers.
        private static string Rewards(Transform dialog, string container) => string.Join(", ",
            dialog.Find(container).GetComponentsInChildren<Assets.Code.UI.Items.UninteractableRewardItemBhv>().Select(r => r.Item.GetItemDefinition().m_id + " " + r.Item.GetQty()));

        // Once the last stop is done, the coach is held where it stands.
        protected override void Drive()
        {
            if (m_quitIn > 0) Key(UnityEngine.InputSystem.Key.W, false);
            else base.Drive();
        }

        protected override void Update()
        {
            base.Update();
            // The last stop done: the player waits a while (the game's save and its old saves' clean-up end) before quitting.
            if (m_quitIn > 0 && --m_quitIn == 0) Application.Quit();
            if (m_stop == null || !Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            GameModeType mode = GameModeMgr.CurrentMode;
            // Each battle of the stop as it begins (a dungeon's deeper battle in the same mode).
            if (mode == GameModeType.COMBAT && CombatBhv.HasInstance())
            {
                CombatScenarioData scenario = RunBhv.Instance.CombatScenarioData;
                string battle = scenario.CurrentBattleConfiguration.m_Id + scenario.CurrentBattleConfigurationIndex;
                if (battle != m_battle) Note("battle " + scenario.CurrentBattleConfiguration.m_Id);
                m_battle = battle;
            }
            // The results: the gold before the loot is taken, and the gold the loot gave once the loot screen is gone.
            if (mode == GameModeType.RESULTS)
            {
                bool loot = FindObjectOfType<Assets.Code.UI.Controllers.LootUiControllerBhv>() != null;
                if (loot && m_gold < 0) { Note("mode RESULTS"); m_gold = RunBhv.Instance.PlayerInventory.GetGoldQty(); }
                if (!loot && m_gold >= 0) { Note("loot gold +" + (RunBhv.Instance.PlayerInventory.GetGoldQty() - m_gold)); m_gold = -1; }
            }
            // The dungeon's confirmation between its battles, held open a while (its rewards' icons and backgrounds load and show):
            // declined at the first dungeon, accepted at the second.
            if (mode == GameModeType.COMBAT && CommonUiBhv.Instance.IsDungeonConfirmationDialogActive())
            {
                if (++m_confirming != 30) return;
                bool accept = m_stop == "Dungeon 2";
                Transform dialog = FindObjectOfType<DungeonConfirmationDialogBhv>().transform;
                Note($"confirmation {(accept ? "accepted" : "declined")} (looted {Rewards(dialog, "lootedItemsContainer")}, upcoming {Rewards(dialog, "upcomingItemsContainer")})");
                Click(dialog.Find(accept ? "continueButton" : "declineBtn"));
            }
            else m_confirming = 0;
            // The den's story screen: the first choice offered held until chosen, then let go.
            if ((m_held != null || CommonUiBhv.Instance.IsStoryScreenActive) && ChooseStory(ref m_held)) Note("story chosen");
        }
    }
}
