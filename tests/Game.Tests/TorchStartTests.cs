using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.Torch;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The stagecoach's torch through the start: a new run starts with the torch at its default, and driving between the
    /// stops (after the start stop's boss select) drains it by the run's drain stat; the driving HUD's torch shows the value. Below
    /// full, the boss's torch level group turns on its level `torch_waning`, whose buff gives the heroes (the tag `hero`) a turn
    /// more of each bleed they receive, as the HUD's torch lists it.
    /// </summary>
    public class TorchStartTests
    {
        [Fact]
        public void TheTorchStartsFullAndDrivingBetweenStopsDrainsItAsTheHudShows()
        {
            string[] seen = StartHarness.Shared<TorchPlayer>(TorchPlayer.Frames, "torch");
            Assert.Equal(new[]
            {
                "torch 100: levels none, bleed duration received hero_a +0, hero_e +0", "torch drained to 99, the HUD shows 99",
                "torch 99: levels torch_waning, bleed duration received hero_a +1, hero_e +1; the HUD's torch on heroes: +1 Bleed Duration Received",
            }, System.Array.FindAll(seen, s => s.StartsWith("torch")));
            Assert.Equal("boss select closed", System.Array.FindAll(seen, s => !s.StartsWith("run value level"))[^3]);
            Assert.Empty(System.Array.FindAll(seen, s => s.StartsWith("Error") || s.StartsWith("Exception")));
        }

        [Fact]
        public void TheKrakensDeathAtCoastsWarlordRaisesTheTorchByItsTrigger()
        {
            // Coast's battles (CoastBattlesStartTests' run): the torch trigger kraken_slain (type DEATH, tag kraken, +5) is the
            // only change of the torch in them, made as the warlord's summoned kraken dies, before the battle is won.
            string[] seen = StartHarness.Shared<CoastPlayer>(20000);
            string[] torch = System.Array.FindAll(seen, s => s.Contains(": torch "));
            Assert.Single(torch);
            string[] values = torch[0].Substring("Warlord: torch ".Length).Split(" -> ");
            Assert.Equal(float.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture) + 5f, float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture));
            string[] warlord = System.Array.FindAll(seen, s => s.StartsWith("Warlord: "));
            Assert.True(System.Array.IndexOf(warlord, "Warlord: summoned: enemies enemy_a, coast_kraken") < System.Array.IndexOf(warlord, torch[0]));
            Assert.True(System.Array.IndexOf(warlord, torch[0]) < System.Array.IndexOf(warlord, "Warlord: won"));
            Assert.Empty(System.Array.FindAll(seen, s => s.Contains("Exception")));
        }
    }

    // The road's player, who also notes the torch's value once driving (with the torch levels on and the bleed duration
    // received by hero_a and the reserve hero_e), and quits once the torch has drained and the HUD's torch shows the new
    // value, noting the levels then and the HUD's torch tooltip's effects on heroes.
    public partial class TorchPlayer : RoadPlayer
    {
        // The run RunValueLevelStartTests shares.
        public const int Frames = 6000;

        private float m_start = -1f;

        // The errors logged on the way.
        private void Start() => NoteErrors(() => true);

        protected override void Update()
        {
            base.Update();
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING || !RunBhv.Instance.IsRunStarted) return;
            float torch = RunBhv.Instance.RunValues.GetValue(RunValueType.TORCH);
            if (m_start < 0f) Seen.Add($"torch {m_start = torch}: {Levels()}");
            string shown = FindObjectOfType<StageCoachTorchUiBhv>().transform.Find("DataContextBhv").GetComponent<DataContextBhv>().GetStringValue("torch_value");
            if (torch < m_start && shown == torch.ToString())
            {
                Seen.Add($"torch drained to {torch}, the HUD shows {shown}");
                string heroes = FindObjectOfType<StageCoachTorchUiBhv>().transform.Find("tooltipDataContext").GetComponent<DataContextBhv>().GetStringValue("torch_effects_heroes");
                Seen.Add($"torch {torch}: {Levels()}; the HUD's torch on heroes: {System.Text.RegularExpressions.Regex.Replace(heroes, "<[^>]*>", "")}");
                Application.Quit();
            }
        }

        // The torch levels on (the boss's torch level group's, once the boss is chosen) and what they give the heroes.
        private static string Levels()
        {
            TorchManager manager = RunBhv.Instance.TorchManager;
            string levels = string.Join(",", System.Linq.Enumerable.Range(0, manager.GetTorchLevelCount()).Select(i => manager.GetTorchLevelDefinition(i).m_Id));
            string received = string.Join(", ", LibraryActors.LibraryActorsInstance.GetLibraryElements().Where(a => a.ActorDataId is "hero_a" or "hero_e").OrderBy(a => a.ActorDataId)
                .Select(a => $"{a.ActorDataId} +{a.GetClampedStatValue(ActorStatType.DOT_EXTRA_DURATION_RECEIVED)}"));
            return $"levels {(levels == "" ? "none" : levels)}, bleed duration received {received}";
        }
    }
}
