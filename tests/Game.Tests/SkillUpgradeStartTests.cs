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
    /// upgrade sub-screen offers the first hero the upgrade of its skill; its button hovered (the screen's focus), the party
    /// browser's key (E) shows the second hero, its previous and next buttons the first and second again; the second hero's
    /// upgrade is held to queue it, reset with the ResetSkills key (Z), queued again and applied (the point spent); in the next
    /// region's first battle that hero's skill bar offers the upgraded skill, which deals its own damage and puts strike's mark
    /// and bleed.
    /// </summary>
    public class SkillUpgradeStartTests
    {
        private static string[] Run => StartHarness.Shared<SkillUpgradePlayer>(12000);

        [Fact]
        public void APointEarnedInTheAmbushsLootUpgradesAHerosSkillAtTheInnAndTheNextBattleOffersTheUpgradedSkill()
        {
            Assert.Equal(new[]
            {
                "points 1", "offered hero_a strike_u", "browsed: key hero_b, previous hero_a, next hero_b", "queued strike_u, points left 0",
                "reset, queued 0, points left 1", "queued strike_u, points left 0", "applied: hero_b skills strike_u, points 0", "closed",
                "skill bar hero_b strike_u", "strike_u: enemy_a 5 -> 1, tokens mark, dots bleed",
            }, Run.Where(s => s.StartsWith("upgrade: ") || s.StartsWith("Exception")).Select(s => s.Substring(9).Replace("coast_crab", "enemy_a"))); // Coast's first battle: a dungeon's enemy_a or the guardian's coast_crab (alike but its resisted pinch)
        }

        // The upgrade applied through the confirmation is told to the listeners (the achievements) once.
        [Fact]
        public void TheAppliedUpgradeIsCommittedOnce()
        {
            Assert.Equal(new[] { "hero_b strike_u" }, Run.Where(s => s.StartsWith("upgrade committed: ")).Select(s => s.Substring(19)));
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
    // (the inn's sixth tab), hovers the first hero's upgrade button, browses on with E, back and on with the browser's buttons, and
    // holds the second hero's upgrade button until its upgrade is queued, resets it with Z (pressing the queued upgrade's button
    // first, which is refused), queues it again, applies it through the confirmation and closes the sub-screen; then the inn's
    // player goes on. In the next battle the second hero uses its upgraded skill (the others pass); its skill bar, the damage and
    // the target's tokens and dots are noted, and the player quits.
    public class SkillUpgradePlayer : CoastPlayer
    {
        private int m_step;
        private bool m_upgraded, m_barNoted;
        private string m_browsed;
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

        // The hero upgraded: the party's second.
        private static ActorInstance Upgraded => Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors()[1];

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
            UpgradeSkillButton button = screen == null ? null : FindObjectsOfType<UpgradeSkillButton>().FirstOrDefault(b => b.ActorGuid == screen.ActiveActorGuid && b.ActorInstance != null);
            string shown = button?.ActorInstance.ActorDataId;
            Transform browser = screen == null ? null : screen.transform.Find("partyBrowser");
            string left = screen == null ? null : "points left " + screen.transform.Find("dataContextBhv").GetComponent<DataContextBhv>().GetIntValue("hero_upgrade_points");
            switch (m_step)
            {
                case 0:
                    Note("points " + Points);
                    Assets.Code.Events.EventManager.AddListener<Assets.Code.Skill.Events.EventSkillUpgradeCommitted>(e => Seen.Add($"upgrade committed: {(e.m_actorGuid == Upgraded.ActorGuid ? Upgraded.ActorDataId : "other")} {e.m_skillId}"));
                    Click(FindObjectOfType<InnPresentationBhv>().transform.Find("SubScreens/Buttons").GetChild(5).Find("Button"));
                    break;
                case 1:
                    if (screen == null || screen.IsAnimating || button == null) return;
                    Note($"offered {shown} {button.SkillId}");
                    ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                    Key(Keys.E, true);
                    break;
                case 2: Key(Keys.E, false); break;
                case 3:
                    m_browsed = "key " + shown;
                    Click(browser.Find("PreviousButton"));
                    break;
                case 4:
                    m_browsed += ", previous " + shown;
                    Click(browser.Find("NextButton"));
                    break;
                case 5:
                    Note($"browsed: {m_browsed}, next {shown}");
                    Pointer(button, true);
                    break;
                case 6:
                case 10:
                    if (!screen.IsSkillSelected(Upgraded, "strike_u")) return;
                    Pointer(button, false);
                    Note("queued strike_u, " + left);
                    break;
                case 7:
                    Pointer(button, true);
                    Pointer(button, false);
                    Key(Keys.Z, true);
                    break;
                case 8: Key(Keys.Z, false); break;
                case 9:
                    Note($"reset, queued {screen.NumSelectedSkills}, " + left);
                    Pointer(button, true);
                    break;
                case 11: Click(screen.transform.Find("confirmButton")); break;
                case 12:
                    if (!screen.IsConfirmationDialogActive()) return;
                    Click(screen.transform.Find("confirmationDialog/ConfirmButton"));
                    break;
                case 13:
                    Note($"applied: {Upgraded.ActorDataId} skills {string.Join(",", Upgraded.GetEquippedCombatSkillIds())}, points {Points}");
                    Click(screen.transform.Find("CloseButton"));
                    break;
                case 14:
                    if (screen != null) return;
                    Note("closed");
                    m_upgraded = true;
                    break;
            }
            m_step++;
        }

        // The ambush is fought as the run player fights it; in the next battle the upgraded hero uses its upgraded skill, the others pass.
        protected override void Fight()
        {
            if (!m_upgraded) { base.Fight(); return; }
            CombatBhv combat = CombatBhv.Instance;
            ActorInstance current = combat.GetCurrentActor();
            ActorInstance enemy = Team(1).FirstOrDefault();
            if (combat.CurrentBattleState != m_state && current == Upgraded)
            {
                if (combat.CurrentBattleState == BattleState.START_TURN) m_enemyHp = enemy.HpRaw;
                if (combat.CurrentBattleState == BattleState.END_TURN)
                {
                    Note($"{current.GetSelectedSkillId()}: {enemy.ActorDataId} {m_enemyHp} -> {enemy.HpRaw}, tokens {string.Join(",", enemy.TokenContainer.GetInstances().Select(t => t.Definition.Id))}, dots {string.Join(",", enemy.DotContainer.GetInstances().Select(d => d.Definition.Id))}");
                    Application.Quit();
                }
            }
            m_state = combat.CurrentBattleState;
            if (current == Upgraded && m_state == BattleState.IN_TURN_SELECT && !m_barNoted)
            {
                m_barNoted = true;
                Note($"skill bar {current.ActorDataId} " + string.Join(",", FindObjectsOfType<SelectableSkillButton>().Where(b => b.ActorGuid == current.ActorGuid).Select(b => b.SkillId)));
            }
            TakeTurn(current == Upgraded ? "strike_u" : null);
        }
    }
}
