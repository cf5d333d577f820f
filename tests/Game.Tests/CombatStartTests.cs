using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A battle through the start: a new run driven (the road player's steps) past hero select into the ambush the map places
    /// on the road to the inn, or for the lost battle the game's debug start of a run in COMBAT (the battle configuration,
    /// arena and party its editor prefs name); the combat scene's systems and screen, the player choosing a skill and a
    /// target on it, the enemy through its AI, then the battle's end (the won battle's coach drives on to the inn).
    /// </summary>
    public class CombatStartTests
    {
        [Fact]
        public void DrivingReachesTheRoadsAmbushWhoseBattleRunsInSpeedOrderIsWonItsResultsHandOutTheLootAndDrivingResumesWithThePartyAsItWas()
        {
            string[] seen = StartHarness.Run<BattlePlayer>(frames: 8000, option: "road_fight");
            Assert.Equal(new[]
            {
                "party hero_a,hero_b,hero_c,hero_d", "mode COMBAT", "claw: party 80 -> 76", "strike: enemy_a 5 -> 2", "enemy_a died", "turns enemy_a hero_a hero_b", "won",
                "mode RESULTS", "loot taken: gold 0 -> 10", "mode DRIVING", "party hp 76", "reached Inn",
            }, seen.SkipWhile(s => !s.StartsWith("party ")));
        }

        [Fact]
        public void ThePartyFallsPastDeathsDoorTheRunEndsAndANewRunBegins()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "mode COMBAT", "maul: hero_a 20 -> 0, at death's door", "strike: enemy_b 100 -> 97", "hero_a died",
                "turns enemy_b hero_a", "lost", "mode DRIVING", "run ended", "new run after game over",
            }, StartHarness.Run<BattlePlayer>(frames: 1500, option: "road_ambush hero_a"));
        }
    }

    // A player who drives into the road's battle as the road player does (or, for "road_ambush", starts the run's battle from
    // the main menu), then on each hero's turn clicks the skill's button on the combat screen and the enemy's hitbox, and on
    // the results takes all the loot. It notes the turns, each skill's damage, the battle's end and the modes entered.
    public class BattlePlayer : RoadPlayer
    {
        private readonly bool m_debugStart = Option.StartsWith("road_ambush");
        private int m_step;
        private GameModeType m_mode;
        private bool m_listening;
        private string m_turns = "turns";
        private BattleState m_state;
        private float m_partyHp, m_enemyHp;
        private int? m_gold;

        private static ActorInstance[] Team(int team) =>
            LibraryActors.LibraryActorsInstance.GetLibraryElements().Where(a => a.TeamIndex == team).ToArray();

        protected override void Update()
        {
            if (GameModeMgr.CurrentMode == GameModeType.UNDETERMINED) return;
            // Driven into the road's battle: the road player's steps until COMBAT is entered.
            if (!m_debugStart && m_mode == null && GameModeMgr.CurrentMode != GameModeType.COMBAT) { base.Update(); return; }
            // Each mode once entered (after the debug start, DRIVING as soon as it is set: the map it waits for is not driven then).
            if (m_mode != GameModeMgr.CurrentMode && (!Singleton<GameModeMgr>.Instance.IsChangingState() || (m_debugStart && GameModeMgr.CurrentMode == GameModeType.DRIVING)))
            {
                m_mode = GameModeMgr.CurrentMode;
                if (m_mode != GameModeType.MAIN_MENU && m_mode != GameModeType.LOADING && m_mode != GameModeType.UNDETERMINED) Seen.Add("mode " + m_mode.GetName());
                if (m_mode == GameModeType.DRIVING && !m_debugStart) Seen.Add("party hp " + Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors().Sum(a => a.HpRaw));
            }
            // Back on the road after the driven battle: the road player drives on to the next stop.
            if (!m_debugStart && m_mode == GameModeType.DRIVING) base.Update();
            if (m_debugStart && GameModeMgr.CurrentMode == GameModeType.MAIN_MENU && !Singleton<GameModeMgr>.Instance.IsChangingState()) StartBattle();
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT && CombatBhv.HasInstance()) Fight();
            if (GameModeMgr.CurrentMode == GameModeType.RESULTS && Time.frameCount % 10 == 0)
            {
                var loot = FindObjectOfType<LootUiControllerBhv>();
                int gold = RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("gold"));
                if (loot != null) { m_gold ??= gold; Click(loot.transform.Find("TakeAllButton")); }
                else if (m_gold != null) { Seen.Add($"loot taken: gold {m_gold} -> {gold}"); m_gold = null; }
            }
        }

        private void StartBattle()
        {
            var screen = FindObjectOfType<MainMenuUiScreenBhv>();
            switch (m_step++)
            {
                case 1: if (!CreateFirstProfile(screen.transform)) m_step--; break;
                case 2: Click(screen.transform.Find("disclaimerDirector/DisclaimerButton")); break;
                case 3:
                    string[] battle = Option.Split(' ');
                    TextBasedEditorPrefs.SetString(TextBasedEditorPrefsBaseType.RUN_TEST_GAME_MODE, GameModeType.COMBAT.GetName());
                    TextBasedEditorPrefs.SetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_BATTLE_CONFIGURATION, battle[0]);
                    TextBasedEditorPrefs.SetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_COMBAT_ARENA, "combat_arena_road");
                    TextBasedEditorPrefs.SetString(TextBasedEditorPrefsBaseType.HERO_PARTY, battle[1]);
                    SingletonMonoBehaviour<RunBhv>.Instance.SetNextRunStartType(RunStartType.MAIN_MENU_NEW_RUN);
                    Singleton<GameModeMgr>.Instance.SetMode(GameModeType.COMBAT);
                    break;
            }
        }

        private void Fight()
        {
            CombatBhv combat = CombatBhv.Instance;
            if (!m_listening)
            {
                m_listening = true;
                EventManager.AddListener<Assets.Code.Combat.Events.EventBattleResult>(e => { Seen.Add(m_turns); Seen.Add(e.m_BattleResult.IsFightComplete ? "won" : "lost"); });
                EventManager.AddListener<Assets.Code.Actor.Events.EventActorDeath>(e => Seen.Add(LibraryActors.LibraryActorsInstance.GetLibraryElement(e.m_DyingActorGuid)?.ActorDataId + " died"));
                EventManager.AddListener<EventRunEnded>(e => Seen.Add("run ended"));
                EventManager.AddListener<EventRunStarted>(e => { if (e.m_RunStartType == RunStartType.IN_CAMPAIGN_GAME_OVER) { Seen.Add("new run after game over"); Application.Quit(); } });
            }
            BattleState state = combat.CurrentBattleState;
            ActorInstance current = combat.GetCurrentActor();
            if (state != m_state)
            {
                // Each skill's damage, as the actors' health stands before and after its turn.
                if (state == BattleState.START_TURN && current != null)
                {
                    if (combat.CurrentRound == 1) m_turns += " " + current.ActorDataId;
                    m_partyHp = Team(0).Sum(a => a.HpRaw);
                    m_enemyHp = Team(1).Sum(a => a.HpRaw);
                }
                if (state == BattleState.END_TURN && current != null)
                {
                    if (current.TeamIndex == 1)
                    {
                        ActorInstance[] party = Team(0);
                        string skill = current.GetSelectedSkillId();
                        if (party.Length == 0) { }
                        else if (party.Length == 1) Seen.Add($"{skill}: {party[0].ActorDataId} {m_partyHp} -> {party[0].HpRaw}" + (party[0].GetIsStatusActive(ActorStatusType.DEATHS_DOOR) ? ", at death's door" : ""));
                        else Seen.Add($"{skill}: party {m_partyHp} -> {party.Sum(a => a.HpRaw)}");
                    }
                    else if (Team(1).Length > 0 && Team(1).Sum(a => a.HpRaw) != m_enemyHp) Seen.Add($"strike: {Team(1)[0].ActorDataId} {m_enemyHp} -> {Team(1).Sum(a => a.HpRaw)}");
                }
                m_state = state;
            }
            // A hero's turn: the skill's button on the skill bar, then the enemy's hitbox over it.
            if (state == BattleState.IN_TURN_SELECT && current != null && current.TeamIndex == 0)
            {
                if (current.SelectedSkillId != "strike")
                {
                    SelectableSkillButton button = FindObjectsOfType<SelectableSkillButton>().FirstOrDefault(b => b.SkillId == "strike");
                    if (button != null) Click(button.transform);
                }
                else
                {
                    var info = Team(1).Length > 0 ? CombatUiBhv.Instance.GetActorInfo(Team(1)[0].ActorGuid) : null;
                    if (info != null) Click(info.GetHitboxObj().transform);
                }
            }
        }
    }
}
