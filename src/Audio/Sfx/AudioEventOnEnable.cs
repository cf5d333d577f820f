/*
 * Plays an FMOD event either when OnScenesLoadedStart is called or each time the component is
 * enabled, depending on m_startType. Both paths go through Play, which skips a null reference,
 * waits out the selected spam delay measured from the last unscaled play time, and sets m_played
 * only when a sound actually starts.
 */
using Assets.Code.Loading;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Sfx
{
    public class AudioEventOnEnable : MonoBehaviour, IScenesLoadedStart
    {

        public EventReference EventRef => m_eventRef;



        [SerializeField]
        private EventReference m_eventRef;

        [SerializeField]
        private StartType m_startType;

        [SerializeField]
        [Conditional(nameof(m_startType), ComparisonType.EQUALS, StartType.OnEnable, DisablingType.DONT_DRAW, false, null)]
        [Tooltip("Should this be able to play again (checked) or only once (unchecked)?")]
        private bool m_disableAfterEnable;

        /// <summary>
        /// The delay level checked against m_prevPlayTime before each play.
        /// </summary>
        [SerializeField] private SelectionAudioSpamDelayType m_spamDelayType = AudioSpamDelayType.NONE;



        private bool m_played;

        private float m_prevPlayTime;



        private enum StartType
        {
            OnStart,
            OnEnable,
        }



        public void Awake()
        {
            m_played = false;
            m_prevPlayTime = 0.0f;
        }



        public void OnScenesLoadedStart()
        {
            bool onStart = m_startType == StartType.OnStart;
            if (onStart)
            {
                // In OnStart mode m_played is never cleared, so this can play later only if an
                // earlier Play was blocked by a null reference or the spam delay.
                bool canPlay = !m_played;
                if (canPlay)
                {
                    Play();
                }
            }
        }

        private void OnEnable()
        {
            bool onEnable = m_startType == StartType.OnEnable;
            if (onEnable)
            {
                bool canPlay = !m_played;
                if (canPlay)
                {
                    Play();

                    // Disabling right after playing triggers OnDisable, which clears m_played, so
                    // the next enable plays again; without the flag m_played stays set and the
                    // event plays only once.
                    if (m_disableAfterEnable)
                    {
                        enabled = false;
                    }
                }
            }
        }

        private void OnDisable()
        {
            bool onEnable = m_startType == StartType.OnEnable;
            if (onEnable)
            {
                if (m_disableAfterEnable)
                {
                    m_played = false;
                }
            }
        }

        private void Play()
        {
            bool isValid = !m_eventRef.IsNull;
            if (isValid)
            {
                // m_prevPlayTime is 0 after Awake, so the first play is measured against time
                // zero.
                bool canPlay = AudioEventUtils.IsSpamDelayDone(m_spamDelayType.GetSelection(), m_prevPlayTime);
                if (canPlay)
                {
                    m_prevPlayTime = Time.unscaledTime;

                    AudioMgr.Instance.Play(m_eventRef);
                    m_played = true;
                }
            }
        }
        
    }
}
