/*
 * Tests presentation components on real engine objects. Each test builds GameObjects, timelines or
 * presets, advances the player loop with RunFrames and asserts the resulting state. Objects
 * registered in m_created are destroyed by Dispose after each test. The director built in the
 * constructor stays stopped until a test or the hover component plays it. Private serialized
 * fields are assigned by name through Set before a component is used.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Combat.Signals;
using Assets.Code.Gfx;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Utils;
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.StandIn;
using UnityEngine.Timeline;
using Xunit;
using static UnityPlayer.StartAssets;

namespace Game.Tests.Presentation
{
    /// <summary>A UI hover's timelines (UIHoverStateBhv, as the menus use it) on a director driven by the player loop.</summary>
    public sealed class PresentationTimelineTests : IDisposable
    {
        /// <summary>
        /// Destroyed in Dispose. xUnit builds a new instance of the class for each test, so this
        /// list and the director belong to a single test.
        /// </summary>
        private readonly List<UnityEngine.Object> m_created = new List<UnityEngine.Object>();
        private readonly PlayableDirector m_director;

        public PresentationTimelineTests()
        {
            var go = new GameObject("director");
            m_created.Add(go);
            m_director = go.AddComponent<PlayableDirector>();
            m_director.playOnAwake = false;
            // With no extrapolation, a finished timeline neither holds its last frame nor loops.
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
            // A single control clip of the given length makes the timeline last that long, and
            // that length is all the tests rely on.
            timeline.CreateTrack<ControlTrack>(null, name).CreateClip<ControlPlayableAsset>().duration = seconds;
            m_created.Add(timeline);
            return timeline;
        }

        private static void RunFrames(int count)
        {
            // Each frame is run with 0.1 as its argument, so the tests count time in tenths. For
            // example, five frames cover the 0.5 intro.
            for (int i = 0; i < count; i++) Player.RunFrame(0.1f);
        }

        [Fact]
        public void HoveringPlaysTheIntroThenTheIdleAndLeavingMidwayPlaysTheOutro()
        {
            TimelineAsset intro = Timeline("intro", 0.5), idle = Timeline("idle", 1.0), outro = Timeline("outro", 0.5);
            var hover = m_director.gameObject.AddComponent<UIHoverStateBhv>();
            var heard = new List<string>();
            var begin = new UnityEvent();
            var end = new UnityEvent();
            begin.AddListener(() => heard.Add("begin"));
            end.AddListener(() => heard.Add("end"));
            foreach (var (field, value) in new (string, object)[] { ("m_director", m_director), ("m_intro", intro), ("m_idle", idle), ("m_outro", outro), ("m_hoverBeginEvent", begin), ("m_hoverEndEvent", end) })
                Set(hover, field, value);

            hover.OnPointerEnter(null);
            hover.OnPointerEnter(null); // already hovering: no second begin
            // Two frames (0.2) fall inside the 0.5 intro. Five more bring the total to 0.7, past
            // the intro's end, where the idle has taken over.
            RunFrames(2);
            Assert.Same(intro, m_director.playableAsset);
            RunFrames(5);
            Assert.Same(idle, m_director.playableAsset);
            Assert.Equal(PlayState.Playing, m_director.state);

            // The pointer leaves while the idle plays. One frame later the outro is the director's
            // asset, and heard holds one begin and one end despite the double enter.
            hover.OnPointerExit(null);
            RunFrames(1);
            Assert.Same(outro, m_director.playableAsset);
            Assert.Equal(PlayState.Playing, m_director.state);
            Assert.Equal(new[] { "begin", "end" }, heard);
        }

        [Fact]
        public void StoppingAReversePlayPlaysForwardFromWhereItWas()
        {
            m_director.playableAsset = Timeline("poster", 1.0);
            m_director.Play();
            // Six frames put the director at 0.6 of the 1.0 timeline. Two reversed frames then
            // move it back, and that time is kept to compare against once forward play resumes.
            RunFrames(6);
            m_director.PlayReverse();
            RunFrames(2);
            double reversedTo = m_director.time;
            m_director.StopPlayReverse();
            RunFrames(2);
            Assert.Equal(PlayState.Playing, m_director.state);
            // Because the time has grown since the reversed point, stopping the reverse resumed
            // forward play rather than halting the director.
            Assert.True(m_director.time > reversedTo);
        }

        [Fact]
        public void TriggeringACommonEffectWithoutResetPlaysIt()
        {
            var go = new GameObject("effect");
            m_created.Add(go);
            // The particle system is added before the effect, on the same object.
            var particles = go.AddComponent<ParticleSystem>();
            var effect = go.AddComponent<CommonEffectBhv>();
            Set(effect, "m_ResetParticleSystemOnTrigger", false);
            effect.Trigger();
            Assert.True(particles.isPlaying);
        }

        [Fact]
        public void MidBlendTheIncomingCameraHasTheSmallProgressAndTheOutgoingTheLarge()
        {
            var brainObject = new GameObject("brain");
            var outgoing = new GameObject("outgoing");
            var incoming = new GameObject("incoming");
            m_created.AddRange(new[] { brainObject, outgoing, incoming });
            var brain = brainObject.AddComponent<CinemachineBrain>();
            var from = outgoing.AddComponent<CinemachineVirtualCamera>();
            // One frame lets the brain take the outgoing camera as live before the incoming one
            // exists. The incoming camera's higher priority then makes it the new live camera.
            RunFrames(1);
            var to = incoming.AddComponent<CinemachineVirtualCamera>();
            to.Priority = from.Priority + 1;
            RunFrames(1);
            Assert.True(brain.IsBlending);
            Assert.True(to.GetCameraBlendProgress(brain) < 0.5f);
            Assert.True(from.GetCameraBlendProgress(brain) > 0.5f);
        }

        [Fact]
        public void AScaledParticleSystemEmitsAtTheTargetItsShapeFollows()
        {
            var go = new GameObject("vfx");
            var targetObject = new GameObject("target");
            m_created.AddRange(new[] { go, targetObject });
            // With scale 2 and the target at x = 3, a scaled shape offset would put the particle
            // near x = 6. The assertion at 3 shows the scale was allowed for.
            go.transform.localScale = Vector3.one * 2f;
            targetObject.transform.position = new Vector3(3f, 0f, 0f);
            var particles = go.AddComponent<ParticleSystem>();
            var main = particles.main;
            // World simulation returns particle positions in world space, so they are comparable
            // with the target's position.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            go.AddComponent<VFXSetShapePositionToTargetBhv>().Target = targetObject.transform;
            RunFrames(1);
            // Default emit parameters leave the particle's position to the shape.
            particles.Emit(new ParticleSystem.EmitParams(), 1);
            var emitted = new ParticleSystem.Particle[1];
            particles.GetParticles(emitted);
            // Compared to three decimal places.
            Assert.Equal(3f, emitted[0].position.x, 3);
        }

        [Fact]
        public void ReleasingOneOfTwoPushesOfAPresetKeepsItsSkybox()
        {
            var stackObject = new GameObject("lighting stack");
            var preset = ScriptableObject.CreateInstance<EnvironmentLightingContainer>();
            m_created.AddRange(new UnityEngine.Object[] { stackObject, preset });
            Set(preset.Data, "m_CustomSkyboxPrefab", Player.CreatePrefab("sky", go => { }));
            var stack = stackObject.AddComponent<EnvironmentEffectsStackBhv>();
            // The same preset is pushed twice and only the second handle is released, so the first
            // push still holds the preset and its skybox.
            stack.PushLightingData(preset);
            var second = stack.PushLightingData(preset);
            // The skybox is looked up by name and registered so that Dispose destroys it.
            m_created.Add(GameObject.Find("sky"));
            second.Release();
            // One frame lets anything the release triggers take effect before the sky is looked up
            // again.
            RunFrames(1);
            Assert.NotNull(GameObject.Find("sky"));
        }

        [Fact]
        public void DestroyingAnUpdateModeContainerTakesItsPresetOffTheStack()
        {
            using var systems = new SystemsUnderTest();
            EnvironmentEffectsStackBhv stack = null;
            // The stack is created inside the manager's start callback, parented to the manager
            // and captured in stack.
            systems.Start<EnvironmentEffectsMgr>(mgr => (stack = new GameObject("lighting stack").AddComponent<EnvironmentEffectsStackBhv>()).transform.SetParent(mgr.transform));
            stack.enabled = true; // as the main installer's callback leaves it
            var preset = ScriptableObject.CreateInstance<EnvironmentLightingContainer>();
            var go = new GameObject("update container");
            go.SetActive(false); // fields set before OnEnable, as the prefab holds them
            m_created.Add(preset);
            var container = go.AddComponent<EnvironmentEffectContainerBhv>();
            Set(container, "m_executeOn", EnvironmentEffectContainerBhv.ExecuteOnTypes.Update);
            Set(container, "m_override", preset);
            go.SetActive(true);
            // One frame lets the container push its preset in its Update, which makes it the
            // stack's top.
            RunFrames(1);
            Assert.Same(container, stack.Top.Container);

            // DestroyImmediate tears the container down at once, so the top is checked with no
            // frame in between.
            UnityEngine.Object.DestroyImmediate(go);
            Assert.Null(stack.Top.Container);
        }
    }
}
