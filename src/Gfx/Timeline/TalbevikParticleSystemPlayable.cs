using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
    // A PlayableBehaviour is the runtime representation behind the timeline clips on a level.
    // It gets created by the TalbevikParticleSystemPlayableAsset, stores the script parameters,
    // and processes the clips
    public class TalbevikParticleSystemPlayable : PlayableBehaviour
    {
        /// <summary>
        /// Marks that no frame has been simulated yet; the large value makes the next time compare
        /// lower and forces a full restart.
        /// </summary>
        const float kUnsetTime = float.MaxValue;

        bool m_ControlledByClip;
        TalbevikParticleSystemPlayableAsset m_Asset;
        bool m_ComponentActiveSelf;

        bool m_WasContinued;
        bool m_PSHasBeenActive;

        // We need to keep track of the last evaluated time in order to properly simulate
        // forward and backward in time.
        float m_LastTime = kUnsetTime;

        /// <summary>
        /// Returns Null when there is no particle system. The GameObject's active state at creation
        /// is stored so it can be put back on destroy.
        /// </summary>
        public static ScriptPlayable<TalbevikParticleSystemPlayable> Create(
            PlayableGraph graph,
            ParticleSystem component,
            TalbevikParticleSystemPlayableAsset asset)
        {
            if (component == null)
            {
                return ScriptPlayable<TalbevikParticleSystemPlayable>.Null;
            }

            var handle = ScriptPlayable<TalbevikParticleSystemPlayable>.Create(graph);
            var playable = handle.GetBehaviour();

            playable.m_ComponentActiveSelf = component.gameObject.activeSelf;
            playable.Initialize(component, asset.useRandomSeed ? (uint?)asset.randomSeed : null);

            playable.m_Asset = asset;
            playable.m_ControlledByClip = true;

            return handle;
        }

        // Re-assigns the particle system to the one provided in parameter.
        public ParticleSystem particleSystem { get; private set; }

        public void Initialize(ParticleSystem ps, uint? randomSeed)
        {
            particleSystem = ps;
            SetRandomSeed(particleSystem, randomSeed);
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            if (particleSystem == null)
            {
                return;
            }

            // A system that plays on after the clip is left as it is; otherwise its object goes
            // back to its original active state.
            if (!m_Asset.playAfterClip)
            {
                particleSystem.gameObject.SetActive(m_ComponentActiveSelf);
            }
        }

        static void SetRandomSeed(ParticleSystem particleSystem, uint? randomSeed)
        {
            if (particleSystem == null)
                return;

            // The system is stopped and cleared first, because the seed can only be changed while
            // it isn't playing.
            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            if (particleSystem.useAutoRandomSeed && randomSeed.HasValue)
            {
                particleSystem.useAutoRandomSeed = false;
                particleSystem.randomSeed = randomSeed.Value;
            }

            for (int i = 0; i < particleSystem.subEmitters.subEmittersCount; i++)
            {
                var subEmitter = particleSystem.subEmitters.GetSubEmitterSystem(i);
                // Each sub-emitter gets the next seed up, recursively. With seed 42 the first
                // child gets 43, and that child's own first sub-emitter gets 44.
                randomSeed = randomSeed.HasValue ? randomSeed.Value + 1 : randomSeed;
                SetRandomSeed(subEmitter, randomSeed);
            }
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            base.OnBehaviourPlay(playable, info);
            m_LastTime = kUnsetTime;
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            base.OnBehaviourPause(playable, info);

            // We force the clear because the simulation while paused is not accurate,
            // OnBehaviourPaused can be called several time, so we allow any call in editor
            if (particleSystem != null && m_ControlledByClip)
            {
                particleSystem.Clear(true);
            }

            m_LastTime = kUnsetTime;
        }

        public override void PrepareFrame(Playable playable, FrameData data)
        {
            if (particleSystem == null)
            {
                return;
            }

            if (!particleSystem.gameObject.activeInHierarchy)
            {
                return;
            }

            if (!m_PSHasBeenActive)
            {
                // Clear to remove any emission that could happen without simulation.
                m_PSHasBeenActive = true;
                particleSystem.Clear(true);
            }

            var time = (float)playable.GetTime();
            // The absolute timeline time: clip start plus local time.
            var timelineTime = m_Asset.clip.start + playable.GetTime();
            if (m_ControlledByClip)
            {
                // Going back in time can't be undone, so it restarts and re-simulates from zero;
                // going forward only simulates the gap.
                if (time < m_LastTime)
                {
                    Simulate(time, true);
                }
                else
                {
                    var deltaTime = time - m_LastTime;
                    Simulate(deltaTime, false);
                }

                // If we reach the last frame and the PS is set to play after clip end,
                // we trigger the play then stop the simulation control of this playable

                if (m_Asset.playAfterClip)
                {
                    // If we are inside the clip we had to have passed the start time for TimeContinued
                    var continuing = m_LastTime != kUnsetTime && timelineTime > m_Asset.clip.start;
                    var behavior = data.timeHeld;

                    // Ensure last frame is played
                    behavior |= m_Asset.clip.end - timelineTime < 0.1;

                    if (continuing && behavior)
                    {
                        ContinueParticleSystem();
                    }
                }
            }
            else if (m_Asset.clip.end - timelineTime > 0.1)
            {
                // This case handle Scrubbing.
                // If the playhead is within the boundaries of the clip, we bring back the control
                // and simulate the PS to its expected situation at this time
                m_ControlledByClip = true;
                Simulate(time, true);
            }

            m_LastTime = time;
        }

        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);
            if (particleSystem == null)
            {
                return;
            }

            // Activate the GO when the graph play is requested.
            // It needs to be set active because of the potential ExecuteInEditmode OnValidate
            particleSystem.gameObject.SetActive(true);
        }

        public override void OnGraphStop(Playable playable)
        {
            base.OnGraphStop(playable);

            if (!Application.isPlaying)
            {
                // No action when we are outside of playmode since we keep particle alive in editor after stopping
                return;
            }

            if (!m_Asset.playAfterClip)
            {
                if (particleSystem != null)
                {
                    particleSystem.Clear();
                }

                return;
            }

            // As we are at the end of the clip, we get rid of the previously generated particle
            // if the play didn't happen before the end of the timeline
            if (m_LastTime != kUnsetTime && m_LastTime > m_Asset.clip.start)
            {
                ContinueParticleSystem();
            }
        }

        void ContinueParticleSystem()
        {
            if (m_WasContinued)
            {
                return;
            }
            if (particleSystem == null)
            {
                return;
            }
            // A non-looping system already past its duration would start over if Play were called,
            // so it is left stopped.
            if (!particleSystem.main.loop && particleSystem.time >= particleSystem.main.duration)
            {
                // Non looping particle systems can get cut off if we don't check the duration
                return;
            }

            particleSystem.Play();
            m_ControlledByClip = false;
            // Guards against a second hand-off; once set, this playable never continues the system
            // again.
            m_WasContinued = true;
        }

        void Simulate(float time, bool restart)
        {
            float dt = Time.maximumDeltaTime;
            if (restart)
            {
                particleSystem.Simulate(0, true, true, false);
                particleSystem.Play(true);
            }

            // The time is stepped in chunks no larger than the maximum frame delta. For example
            // 0.75 s with a 0.333 s cap runs 0.333 + 0.333 + 0.084.
            while (time > dt)
            {
                // Simulate in a loop to make sure we can repeat both high speed and low speed particles accurately.
                particleSystem.Simulate(dt, true, false, false);
                time -= dt;
            }

            if (time > 0)
            {
                particleSystem.Simulate(time, true, false, false);
            }
        }
    }
}
