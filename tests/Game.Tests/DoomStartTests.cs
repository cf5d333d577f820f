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
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The doom meter through the start: in Coast, whose run stats give the doom a max of 2 and the driving rules' doom effect
    /// (1 doom) to every stop, the doom reaches its max at the second stop and resets to its reset value (0); the meter pushes
    /// the doom reset screen, which shows the max health the boss's reset buff gives for the resets so far; its continue button
    /// closes it, and the boss's doom reset effect gives each hero that buff (10% more max health). At doom 1 (to its max) the
    /// doom level `doom_1` is on: its run stats drain the torch 1 more between stops, as the meter's tooltip lists; reset, it is off.
    /// </summary>
    public class DoomStartTests
    {
        [Fact]
        public void TheDoomReachingItsMaxResetsAndItsScreenClosedGivesTheHeroesTheBossBuff()
        {
            Assert.Equal(new[]
            {
                "torch drains 1 a stop at doom 0", "driving in Coast", "doom 0 -> 1 of 2", "doom 1: levels doom_1; meter tooltip: Doom 1 / The End / +1 Torch Drain Between Stops",
                "torch drains 2 a stop at doom 1", "doom 1 -> 0 of 2, reset", "reset screen: Max health +10%, resets 1", "reset screen closed",
                "continue clicked: Closed", "hero_a max health 22, boss_doom_reset_buff from boss_a", "doom 0: levels none; meter tooltip: Doom 0 / The End / Max health +10%",
            }, StartHarness.Run<DoomPlayer>(frames: 8000)
                .Where(s => new[] { "driving", "doom", "torch", "reset screen", "continue", "hero_", "Exception" }.Any(s.StartsWith)).ToArray());
        }
    }

    // The Coast player, who notes each change of the doom (with its max, and whether it was a reset), the doom reset screen's
    // first line and the run's reset count once the screen is open, then clicks its continue button; once the screen is closed,
    // it notes the first hero's max health and the buffs the boss gave it, and quits once the meter shows the doom reset. In Coast it
    // notes each doom the meter shows with the doom levels on and the meter's tooltip (hovered), and the exceptions logged; on the
    // way, the torch's drain a stop at each doom (what a driving update drains over the share of a stop's distance it covered).
    public class DoomPlayer : CoastPlayer
    {
        private bool m_clicked, m_heroNoted, m_resetShown, m_inCoast;
        private float m_shownDoom = -1f;
        private int m_drivingFrame = -1;
        private float m_deltas;

        private void Awake()
        {
            NoteErrors(() => m_inCoast);
            EventManager.AddListener<Assets.Code.Map.Events.EventDrivingUpdate>(e => { m_drivingFrame = Time.frameCount; m_deltas = e.BetweenNodesNumberOfDeltas; });
            EventManager.AddListener<EventRunValueChanged>(e =>
            {
                if (e.m_RunValueType != RunValueType.TORCH || m_drivingFrame != Time.frameCount || m_deltas <= 0f) return;
                string drain = $"torch drains {(e.m_PreviousValue - e.m_CurrentValue) / m_deltas:0.##} a stop at doom {RunBhv.Instance.RunValues.GetValue(RunValueType.DOOM)}";
                if (!Seen.Contains(drain)) Seen.Add(drain);
            });
            EventManager.AddListener<EventRunValueChanged>(e =>
            {
                if (e.m_RunValueType == RunValueType.DOOM)
                    Seen.Add($"doom {e.m_PreviousValue} -> {e.m_CurrentValue} of {RunBhv.Instance.RunValues.GetMaxValue(RunValueType.DOOM)}" + (e.m_IsReset ? ", reset" : ""));
            });
            EventManager.AddListener<EventDoomResetScreenClosed>(e => { Seen.Add("reset screen closed"); m_resetShown = false; });
            EventManager.AddListener<EventDoomReset>(e => m_resetShown = true);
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
            else if (m_clicked && screen == null && !m_heroNoted)
            {
                m_heroNoted = true;
                var hero = CampaignBhv.Instance.Roster.GetPartyActors()[0];
                Seen.Add($"{hero.ActorDataId} max health {hero.HpMax}, " + string.Join(", ", hero.BuffContainer.GetInstances()
                    .Where(b => b.SourceType == Assets.Code.Source.SourceType.BOSS).Select(b => b.Definition.Id + " from " + b.SourceId)));
            }
            m_inCoast = RunBhv.HasInstance(false) && RunBhv.Instance.IsRunStarted && RunBhv.ActiveBiome.GetName() == "Coast";
            if (m_inCoast) NoteMeter();
        }

        // The doom the run holds once the meter's tooltip (hovered) shows it (from the first doom on, and not while the meter shows
        // the doom reset, its screen open): the doom levels on and the tooltip's lines. Once the doom reset is shown (the hero
        // noted), the player quits.
        private void NoteMeter()
        {
            float doom = RunBhv.Instance.RunValues.GetValue(RunValueType.DOOM);
            var meter = FindObjectOfType<DoomMeterWidgetBhv>();
            if (doom == m_shownDoom || (doom == 0 && m_shownDoom < 0) || meter == null || m_resetShown) return;
            GameObject tooltip = meter.transform.Find("tooltipBhv").gameObject;
            ExecuteEvents.Execute(tooltip, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            string text = FindObjectsOfType<Assets.Code.UI.Tooltips.TooltipCanvasElementBhv>().Select(t => t.GetComponentInChildren<TMPro.TextMeshProUGUI>().text)
                .FirstOrDefault(t => t.StartsWith("Doom " + doom + "\n") || t == "Doom " + doom);
            ExecuteEvents.Execute(tooltip, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            if (text == null) return;
            m_shownDoom = doom;
            var manager = RunBhv.Instance.DoomManager;
            string levels = string.Join(",", Enumerable.Range(0, manager.GetTorchLevelCount()).Select(i => manager.GetDoomLevelDefinition(i).m_Id));
            Seen.Add($"doom {doom}: levels {(levels == "" ? "none" : levels)}; meter tooltip: " +
                string.Join(" / ", System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "").Split('\n').Select(l => l.Trim())));
            if (m_heroNoted) Application.Quit();
        }
    }
}
