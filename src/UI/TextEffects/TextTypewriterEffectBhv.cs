/*
 * Reveals a TMP_Text label character by character over m_RevealTime seconds, either advanced by
 * Update each frame or driven by a Timeline control track through the ITimeControl calls. Each
 * time change goes through Refresh, which sets maxVisibleCharacters from the elapsed fraction and
 * starts or stops a looping FMOD sound while the reveal is partway through. The sound instance is
 * allocated lazily from the AudioMgr singleton, attached to this transform, reused across reveals,
 * and released only when the component is destroyed.
 */
using FMOD.Studio;
using FMODUnity;
using RedExternal;
using TMPro;
using UnityEngine;
using UnityEngine.Timeline;

using AudioPathsBhv = Assets.Code.Audio.AudioPathsBhv;
using AudioValidationUtils = Assets.Code.Audio.AudioValidationUtils;
using BarkDisplayType = Assets.Code.Bark.BarkDisplayType;
using BarkInstanceBhv = Assets.Code.Bark.BarkInstanceBhv;
using AudioMgr = Assets.Code.Audio.AudioMgr;
using EventReference = FMODUnity.EventReference;
using SingletonMonoBehaviour = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Audio.AudioMgr>;
using TextBasedEditorPrefsBaseType = Assets.Code.Utils.TextBasedEditorPrefsBaseType;
using AudioEventUtils = Assets.Code.Audio.AudioEventUtils;

namespace Assets.Code.UI.TextEffects
{
    [AddComponentMenu("Northwind Games/UI/Text Typewriter Effect")]
    [RequireComponent(typeof(TMP_Text))]
    public class TextTypewriterEffectBhv : MonoBehaviour, ITimeControl
    {
        [SerializeField]
        [Tooltip("The duration for how long it takes to fully reveal the text")]
        private float m_RevealTime = 1.0f;

        [SerializeField]
        [Tooltip("Whether the typewriter effect has the text loop SFX played with it.")]
        private bool m_HasSfx = true;

        [SerializeField]
        private bool m_RefreshOnUpdate = true;

        [SerializeField]
        [Tooltip("For use cases where the text box is enabled but not revealed until hovered (i.e. with story choice barks).")]
        private bool m_StartAtEnd;

        /// <summary>
        /// Elapsed reveal time in seconds. It is not clamped, so Update keeps increasing it after
        /// the reveal finishes, and Refresh caps the fraction at 1.
        /// </summary>
        private float            m_CurrentTime          = 0.0f;
        private TMP_Text         m_TextBhv              = null;
        private bool             m_ControlledByTimeline = false;
        private EventInstance    m_AudioInst            = default;

        /// <summary>
        /// Picks the quest-positive loop when an ancestor BarkInstanceBhv, inactive ones included,
        /// has that display type, and the default text loop otherwise. TryAllocateSfx returns early
        /// once an instance exists, so the instance keeps the event chosen at its first allocation.
        /// </summary>
        private EventReference SfxEventRef
        {
          get
          {
            EventReference p_ref = AudioPathsBhv.TextLoop;
            BarkInstanceBhv l_barkInstance = GetComponentInParent<BarkInstanceBhv>(true);
            if (l_barkInstance != null && l_barkInstance.DisplayType == BarkDisplayType.QUEST_POSITIVE) p_ref = AudioPathsBhv.TextLoopQuestPositive;
            return p_ref;
          }
        }

        public void SetTime(double time)
        {
            m_CurrentTime = (float) time;
            Refresh(m_CurrentTime);
        }
        public void SetToStart()
        {
            m_CurrentTime = 0;
            Refresh(m_CurrentTime);
        }
        public void SetToEnd()
        {
            m_CurrentTime = m_RevealTime;
            Refresh(m_CurrentTime);
        }
        /// <summary>
        /// Marks the component as timeline-driven so Update stops advancing time; OnDisable clears
        /// the flag.
        /// </summary>
        public void OnControlTimeStart()
        {
            Init();
            m_ControlledByTimeline = true;
        }
        public void OnControlTimeStop()
        {
            Refresh(m_CurrentTime);
        }

        /// <summary>
        /// Only the self-updating mode resets here. The text is hidden at once, and with
        /// m_StartAtEnd the time starts at m_RevealTime, so the first Update shows the full text
        /// and, with the fraction at 1, keeps the sound stopped.
        /// </summary>
        private void OnEnable()
        {
            Init();
            if (m_RefreshOnUpdate)
            {
                m_TextBhv.maxVisibleCharacters = 0;
                if (m_StartAtEnd)
                {
                    m_CurrentTime = m_RevealTime;
                }
                else
                {
                    m_CurrentTime = 0;
                }
            }
        }

