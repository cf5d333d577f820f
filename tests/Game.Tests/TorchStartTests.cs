using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The stagecoach's torch through the start: a new run starts with the torch at its default, and driving between the
    /// stops (after the start stop's boss select) drains it by the run's drain stat; the driving HUD's torch shows the value.
    /// </summary>
    public class TorchStartTests
    {
        [Fact]
        public void TheTorchStartsFullAndDrivingBetweenStopsDrainsItAsTheHudShows()
        {
            string[] seen = StartHarness.Run<TorchPlayer>(frames: 6000, option: "torch");
            Assert.Equal(new[] { "torch 100", "torch drained to 99, the HUD shows 99" }, System.Array.FindAll(seen, s => s.StartsWith("torch")));
            Assert.Equal("boss select closed", seen[^2]);
        }
    }

    // The road's player, who also notes the torch's value once driving, and quits once the torch has drained and the
    // HUD's torch shows the new value.
    public class TorchPlayer : RoadPlayer
    {
        private float m_start = -1f;

        protected override void Update()
        {
            base.Update();
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING || !RunBhv.Instance.IsRunStarted) return;
            float torch = RunBhv.Instance.RunValues.GetValue(RunValueType.TORCH);
            if (m_start < 0f) Seen.Add("torch " + (m_start = torch));
            string shown = FindObjectOfType<StageCoachTorchUiBhv>().transform.Find("DataContextBhv").GetComponent<DataContextBhv>().GetStringValue("torch_value");
            if (torch < m_start && shown == torch.ToString())
            {
                Seen.Add($"torch drained to {torch}, the HUD shows {shown}");
                Application.Quit();
            }
        }
    }
}
