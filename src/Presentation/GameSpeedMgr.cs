/*
 * Controls the global Time.timeScale by stepping an index through a serialized table of scales
 * when increase or decrease speed events arrive. Pausing switches to the scale at the pause index
 * without touching the stepped index, so unpausing returns to the last chosen speed. Awake sets
 * the index to its default, Start subscribes to the speed events and applies the current scale,
 * and OnDestroy unsubscribes. Every frame the unscaled time is pushed to shaders as a global
 * float, so shader effects can keep animating even while the time scale is 0.
 */
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Presentation.Events;

namespace Assets.Code.Presentation
{
    public class GameSpeedMgr : SingletonMonoBehaviour<GameSpeedMgr>
    {
        [SerializeField]
        [Tooltip("Time scales used by gameplay, pausing, and cheats.")]
        float[] m_timeScales = new float[] { 0f, 0.5f, 1f, 2f, 3f, 4f };

        [SerializeField]
        [Tooltip("Index of time scale for regular gameplay (ideally time scale = 1).")]
        int m_defaultTimeScaleIndex = 2;

        [SerializeField]
        [Tooltip("Index of time scale when gameplay is paused (ideally time scale = 0).")]
        int m_pauseMenuTimeScaleIndex = 0;

        /// <summary>
        /// The shader property ID is looked up once for the class, so Update avoids a string lookup
        /// every frame.
        /// </summary>
        static readonly int s_UnscaledTimePropertyID = Shader.PropertyToID("_UnscaledTime");
        int m_timeScaleIndex;

        protected override void Awake()
        {
            base.Awake();
            // The index is set in Awake so that it is ready when Start applies it; the serialized
            // default must be a valid index into m_timeScales.
            m_timeScaleIndex = m_defaultTimeScaleIndex;
        }

        protected override void Start()
        {
            base.Start();
            AddListeners();
            // Start applies the scale itself instead of waiting for the first event, so the
            // default speed is in force from the first frame.
            SetTimeScale(m_timeScales[m_timeScaleIndex]);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RemoveListeners();
        }

        void AddListeners()
        {
            EventManager.AddListener<EventIncreaseGameSpeed>(HandleEventIncreaseSpeed, false, -1000);
            EventManager.AddListener<EventDecreaseGameSpeed>(HandleEventDecreaseSpeed, false, -1000);
        }

        void RemoveListeners()
        {
            EventManager.RemoveListener<EventIncreaseGameSpeed>(HandleEventIncreaseSpeed);
            EventManager.RemoveListener<EventDecreaseGameSpeed>(HandleEventDecreaseSpeed);
        }

        void HandleEventIncreaseSpeed(EventIncreaseGameSpeed evt)
        {
            // The index is clamped to the last entry. With the default table, index 2 (1x) steps
            // to index 3 (2x), while index 5 (4x) stays at 5.
            m_timeScaleIndex = Mathf.Min(m_timeScales.Length - 1, m_timeScaleIndex + 1);
            SetTimeScale(m_timeScales[m_timeScaleIndex]);
            Debug.Log($"{nameof(GameSpeedMgr)}: increasing time scale to {Time.timeScale} (index {m_timeScaleIndex}/{m_timeScales.Length - 1}).");
        }

        void HandleEventDecreaseSpeed(EventDecreaseGameSpeed evt)
        {
            // The index is clamped at 0. With the default table, index 0 holds a scale of 0, so
            // enough decreases freeze time.
            m_timeScaleIndex = Mathf.Max(0, m_timeScaleIndex - 1);
            SetTimeScale(m_timeScales[m_timeScaleIndex]);
            Debug.Log($"{nameof(GameSpeedMgr)}: decreasing time scale to {Time.timeScale} (index {m_timeScaleIndex}/{m_timeScales.Length - 1}).");
        }

        /// <summary>
        /// Pausing only changes Time.timeScale and leaves m_timeScaleIndex alone, so the unpause
        /// branch restores the speed that was last stepped to. The pause event is raised on every
        /// call, even when the scale does not change.
        /// </summary>
        public void SetPauseActive(bool active)
        {
            if (active)
            {
                SetTimeScale(m_timeScales[m_pauseMenuTimeScaleIndex]);
                Debug.Log($"{nameof(GameSpeedMgr)}: pausing game, setting time scale to {Time.timeScale}.", gameObject);
            }
            else
            {
                SetTimeScale(m_timeScales[m_timeScaleIndex]);
                Debug.Log($"{nameof(GameSpeedMgr)}: unpausing game, setting time scale to {Time.timeScale}.", gameObject);
            }

            EventGamePauseChanged.Trigger(active);
        }

        void SetTimeScale(float timeScale)
        {
            // The value is written only when it differs exactly from the current one.
            if(!Time.timeScale.Equals(timeScale))
            {
                Time.timeScale = timeScale;
            }
        }

        void Update()
        {
            // Unscaled time keeps advancing while timeScale is 0, which is why it is used here.
            Shader.SetGlobalFloat(s_UnscaledTimePropertyID, Time.unscaledTime);
        }
    }
}