        private void OnDisable()
        {
            TryStopSfx();
            m_ControlledByTimeline = false;
        }

        /// <summary>
        /// The instance is detached first and released through AudioMgr only if that singleton
        /// still exists; the handle is cleared either way.
        /// </summary>
        private void OnDestroy()
        {
            if (m_AudioInst.isValid())
            {
                RuntimeManager.DetachInstanceFromGameObject(m_AudioInst);
                if (SingletonMonoBehaviour.HasInstance() && !SingletonMonoBehaviour.Instance.Release(m_AudioInst))
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, string.Format("Couldn't release {0} audio instance \"{1}\".", nameof (TextTypewriterEffectBhv), SfxEventRef), gameObject);
                m_AudioInst = default;
            }
        }

        private void Update()
        {
            if (!m_RefreshOnUpdate || m_ControlledByTimeline)
                return;
            m_CurrentTime += Time.deltaTime;
            Refresh(m_CurrentTime);
        }

        public void Init()
        {
            if (m_TextBhv == null)
            {
                m_TextBhv = GetComponent<TMP_Text>();
            }
        }

        private void Refresh(float time)
        {
            if (m_TextBhv == null)
                return;
            // With m_RevealTime 2, time 0.5 and a 10-character text, f is 0.25 and floor(2.5)
            // gives 2 visible characters. The sound plays because f is strictly between 0 and 1,
            // and it stops at f 0 or once f reaches 1.
            float f = Mathf.Min(1.0f, time / m_RevealTime);
            m_TextBhv.maxVisibleCharacters = Mathf.FloorToInt(m_TextBhv.text.Length * f);
            if (f > 0.0 && f < 1.0)
                TryPlaySfx();
            else
                TryStopSfx();
        }

        /// <summary>
        /// Allocates at most once; a failed allocation is logged and left unattached.
        /// </summary>
        private void TryAllocateSfx(EventReference eventRef)
        {
            if (eventRef.IsNull || m_AudioInst.isValid())
                return;
            m_AudioInst = SingletonMonoBehaviour.Instance.Allocate(eventRef);
            string p_error;
            if (!AudioValidationUtils.ValidateEventInstance(m_AudioInst, out p_error))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, string.Format("Couldn't allocate {0} audio instance with event \"{1}\" ({2}).", nameof (TextTypewriterEffectBhv), eventRef, p_error), gameObject);
            }
            else
            {
                RuntimeManager.AttachInstanceToGameObject(m_AudioInst, transform);
            }
        }

        /// <summary>
        /// Skipped outside play mode, when m_HasSfx is off, or while the object is inactive in the
        /// hierarchy.
        /// </summary>
        private void TryPlaySfx()
        {
            if (!Application.isPlaying || !m_HasSfx || !gameObject.activeInHierarchy)
                return;
            EventReference eventRef = SfxEventRef;
            TryAllocateSfx(eventRef);
            string p_error;
            if (!AudioValidationUtils.ValidateEventInstance(m_AudioInst, out p_error))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, string.Format("Can't play invalid {0} audio instance \"{1}\" ({2}).", nameof (TextTypewriterEffectBhv), eventRef, p_error), gameObject);
            }
            else
            {
                // Refresh calls this every frame mid-reveal, so an instance that is already
                // playing is left alone instead of being restarted.
                if (AudioEventUtils.IsInstancePlaying(m_AudioInst))
                    return;
                FMOD.RESULT res = m_AudioInst.start();
                if (res == FMOD.RESULT.OK)
                    return;
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, string.Format("Couldn't play {0} audio instance \"{1}\" ({2}).", nameof (TextTypewriterEffectBhv), eventRef, res), gameObject);
            }
        }

        /// <summary>
        /// Stops immediately but keeps the instance allocated so the next reveal can reuse it;
        /// OnDestroy does the release.
        /// </summary>
        private void TryStopSfx()
        {
            if (!Application.isPlaying || !m_AudioInst.isValid())
                return;
            FMOD.RESULT res = m_AudioInst.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            if (res == FMOD.RESULT.OK)
                return;
            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, string.Format("Couldn't stop {0} audio instance \"{1}\" ({2}).", nameof (TextTypewriterEffectBhv), SfxEventRef, res), gameObject);
        }
    }
}
