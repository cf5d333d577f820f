using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.StandIn;
using UnityEngine.Timeline;
using Xunit;

namespace Game.Tests.Presentation
{
    /// <summary>PlayableDirectorUtil on a director driven by the player loop.</summary>
    public sealed class PresentationTimelineTests : IDisposable
    {
        private readonly List<UnityEngine.Object> m_created = new List<UnityEngine.Object>();
        private readonly PlayableDirector m_director;

        public PresentationTimelineTests()
        {
            var go = new GameObject("director");
            m_created.Add(go);
            m_director = go.AddComponent<PlayableDirector>();
            m_director.playOnAwake = false;
            m_director.extrapolationMode = DirectorWrapMode.None;
        }

        public void Dispose()
        {
            foreach (var o in m_created) UnityEngine.Object.DestroyImmediate(o);
        }

        private TimelineAsset Timeline(string name, double seconds)
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.name = name;
            timeline.CreateTrack<ControlTrack>(null, name).CreateClip<ControlPlayableAsset>().duration = seconds;
            m_created.Add(timeline);
            return timeline;
        }

        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Player.RunFrame(0.1f);
        }

        [Fact]
        public void ThenPlayStartsTheNextTimelineOnlyAfterTheCurrentOneEnds()
        {
            var first = Timeline("first", 0.5);
            var second = Timeline("second", 1.0);
            m_director.Play(first);
            int started = 0;

            m_director.ThenPlay(second, () => started++);
            RunFrames(2);
            Assert.Same(first, m_director.playableAsset);
            Assert.Equal(0, started);

            RunFrames(6);
            Assert.Same(second, m_director.playableAsset);
            Assert.Equal(PlayState.Playing, m_director.state);
            Assert.Equal(1, started);
        }

        [Fact]
        public void ThenPlayStartsANewChainDroppingPlaysStillWaiting()
        {
            var first = Timeline("first", 0.3);
            m_director.Play(first);
            var seen = new List<string>();

            m_director.ThenPlay(Timeline("dropped", 1.0), () => seen.Add("dropped"))
                .ThenCall(() => seen.Add("dropped call"));
            var kept = Timeline("kept", 1.0);
            m_director.ThenPlay(kept, () => seen.Add("kept"));
            RunFrames(6);

            Assert.Equal(new[] { "kept" }, seen);
            Assert.Same(kept, m_director.playableAsset);
        }

        [Theory]
        [InlineData(DirectorWrapMode.None, true, PlayState.Paused)]
        [InlineData(DirectorWrapMode.Hold, false, PlayState.Playing)]
        public void ForceDirectorToEndOfTimelineStopsOnlyADirectorWithoutWrapMode(DirectorWrapMode wrap, bool expectStopped, PlayState expectedState)
        {
            var timeline = Timeline("t", 2.0);
            m_director.extrapolationMode = wrap;
            m_director.Play(timeline);
            bool stopped = false;
            m_director.stopped += d => stopped = true;

            m_director.ForceDirectorToEndOfTimeline();

            Assert.Equal(expectStopped, stopped);
            Assert.Equal(expectedState, m_director.state);
            if (!expectStopped) Assert.Equal(2.0, m_director.time, 3);
        }

        [Fact]
        public void PlayReverseRunsTheTimelineBackToItsStartThenStopsAndRestoresTheUpdateMode()
        {
            var timeline = Timeline("t", 1.0);
            m_director.Play(timeline);
            m_director.time = 0.5;

            m_director.PlayReverse();
            RunFrames(2);
            Assert.True(m_director.IsPlayingReverse());
            Assert.InRange(m_director.time, 0.25, 0.35);
            Assert.Equal(DirectorUpdateMode.Manual, m_director.timeUpdateMode);

            RunFrames(6);
            Assert.False(m_director.IsPlayingReverse());
            Assert.Equal(PlayState.Paused, m_director.state);
            Assert.Equal(0.0, m_director.time, 3);
            Assert.Equal(DirectorUpdateMode.GameTime, m_director.timeUpdateMode);
        }

        [Fact]
        public void StopPlayReverseLeavesTheDirectorStoppedWhereItWas()
        {
            var timeline = Timeline("t", 1.0);
            m_director.Play(timeline);
            m_director.time = 0.8;
            m_director.PlayReverse();
            RunFrames(3);
            double reached = m_director.time;

            m_director.StopPlayReverse();
            RunFrames(1);

            Assert.False(m_director.IsPlayingReverse());
            Assert.NotEqual(PlayState.Playing, m_director.state);
            Assert.Equal(reached, m_director.time, 3);
        }
    }
}
