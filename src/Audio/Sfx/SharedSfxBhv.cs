/*
 * Plays one FMOD event from a pool of instances owned by this component, so repeated Play calls
 * can overlap up to the pool size. After that, start is called again on an already playing
 * instance. The pool is allocated from AudioMgr on the first Play, not in Awake; Awake only clears
 * the initialized flag.
 */
using Assets.Code.Utils;
using FMOD.Studio;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

    /// <summary>A sound effect that's played from a shared pool of FMOD event instances.</summary>
    public class SharedSfxBhv : MonoBehaviour {
        [SerializeField]
        [Tooltip("The most instances that can be playing concurrently.")]
        [Range(1, 16)]
        private int m_maxInsts = 1;

        [SerializeField]
        private EventReference m_eventRef = default;

        public EventReference EventRef => m_eventRef;

        private EventInstance[] m_insts = null;

        private bool m_isInitialized = false;

        private void Awake() {
            m_isInitialized = false;
        }

        private void Initialize() {
            // The flag is set before allocation, so Initialize runs only once per component even
            // if some allocations fail.
            m_isInitialized = true;
            m_insts = new EventInstance[m_maxInsts];
            for (int i = 0; i < m_insts.Length; i++) {
                m_insts[i] = AudioMgr.Instance.Allocate(m_eventRef);
            }
        }

        private EventInstance GetAvailableEventInstance() {
            // Prefers an idle instance; otherwise picks the oldest playing instance to restart.
            for (int i = 0; i < m_insts.Length; i++) {
                // Only a successful state query reporting STOPPED counts as idle. An instance
                // whose query fails is passed over.
                if (m_insts[i].getPlaybackState(out PLAYBACK_STATE state) == FMOD.RESULT.OK
                    && state == PLAYBACK_STATE.STOPPED) {
                    return m_insts[i];
                }
            }

            int eventInstIndex = AudioEventUtils.FindOldestPlayingInstanceIndex(m_insts);
            if (eventInstIndex >= 0) {
                return m_insts[eventInstIndex];
            }

            // When no instance is stopped and AudioEventUtils returns a negative index, slot 0 is
            // used.
            return m_insts[0];
        }

        public void Play() {
            if (!m_isInitialized) {
                Initialize();
            }

            EventInstance inst = GetAvailableEventInstance();
            FMOD.RESULT result = inst.start();
            if (result != FMOD.RESULT.OK) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't play {nameof(SharedSfxBhv)} event instance \"{m_eventRef}\".", gameObject);
            }
        }
    }

}
