using System.Linq;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Doom.Events;
using Assets.Code.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The doom meter through the start: in Coast, whose run stats give the doom a max of 2 and the driving rules' doom effect
    /// (1 doom) to every stop, the doom reaches its max at the second stop and resets to its reset value (0); the meter pushes
    /// the doom reset screen, which shows the max health the boss's reset buff gives for the resets so far; its continue button
    /// closes it, and the boss's doom reset effect gives each hero that buff (10% more max health).
    /// </summary>
    public class DoomStartTests
    {
        [Fact]
        public void TheDoomReachingItsMaxResetsAndItsScreenClosedGivesTheHeroesTheBossBuff()
        {
            Assert.Equal(new[]
            {
                "driving in Coast", "doom 0 -> 1 of 2", "doom 1 -> 0 of 2, reset", "reset screen: Max health +10%, resets 1", "reset screen closed",
                "continue clicked: Closed", "hero_a max health 22, boss_doom_reset_buff from boss_a",
            }, StartHarness.Run<DoomPlayer>(frames: 8000)
                .Where(s => new[] { "driving", "doom", "reset screen", "continue", "hero_" }.Any(s.StartsWith)).ToArray());
        }
    }

    // The Coast player, who notes each change of the doom (with its max, and whether it was a reset), the doom reset screen's
    // first line and the run's reset count once the screen is open, then clicks its continue button; once the screen is closed,
    // it notes the first hero's max health and the buffs the boss gave it, and quits.
    public class DoomPlayer : CoastPlayer
    {
        private bool m_clicked;

        private void Awake()
        {
            EventManager.AddListener<EventRunValueChanged>(e =>
            {
                if (e.m_RunValueType == RunValueType.DOOM)
                    Seen.Add($"doom {e.m_PreviousValue} -> {e.m_CurrentValue} of {RunBhv.Instance.RunValues.GetMaxValue(RunValueType.DOOM)}" + (e.m_IsReset ? ", reset" : ""));
            });
            EventManager.AddListener<EventDoomResetScreenClosed>(e => Seen.Add("reset screen closed"));
        }

        protected override void Update()
        {
            base.Update();
            var screen = FindObjectOfType<DoomResetScreenWidgetBhv>();
            if (screen != null && !m_clicked)
            {
                var screenBhv = screen.GetComponent<UiScreenBhv>();
                if (screenBhv.IsAnimating) return;
                Seen.Add($"reset screen: {screen.GetComponent<DataContextBhv>().GetStringValue("boss_desc").Split('\n')[0]}, resets {RunBhv.Instance.RunManager.DoomResetCount}");
                Click(screen.transform.Find("ContinueButton"));
                Seen.Add("continue clicked: " + screenBhv.ScreenState);
                m_clicked = true;
            }
            else if (m_clicked && screen == null)
            {
                var hero = CampaignBhv.Instance.Roster.GetPartyActors()[0];
                Seen.Add($"{hero.ActorDataId} max health {hero.HpMax}, " + string.Join(", ", hero.BuffContainer.GetInstances()
                    .Where(b => b.SourceType == Assets.Code.Source.SourceType.BOSS).Select(b => b.Definition.Id + " from " + b.SourceId)));
                Application.Quit();
            }
        }
    }
}
