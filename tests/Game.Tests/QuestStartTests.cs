using System.Linq;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Quest;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A quest through the start: the campaign's quest manager takes up every profile quest (Excel/quest.Group.csv's
    /// `coach_quest`, one step: the `iron_plating` upgrade equipped on the coach) with its first step current; the upgrade
    /// bought at the first inn (into the party's inventory) leaves the step current; equipped on the coach, it completes the step
    /// and the quest, on the profile.
    /// </summary>
    public class QuestStartTests
    {
        [Fact]
        public void AQuestTakenUpAtTheRunsStartIsCompletedByItsStepTheUpgradeEquippedOnTheCoach()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "mode DRIVING", "coach_quest taken up: step coach_plating current", "store sells bandage, iron_plating, hound; gold 2",
                "bought iron_plating, gold 0", "stagecoach tab: sub_screen_stage_coach", "bought: step coach_plating current", "stagecoach screen open: editable, armour max 1", "coach_quest complete, on the profile, step coach_plating done",
            }, StartHarness.Run<QuestPlayer>(frames: 8000).Where(s => !s.StartsWith("narration ")));
        }
    }

    // The stagecoach player (it buys the upgrade at the inn and equips it on the coach) noting the quest: as DRIVING begins,
    // whether its step is current, and again once the upgrade is bought; once it is equipped, whether the quest is complete on the profile; then it quits.
    public class QuestPlayer : StageCoachPlayer
    {
        private bool m_started, m_bought;

        private static QuestManager Quests => CampaignBhv.Instance.QuestManager;

        // The quests' data errors (a step or quest that does not load or validate), noted.
        private void Start() => Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Error && message.Contains("Quest")) Seen.Add("Error: " + message);
        };

        private static string Step => "step coach_plating " + (Quests.GetIsQuestStepCurrent("coach_plating") ? "current" : "not current");

        protected override void Drive()
        {
            if (!m_started) Seen.Add("coach_quest taken up: " + Step);
            m_started = true;
            base.Drive();
        }

        protected override void InMode(GameModeType mode)
        {
            // Bought, the upgrade is in the party's inventory, not yet on the coach.
            if (m_step == 3 && !m_bought) Seen.Add("bought: " + Step);
            m_bought |= m_step == 3;
            if (m_step < 4) { base.InMode(mode); return; }
            QuestDefinition quest = Library<string, QuestDefinition>.Instance.GetLibraryElement("coach_quest");
            Seen.Add($"coach_quest {(Quests.GetIsQuestComplete("coach_quest") ? "complete" : "not complete")}, " +
                $"{(ProfileBhv.Instance.GetCurrentProfile().GetIsQuestComplete(quest) ? "on" : "not on")} the profile, step coach_plating {(Quests.GetIsQuestStepComplete("coach_plating") ? "done" : "not done")}");
            Application.Quit();
        }
    }
}
