using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Run;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A run value's level through the start (the torch's run shared with TorchStartTests): with the torch full no level of
    /// `run_value_level.Group.csv` holds; once driving drains it below full (below 0.99 of its max), the level `torch_dimmed`
    /// holds and gives whatever carries its tag `hero` its buff: 1 more damage from each dot received.
    /// </summary>
    public class RunValueLevelStartTests
    {
        [Fact]
        public void TheTorchDrainedBelowFullEntersItsRunValueLevelWhichBuffsTheHeroes()
        {
            string[] seen = StartHarness.Shared<TorchPlayer>(TorchPlayer.Frames, "torch");
            Assert.Equal(new[]
            {
                "run value level: torch 100 of 100, hero_a dot damage received +0",
                "run value level: torch 99 of 100, hero_a dot damage received +1",
            }, System.Array.FindAll(seen, s => s.StartsWith("run value level")));
            Assert.Empty(System.Array.FindAll(seen, s => s.StartsWith("Error") || s.StartsWith("Exception")));
        }
    }

    // The torch's player also notes, while driving in a started run, the torch (of its max) and what the run value levels give
    // hero_a (its dot damage received) each time that changes.
    public partial class TorchPlayer
    {
        private float m_received = -1f;

        private void LateUpdate()
        {
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING || !RunBhv.Instance.IsRunStarted) return;
            ActorInstance hero = LibraryActors.LibraryActorsInstance.GetLibraryElements().First(a => a.ActorDataId == "hero_a");
            float received = hero.GetClampedStatValue(ActorStatType.DOT_EFFECT_VALUE_RECEIVED_CHANGE);
            if (received == m_received) return;
            m_received = received;
            var values = RunBhv.Instance.RunValues;
            Seen.Add($"run value level: torch {values.GetValue(RunValueType.TORCH)} of {values.GetMaxValue(RunValueType.TORCH)}, hero_a dot damage received +{received}");
        }
    }
}
