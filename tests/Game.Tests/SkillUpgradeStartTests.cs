using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Screens;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// The inn's skill upgrades through the start: the road's ambush pays a hero upgrade point in its loot; at the first inn the
    /// upgrade sub-screen offers the first hero the upgrade of its skill, held to queue it, reset with the ResetSkills key (Z),
    /// queued again and applied (the point spent); in the next region's first battle the hero's skill bar offers the upgraded
    /// skill, which deals its own damage.
    /// </summary>
    public class SkillUpgradeStartTests
    {
        private static string[] Run => StartHarness.Shared<SkillUpgradePlayer>(12000);

        [Fact]
        public void APointEarnedInTheAmbushsLootUpgradesAHerosSkillAtTheInnAndTheNextBattleOffersTheUpgradedSkill()
        {
            Assert.Equal(new[]
            {
                "points 1", "offered hero_a strike_u", "queued strike_u, points left 0", "reset, queued 0, points left 1", "queued strike_u, points left 0",
                "applied: hero_a skills strike_u, points 0", "closed", "skill bar hero_a strike_u", "strike_u: enemy_a 5 -> 1",
            }, Run.Where(s => s.StartsWith("upgrade: ") || s.StartsWith("Exception")).Select(s => s.Substring(9).Replace("coast_crab", "enemy_a"))); // Coast's first battle: a dungeon's enemy_a or the guardian's coast_crab (alike but its resisted pinch)
        }

        // The upgrade's sounds as they start: the hold's, the upgrade queued, the queued upgrade pressed again (refused), the reset
        // (Z), then the hold and the upgrade queued again; the upgrade screen finds no event reference invalid.
        [Fact]
        public void TheUpgradesHoldQueueRefusalAndResetPlayTheirSounds()
        {
            Assert.Equal(new[] { "ui/story/choice_hold", "ui/inn/skill_upgrade", "ui/inn/skill_upgrade_invalid", "ui/inn/skill_upgrade_reset_points", "ui/story/choice_hold", "ui/inn/skill_upgrade" },
                Run.Where(s => s.StartsWith("upgrade sound: ")).Select(s => s.Substring(15)));
        }
    }

    // Coast's player (the inn's player on to Coast) who, at the first inn once it waits on the player, opens the upgrade sub-screen
    // (the inn's sixth tab) and holds the first hero's upgrade button until its upgrade is queued, resets it with Z, queues it
    // again (pressing the queued upgrade's button between, which is refused), applies it through the confirmation and closes the sub-screen; then the inn's player goes on. In the next battle the
    // first hero uses its upgraded skill; its skill bar and the damage are noted, and the player quits.
    public class SkillUpgradePlayer : CoastPlayer
    {
        private int m_step;
        private bool m_upgraded, m_barNoted;
        private BattleState m_state;
        private float m_enemyHp;

        private static void Note(string line) => Seen.Add("upgrade: " + line);

        // The exceptions logged at the inn (hovering the upgrade button shows its tooltip), and any event reference the upgrade
        // screen finds invalid.
        private void Awake()
        {
            NoteErrors(() => GameModeMgr.CurrentMode == GameModeType.INN);
            Application.logMessageReceived += (message, stack, type) => { if (message.Contains("Invalid EventReference") && stack.Contains("UpgradeSkill")) Seen.Add("upgrade sound: " + message); };
        }

        // The upgrade's sounds, each noted as it starts.
        private static readonly string[] Sounds = { "ui/story/choice_hold", "ui/inn/skill_upgrade", "ui/inn/skill_upgrade_invalid", "ui/inn/skill_upgrade_reset", "ui/inn/skill_upgrade_reset_points" };
        private readonly System.Collections.Generic.HashSet<string> m_playing = new System.Collections.Generic.HashSet<string>();

        private static ActorInstance HeroA => Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors().First(a => a.ActorDataId == "hero_a");

        private static float Points => RunBhv.Instance.RunValues.GetValue(RunValueType.HERO_UPGRADE_POINTS);

        private static void Pointer(Component target, bool down)
        {
            if (down) ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            else ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        }

        protected override void InMode(GameModeType mode)
        {
            if (mode == GameModeType.INN && !m_upgraded && InnBhv.Instance.GetInnState() == InnState.WAIT_ON_PLAYER) Upgrade();
            else base.InMode(mode);
        }

        private void Upgrade()
        {
            foreach (string sound in Sounds)
                if (!Assets.Code.Audio.AudioEventUtils.IsEventPlaying("event:/" + sound)) m_playing.Remove(sound);
                else if (m_playing.Add(sound)) Seen.Add("upgrade sound: " + sound);
            var screen = FindObjectOfType<InnUpgradeSkillsBhv>();
            UpgradeSkillButton button = screen == null ? null : FindObjectsOfType<UpgradeSkillButton>().FirstOrDefault(b => b.ActorInstance == HeroA);
            string left = screen == null ? null : "points left " + screen.transform.Find("dataContextBhv").GetComponent<DataContextBhv>().GetIntValue("hero_upgrade_points");
            switch (m_step)
            {
                case 0:
                    Note("points " + Points);
                    Click(FindObjectOfType<InnPresentationBhv>().transform.Find("SubScreens/Buttons").GetChild(5).Find("Button"));
                    break;
                case 1:
                    if (screen == null || screen.IsAnimating || button == null) return;
                    Note("offered hero_a " + button.SkillId);
                    Pointer(button, true);
                    break;
                case 2:
                case 6:
                    if (!screen.IsSkillSelected(HeroA, "strike_u")) return;
                    Pointer(button, false);
                    Note("queued strike_u, " + left);
                    break;
                case 3:
                    Pointer(button, true);
                    Pointer(button, false);
                    Key(Keys.Z, true);
                    break;
                case 4: Key(Keys.Z, false); break;
                case 5:
                    Note($"reset, queued {screen.NumSelectedSkills}, " + left);
                    Pointer(button, true);
                    break;
                case 7: Click(screen.transform.Find("confirmButton")); break;
                case 8:
                    if (!screen.IsConfirmationDialogActive()) return;
                    Click(screen.transform.Find("confirmationDialog/ConfirmButton"));
                    break;
                case 9:
                    Note($"applied: hero_a skills {string.Join(",", HeroA.GetEquippedCombatSkillIds())}, points {Points}");
                    Click(screen.transform.Find("CloseButton"));
                    break;
                case 10:
                    if (screen != null) return;
                    Note("closed");
                    m_upgraded = true;
                    break;
            }
            m_step++;
        }

        // The ambush is fought as the run player fights it; the next battle's first hero uses its upgraded skill.
        protected override void Fight()
        {
            if (!m_upgraded) { base.Fight(); return; }
            CombatBhv combat = CombatBhv.Instance;
            ActorInstance current = combat.GetCurrentActor();
            ActorInstance enemy = Team(1).FirstOrDefault();
            if (combat.CurrentBattleState != m_state && current == HeroA)
            {
                if (combat.CurrentBattleState == BattleState.START_TURN) m_enemyHp = enemy.HpRaw;
                if (combat.CurrentBattleState == BattleState.END_TURN)
                {
                    Note($"{current.GetSelectedSkillId()}: {enemy.ActorDataId} {m_enemyHp} -> {enemy.HpRaw}");
                    Application.Quit();
                }
            }
            m_state = combat.CurrentBattleState;
            if (current == HeroA && m_state == BattleState.IN_TURN_SELECT && !m_barNoted)
            {
                m_barNoted = true;
                Note("skill bar hero_a " + string.Join(",", FindObjectsOfType<SelectableSkillButton>().Where(b => b.ActorGuid == current.ActorGuid).Select(b => b.SkillId)));
            }
            TakeTurn(current != null && current.GetEquippedCombatSkillIds().Contains("strike_u") ? "strike_u" : "strike");
        }
    }
}
