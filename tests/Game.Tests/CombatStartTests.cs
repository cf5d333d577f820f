using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A battle through the start: a new run driven (the road player's steps) past hero select into the ambush the map places
    /// on the road to the inn; the combat scene's systems and screen, the player choosing a skill and a target on it (or
    /// passing), the enemy through its AI, then the battle's end: the won battle's results and the coach driving on to the
    /// inn, or the lost battle's end of the run.
    /// </summary>
    public class CombatStartTests
    {
        [Fact]
        public void DrivingReachesTheRoadsAmbushWhoseBattleRunsInSpeedOrderIsWonItsResultsHandOutTheLootAndDrivingResumesWithThePartyAsItWas()
        {
            string[] seen = StartHarness.Run<BattlePlayer>(frames: 8000, option: "win");
            Assert.Equal(new[]
            {
                "party hero_a,hero_b,hero_c,hero_d", "mode COMBAT", "claw: party 80 -> 76", "strike: enemy_a 5 -> 2", "enemy_a died", "turns enemy_a hero_a hero_b", "won",
                "mode RESULTS", "loot taken: gold 5 -> 8", "mode DRIVING", "party hp 76", "reached Inn",
            }, seen.SkipWhile(s => !s.StartsWith("party ")));
        }

        [Fact]
        public void ThePartyThatPassesEveryTurnFallsPastDeathsDoorToTheAmbushTheRunEndsAndANewRunBegins()
        {
            string[] seen = StartHarness.Run<BattlePlayer>(frames: 20000, option: "lose");
            Assert.Equal(new[]
            {
                "party hero_a,hero_b,hero_c,hero_d", "mode COMBAT", "turns enemy_a hero_a hero_b hero_c hero_d",
                "died at death's door: hero_a,hero_b,hero_c,hero_d", "lost", "run ended", "new run after game over", "reached BossSelect", "mode DRIVING",
            }, seen.SkipWhile(s => !s.StartsWith("party ")));
        }
    }

    // A player who drives into the road's battle as the road player does, then on each hero's turn clicks the skill's button on
    // the combat screen and the enemy's hitbox ("win") or the pass button ("lose"), and on the results takes all the loot and
    // drives on (after a loss it stops once the new run is in DRIVING). It notes the turns, each skill's damage, the deaths,
    // the battle's end, the run's end and the modes entered.
    public class BattlePlayer : RoadPlayer
    {
        private readonly bool m_lose = Option == "lose";
        private GameModeType m_mode;
        private bool m_listening;
        private string m_turns = "turns";
        private readonly System.Collections.Generic.List<string> m_dead = new System.Collections.Generic.List<string>();
        private BattleState m_state;
        private float m_partyHp, m_enemyHp;
        private int? m_gold;

        protected override void Update()
        {
            if (GameModeMgr.CurrentMode == GameModeType.UNDETERMINED) return;
            // Driven into the road's battle: the road player's steps until COMBAT is entered.
            if (m_mode == null && GameModeMgr.CurrentMode != GameModeType.COMBAT) { base.Update(); return; }
            if (m_mode != GameModeMgr.CurrentMode && !Singleton<GameModeMgr>.Instance.IsChangingState())
            {
                m_mode = GameModeMgr.CurrentMode;
                Seen.Add("mode " + m_mode.GetName());
                if (m_mode == GameModeType.DRIVING && !m_lose) Seen.Add("party hp " + Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors().Sum(a => a.HpRaw));
                if (m_mode == GameModeType.DRIVING && m_lose) { Application.Quit(); return; }
            }
            // Back on the road after the battle: the road player drives on to the next stop.
            if (m_mode == GameModeType.DRIVING) base.Update();
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT && CombatBhv.HasInstance()) Fight();
            if (GameModeMgr.CurrentMode == GameModeType.RESULTS && Time.frameCount % 10 == 0)
            {
                int gold = RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("gold"));
                if (TakeAllLoot()) m_gold ??= gold;
                else if (m_gold != null) { Seen.Add($"loot taken: gold {m_gold} -> {gold}"); m_gold = null; }
            }
        }

        protected override void Fight()
        {
            CombatBhv combat = CombatBhv.Instance;
            if (!m_listening)
            {
                m_listening = true;
                EventManager.AddListener<Assets.Code.Combat.Events.EventBattleResult>(e =>
                {
                    Seen.Add(m_turns);
                    if (m_lose) Seen.Add("died at death's door: " + string.Join(",", m_dead.OrderBy(d => d)));
                    Seen.Add(e.m_BattleResult.IsFightComplete ? "won" : "lost");
                });
                EventManager.AddListener<Assets.Code.Actor.Events.EventActorDeath>(e =>
                {
                    ActorInstance dying = LibraryActors.LibraryActorsInstance.GetLibraryElement(e.m_DyingActorGuid);
                    if (!m_lose) Seen.Add(dying?.ActorDataId + " died");
                    else if (dying != null && dying.GetIsStatusActive(ActorStatusType.DEATHS_DOOR)) m_dead.Add(dying.ActorDataId);
                });
                EventManager.AddListener<EventRunEnded>(e => Seen.Add("run ended"));
                EventManager.AddListener<EventRunStarted>(e => { if (e.m_RunStartType == RunStartType.IN_CAMPAIGN_GAME_OVER) Seen.Add("new run after game over"); });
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
                if (state == BattleState.END_TURN && current != null && !m_lose)
                {
                    if (current.TeamIndex == 1) Seen.Add($"{current.GetSelectedSkillId()}: party {m_partyHp} -> {Team(0).Sum(a => a.HpRaw)}");
                    else if (Team(1).Length > 0 && Team(1).Sum(a => a.HpRaw) != m_enemyHp) Seen.Add($"strike: {Team(1)[0].ActorDataId} {m_enemyHp} -> {Team(1).Sum(a => a.HpRaw)}");
                }
                m_state = state;
            }
            // A hero's turn: the skill and the enemy on the combat screen, or the pass button.
            TakeTurn(m_lose ? null : "strike");
        }
    }
}
