/*
 * Plays a positional FMOD sound at each newly born particle of a particle system, only while the
 * configured game mode is current. A fixed pool of event instances is allocated lazily by
 * TryInitialize once an AudioMgr exists; both LateUpdate and the game-mode entry hook call it.
 * That step also subscribes to torch run-value changes and pushes run-value parameters to the
 * pool. Each LateUpdate finds the youngest live particles and treats them as births when their age
 * is below last frame's minimum. Each birth claims a free instance, or else the oldest playing
 * one.
 */
using Assets.Code.Audio.Ambience;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using FMOD.Studio;
using FMODUnity;
using RedExternal;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

    public class ParticleSystemSfxBhv : MonoBehaviour, IGameModeEnterStart {
        [SerializeField]
        [Tooltip("The game mode this particle system SFX is active in.")]
        private SelectionGameModeType m_gameModeType = default;

        [SerializeField]
        private ParticleSystem m_particleSystem = default;

        /// <summary>
        /// Pool size. Once no instance is free, each further birth stops and restarts whichever
        /// instance AudioEventUtils reports as oldest.
        /// </summary>
        [SerializeField]
        [Range(1, 16)]
        private int m_maxSfxInsts = 8;

        [SerializeField]
        [Tooltip("Plays when a single particle in the system is born.")]
        private EventReference m_particleBirthEventRef = default;

        public EventReference ParticleBirthEventRef => m_particleBirthEventRef;

        /// <summary>
        /// Sized to the system's maxParticles during initialization. A non-null buffer also marks
        /// that TryInitialize has already run.
        /// </summary>
        private ParticleSystem.Particle[] m_particles = null;
        private EventInstance[] m_sfxInsts = null;

        /// <summary>
        /// Smallest particle age seen in the previous active LateUpdate. It starts at positive
        /// infinity, so the first frame with live particles counts its youngest ones as new births.
        /// </summary>
        private float m_shortestParticleSecondsAlive = float.PositiveInfinity;

        private void TryInitialize() {
            // Without an AudioMgr nothing is allocated and m_particles stays null, so the next
            // call tries again.
            if (!AudioMgr.HasInstance()) {
                return;
            }

            if (m_particles != null) {
                return;
            }

            ParticleSystem.MainModule mainModule = m_particleSystem.main;
            m_particles = new ParticleSystem.Particle[mainModule.maxParticles];

            // A failed allocation only logs a warning. The invalid instance stays in its slot and
            // is skipped later by UpdateSfxParams.
            m_sfxInsts = new EventInstance[m_maxSfxInsts];
            for (int i = 0; i < m_sfxInsts.Length; i++) {
                m_sfxInsts[i] = AudioMgr.Instance.Allocate(m_particleBirthEventRef);
                if (!m_sfxInsts[i].isValid()) {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't allocate EventInstance {i} from event \"{m_particleBirthEventRef}\" for" +
                        $" {nameof(ParticleSystemSfxBhv)} on \"{gameObject.name}\".",
                        gameObject);
                }
            }

            // Listeners are added only here, after the pool exists, so torch changes are handled
            // only once a pool has been built.
            AddListeners();
            UpdateSfxParams();
        }

        private void OnDestroy() {
            RemoveListeners();

            // Listener removal comes before this check, so it happens even when no AudioMgr is
            // left to release the instances.
            if (!AudioMgr.HasInstance()) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"No {nameof(AudioMgr)} available for destroying {nameof(ParticleSystemSfxBhv)} \"{gameObject.name}\".",
                    gameObject);
                return;
            }

            // IsNullOrEmpty covers the case where TryInitialize never ran and m_sfxInsts is still
            // null.
            if (!m_sfxInsts.IsNullOrEmpty()) {
                for (int i = 0; i < m_sfxInsts.Length; i++) {
                    if (!AudioMgr.Instance.Release(m_sfxInsts[i])) {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't release EventInstance {i} from event \"{m_particleBirthEventRef}\" for" +
                            $" {nameof(ParticleSystemSfxBhv)} on \"{gameObject.name}\".",
                            gameObject);
                    }
                }
            }
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
            // On a first entry this allocates the pool and sets parameters. On later entries only
            // the parameter refresh does any work.
            if (enteringGameMode == m_gameModeType.GetSelection()) {
                TryInitialize();
                UpdateSfxParams();
            }
        }

        private void AddListeners() {
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged);
        }

        private void RemoveListeners() {
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
        }

        private void HandleEventRunValueChanged(EventRunValueChanged evt) {
            // Only torch changes trigger a refresh, yet UpdateSfxParams pushes the full set
            // returned by AmbienceUtils.GetRunValueParams.
            bool wasTorchValueChange = evt.m_RunValueType == RunValueType.TORCH;
            if (wasTorchValueChange) {
                UpdateSfxParams();
            }
        }

        /// <summary>
        /// Returns the indices of every live particle whose age (startLifetime minus
        /// remainingLifetime) equals the minimum, and writes that minimum back through the ref
        /// parameter. Example: ages 0.5, 0.02 and 0.02 give a minimum of 0.02 and indices 1 and 2.
        /// With zero live particles, the list is empty and the ref value keeps its incoming value.
        /// </summary>
        private static IReadOnlyList<int> GetYoungestParticleIndices(int liveParticleCount,
                ParticleSystem.Particle[] particles, ref float youngestParticleSecondsAlive) {
            // Calculate the shortest time any particle has been alive in the system.
            for (int i = 0; i < liveParticleCount; i++) {
                float secondsAlive = particles[i].startLifetime - particles[i].remainingLifetime;
                if (secondsAlive < youngestParticleSecondsAlive) {
                    youngestParticleSecondsAlive = secondsAlive;
                }
            }

            // Collect all particles in the system that were born this frame.
            var youngestParticleIndices = new List<int>();
            for (int i = 0; i < liveParticleCount; i++) {
                float secondsAlive = particles[i].startLifetime - particles[i].remainingLifetime;
                // Exact float equality holds because both passes compute the age with the same
                // expression from the same particle data.
                if (secondsAlive == youngestParticleSecondsAlive) {
                    youngestParticleIndices.Add(i);
                }
            }

            return youngestParticleIndices;
        }

        /// <summary>
        /// Chooses a slot: first the one AudioEventUtils reports as available, otherwise the oldest
        /// playing one, which is stopped immediately. If neither search yields an index, nothing
        /// plays.
        /// </summary>
        private void TryPlay(Vector3 position) {
            // Find a sound event instance that's currently stopped.
            int eventInstIndex = -1;
            for (int i = 0; i < m_sfxInsts.Length; i++) {
                if (AudioEventUtils.IsInstanceAvailableForPlaying(m_sfxInsts[i])) {
                    eventInstIndex = i;
                    break;
                }
            }

            // Stop the oldest event instance if all event instances are busy.
            if (eventInstIndex == -1) {
                eventInstIndex = AudioEventUtils.FindOldestPlayingInstanceIndex(m_sfxInsts);
                if (eventInstIndex >= 0) {
                    EventInstance oldestInst = m_sfxInsts[eventInstIndex];
                    // A failed stop only logs; the instance is still repositioned and started
                    // below.
                    FMOD.RESULT result = oldestInst.stop(STOP_MODE.IMMEDIATE);
                    if (result != FMOD.RESULT.OK) {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't stop oldest event instance in {nameof(ParticleSystemSfxBhv)}.", gameObject);
                    }
                }
            }

            // Set the event instance's position in 3D space and play it.
            if (eventInstIndex >= 0) {
                EventInstance inst = m_sfxInsts[eventInstIndex];

                FMOD.RESULT result;

                // If setting the 3D position or starting fails, a warning is logged and the method
                // returns without further steps.
                result = inst.set3DAttributes(position.To3DAttributes());
                if (result != FMOD.RESULT.OK) {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't set 3D attributes for {nameof(ParticleSystemSfxBhv)} event instance.", gameObject);
                    return;
                }

                result = inst.start();
                if (result != FMOD.RESULT.OK) {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't start {nameof(ParticleSystemSfxBhv)} event instance.", gameObject);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the current run-value parameters to each valid pool instance through
        /// AudioMgr.TrySetParams. The pairs are built once per call and shared across instances.
        /// Before the pool exists, it logs and returns.
        /// </summary>
        private void UpdateSfxParams() {
            if (m_sfxInsts == null) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"{nameof(ParticleSystemSfxBhv)} \"{gameObject.name}\" not ready to update SFX params for event \"{m_particleBirthEventRef}\".",
                    gameObject);
                return;
            }

            KeyValuePair<string, float>[] pairs = AmbienceUtils.GetRunValueParams();
            var paramData = new AudioMgr.ParamData(pairs);

            for (int i = 0; i < m_sfxInsts.Length; i++) {
                EventInstance inst = m_sfxInsts[i];
                // Slots whose allocation failed are skipped here, so they produce no parameter
                // warning.
                if (!inst.isValid()) {
                    continue;
                }

                bool result = AudioMgr.Instance.TrySetParams(inst, paramData);
                if (!result) {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't set params \"{string.Join(",", pairs)}\" on EventInstance {i} for event \"{m_particleBirthEventRef}\".",
                        gameObject);
                }
            }
        }

        private void OnParticleBorn(int index) {
            ParticleSystem.Particle particle = m_particles[index];

            TryPlay(position: particle.position);
        }

        private void LateUpdate() {
            // Outside the configured mode there is no initialization and no particle read.
            // m_shortestParticleSecondsAlive keeps its last value until the mode returns.
            bool isActive = GameModeMgr.CurrentMode == m_gameModeType.GetSelection();
            if (!isActive) {
                return;
            }

            TryInitialize();
            if (m_particles == null) {
                return;
            }

            // Assume that for most systems, particles will be born faster than a new particle will be alive for
            // more than Time.deltaTime seconds.

            int liveParticleCount = m_particleSystem.GetParticles(m_particles);
            float youngestParticleSecondsAlive = float.PositiveInfinity;
            IReadOnlyList<int> youngestParticleIndices =
                GetYoungestParticleIndices(liveParticleCount, m_particles, ref youngestParticleSecondsAlive);

            // Check if a new shortest time alive was observed this frame.
            bool isThisFrameNew = m_shortestParticleSecondsAlive > youngestParticleSecondsAlive;
            if (isThisFrameNew) {
                foreach (int index in youngestParticleIndices) {
                    OnParticleBorn(index);
                }
            }

            // Stored whether or not a birth was detected, so the comparison is only ever against
            // the previous frame. A frame with no particles stores infinity.
            m_shortestParticleSecondsAlive = youngestParticleSecondsAlive;
        }
    }

}
