/*
 * Plays an FMOD hover event for the stagecoach torch tooltip whenever the component is enabled. On
 * disable, or on any game-mode exit, it stops that event with a fade-out and plays a one-shot
 * close event at this transform. The hover instance is allocated lazily through AudioMgr and kept
 * for reuse across enable cycles. If allocation fails, Play logs a warning and does nothing.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Sfx
{
    /// <summary>
    /// Plays tooltip open and close audio events for torch interactions.
    /// </summary>
    public class TorchTooltipSfxBhv : MonoBehaviour, IGameModeExitComplete
    {
        [SerializeField, Tooltip("Played when the stagecoach torch is hovered.")]
        private EventReference m_onEventRef;
        [SerializeField, Tooltip("Played when the stagecoach torch is no longer hovered.")]
        private EventReference m_offEventRef;

        /// <summary>
        /// Holds the hover instance between enable cycles; it is invalid until TryAllocate
        /// succeeds.
        /// </summary>
        private FMOD.Studio.EventInstance m_onInst;

        private void Awake()
        {
        }

        private void OnEnable()
        {
            Play();
        }

        private void OnDisable()
        {
            Stop();
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            Stop();
        }

        private bool TryAllocate()
        {
            if (!AudioMgr.HasInstance())
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Missing AudioMgr for TorchTooltipSfxBhv allocate.", gameObject);
                return false;
            }

            // An instance that is already valid is reused instead of being allocated again, so
            // repeated enables share one instance.
            if (!m_onInst.isValid())
            {
                m_onInst = AudioMgr.Instance.Allocate(m_onEventRef);
                if (!m_onInst.isValid())
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        "Couldn't allocate TorchTooltipSfxBhv event instance.", gameObject);
                    return false;
                }
            }

            return true;
        }

        private void Play()
        {
            if (!TryAllocate())
            {
                return;
            }

            FMOD.RESULT fmodResult = m_onInst.start();
            if (fmodResult != FMOD.RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't play {nameof(TorchTooltipSfxBhv)} hover event instance ({fmodResult}).",
                    gameObject);
                return;
            }
        }

        private void Stop()
        {
            // The close event plays only when the hover instance reports as playing, so stopping
            // an instance that never started stays silent.
            if (AudioEventUtils.IsInstancePlaying(m_onInst))
            {
                FMOD.RESULT fmodResult = m_onInst.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                if (fmodResult != FMOD.RESULT.OK)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't stop {nameof(TorchTooltipSfxBhv)} hover event instance ({fmodResult}).",
                        gameObject);
                }

                // The close event still plays even if stopping the hover instance returned an
                // error.
                AudioMgr.Instance.Play(m_offEventRef, transform);
            }
        }
    }
}
