using System.Linq;
using System.Reflection;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Combat.Queries;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// The road's ambush (reached as the run player reaches it) on the combat screen's views: Escape pauses the battle and
    /// closes the pause menu again, the turn order portraits show the turns the battle has left (behind the last turn's actor, as
    /// the battle info shows them), a strike marks the enemy
    /// with the mark token and the bleed dot (shown on its actor info), the bleed deals its damage at the enemy's turn, and
    /// the academic view, opened on a hero's turn and stepped to the enemy, shows the enemy's health, skill and status.
    /// </summary>
    public class AcademicViewStartTests
    {
        [Fact]
        public void ABattleIsPausedAndGoesOnItsTurnOrderShowsItsStrikeMarksAndBleedsTheEnemyAndTheAcademicViewShowsTheEnemy()
        {
            string[] seen = StartHarness.Run<AcademicViewPlayer>(frames: 6000);
            Assert.Equal(new[]
            {
                "paused", "resumed", "turn order shown enemy_a,hero_a,hero_b,hero_c,hero_d", "turn order of the battle hero_a,hero_b,hero_c,hero_d",
                "enemy_a's info shows tokens mark and 1 dot", "view on hero_b", "view on hero_a",
                "view on enemy_a: HP 2/5, skills skill_name_claw, tokens 1, status token_amount_format_singular,dot_name_bleed", "view closed",
                "bleed at enemy_a's turn: enemy_a 2 -> 1", "won",
            }, seen.SkipWhile(s => s != "paused"));
        }
    }

    // A player who drives into the road's ambush; on hero_a's first turn it pauses (Escape) and resumes (Escape), notes the turn
    // order portraits and the battle's remaining turns, and strikes; on hero_b's first turn it notes the enemy's actor info, opens
    // the academic view (Z), steps through hero_a to the enemy (K), notes what it shows and closes it (Z); the other turns pass
    // until the enemy, bleeding at its turn, is struck by hero_a again. It notes the bleed's damage and the battle's end.
    public class AcademicViewPlayer : RunPlayer
    {
        private int m_step, m_frame;
        private bool m_listening;
        private float m_bleedHp = -1;

        protected override bool Notes(GameModeType mode) => false;

        protected override void Fight()
        {
            if (!m_listening)
            {
                m_listening = true;
                NoteErrors(() => GameModeMgr.CurrentMode == GameModeType.COMBAT);
                EventManager.AddListener<Assets.Code.Combat.Events.EventBattleResult>(e => { Seen.Add(e.m_BattleResult.IsFightComplete ? "won" : "lost"); Application.Quit(); });
                EventManager.AddListener<Assets.Code.Dot.Events.EventDotApplied>(e => m_bleedHp = Enemy.HpRaw);
            }
            if (m_bleedHp >= 0 && Enemy.HpRaw != m_bleedHp)
            {
                Seen.Add($"bleed at {CombatBhv.Instance.GetCurrentActor()?.ActorDataId}'s turn: enemy_a {m_bleedHp} -> {Enemy.HpRaw}");
                m_bleedHp = -1;
            }
            ActorInstance hero = CombatBhv.Instance.GetCurrentActor();
            if (CombatBhv.Instance.CurrentBattleState != BattleState.IN_TURN_SELECT || hero == null || hero.TeamIndex != 0) return;
            bool firstRound = CombatBhv.Instance.CurrentRound == 1;
            if (hero.ActorDataId == "hero_a" && (!firstRound || m_step == 5)) { TakeTurn("strike"); return; }
            if (hero.ActorDataId != "hero_a" && (!firstRound || hero.ActorDataId != "hero_b" || m_step == 12)) { TakeTurn(null); return; }
            if (++m_frame % 5 != 0) return; // a key a few frames apart
            var view = FindObjectOfType<Assets.Code.UI.Canvases.AcademicViewUiBhv>();
            switch (m_step++)
            {
                // hero_a's first turn: paused and resumed, the turn order noted, then the strike.
                case 0: Key(Keys.Escape, true); break;
                case 1: Key(Keys.Escape, false); break;
                case 2:
                    if (ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) == 0) { m_step = 0; break; }
                    Seen.Add("paused");
                    Key(Keys.Escape, true);
                    break;
                case 3: Key(Keys.Escape, false); break;
                case 4:
                    if (ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) > 0) { m_step = 2; break; }
                    Seen.Add("resumed");
                    Seen.Add("turn order shown " + string.Join(",", FindObjectsOfType<TurnOrderPortrait>().OrderBy(p => p.transform.GetSiblingIndex())
                        .Select(p => ((CombatActorBhv)typeof(TurnOrderPortrait).GetField("m_CombatActorBhv", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(p)).ActorInstance.ActorDataId)));
                    Seen.Add("turn order of the battle " + string.Join(",", QueryTurnOrder.Trigger().m_RemainingTurnOrder.Select(Id)));
                    break;
                // hero_b's first turn: the enemy's actor info, then the academic view opened, stepped to the enemy and closed.
                case 5:
                    ActorInfoUiBhv info = CombatUiBhv.Instance.GetActorInfo(Enemy.ActorGuid);
                    Seen.Add($"enemy_a's info shows tokens {string.Join(",", info.GetComponentsInChildren<TokenIconBhv>().Select(t => t.TokenId))} and {info.GetComponentsInChildren<DotIconBhv>().Length} dot");
                    Key(Keys.Z, true);
                    break;
                case 6:
                    Key(Keys.Z, false);
                    if (!view.IsActive) { m_step = 5; break; }
                    Seen.Add("view on " + Shown(view));
                    Key(Keys.K, true);
                    break;
                case 7:
                    Key(Keys.K, false);
                    Seen.Add("view on " + Shown(view));
                    break;
                case 8: Key(Keys.K, true); break;
                case 9:
                    Key(Keys.K, false);
                    var data = view.transform.Find("DataContextBhv").GetComponent<DataContextBhv>();
                    Transform enemySkills = view.transform.Find("EnemySkillsScroll/EnemySkills");
                    Seen.Add($"view on {Shown(view)}: {data.GetStringValue("health_label")}, skills " +
                        string.Join(",", enemySkills.GetComponentsInChildren<TokenViewEnemySkillBhv>().Select(s => Text(s.transform.Find("skillName").GetComponent<TMPro.TextMeshProUGUI>().text))) +
                        $", tokens {Enemy.TokenContainer.GetNumberOfInstances()}, status " + string.Join(",", view.transform.Find("EnemyStatusScroll/EnemyStatus").GetComponentsInChildren<CharacterStateViewTokenBhv>().Select(t => Text(t.transform.Find("TitleLabel").GetComponent<TMPro.TextMeshProUGUI>().text))));
                    Key(Keys.Z, true);
                    break;
                case 10:
                    Key(Keys.Z, false);
                    if (view.IsActive) { m_step = 10; break; }
                    Seen.Add("view closed");
                    break;
                default: m_step = 12; break;
            }
        }

        private static ActorInstance Enemy => Team(1).FirstOrDefault();

        // A text as read, without its rich text tags (a missing loc key shows as the key in a colour tag).
        private static string Text(string text) => System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "");

        private static string Id(uint guid) => LibraryActors.LibraryActorsInstance.GetLibraryElement(guid).ActorDataId;

        // The actor the academic view shows, by the name it shows (a hero's name, or the enemy's id as its name's key).
        private static string Shown(Assets.Code.UI.Canvases.AcademicViewUiBhv view)
        {
            string name = view.transform.Find("DataContextBhv").GetComponent<DataContextBhv>().GetStringValue("actor_name");
            return Team(0).FirstOrDefault(a => a.ActorName == name)?.ActorDataId ?? Text(name);
        }
    }
}
