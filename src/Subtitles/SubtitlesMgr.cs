/*
 * Shows subtitle text on a canvas in response to subtitle state events, fading it in and out with
 * two timeline assets played on one director. Game mode entry, combat results and the story,
 * node-entry and relationship-onset screens only record which transform the text should sit under.
 * The actual re-parenting happens when the next active subtitle event arrives. Pause changes
 * toggle the canvas through SubtitlesUtils.
 */
using Assets.Code.Combat.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Presentation.Events;
using Assets.Code.Subtitles.Events;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Subtitles
{
    public class SubtitlesMgr : SingletonMonoBehaviour<SubtitlesMgr>, IGameModeEnterStart
    {
        [SerializeField]
        [Tooltip("Enables/disables display of on-screen text.")]
        private Canvas m_subtitlesCanvas;

        [SerializeField]
        [Tooltip("Populates on-screen text.")]
        private DataContextBhv m_dataContextBhv;

        [Header( "Animation" )]

        [SerializeField]
        [Tooltip("Fades the subtitles in and out.")]
        private PlayableDirector m_playableDirector;

        [SerializeField]
        private TimelineAsset m_subtitlesStartTimelineAsset = null;

        [SerializeField]
        private TimelineAsset m_subtitlesStopTimelineAsset = null;

        [Header("Positioning")]

        [SerializeField]
        [Tooltip("The root of the subtitles text gameobjects; re-parented depending on the game mode.")]
        private RectTransform m_subtitlesTransform;

        [SerializeField]
        [Tooltip("Default position of subtitles.")]
        private RectTransform m_defaultTransform;

        /// <summary>
        /// Serialized pair that maps a selected game mode to the transform subtitles use in that
        /// mode.
        /// </summary>
        [Serializable]
        public class GameModeTransformOverride
        {
            public SelectionGameModeType m_gameModeType;
            public RectTransform m_transform;
        }

        [SerializeField]
        [Tooltip("Overrides default position of subtitles for various game modes.")]
        private GameModeTransformOverride[] m_gameModeTransformOverrides;

        [SerializeField]
        [Tooltip("Overrides default position of subtitles for story screen.")]
        private RectTransform m_storyTransform;

        [SerializeField]
        private RectTransform m_upperTransform;

        /// <summary>
        /// Target parent recorded by the mode and screen hooks; HandleEventSubtitleStateChanged
        /// applies it later.
        /// </summary>
        private Transform m_currentSubtitleParent;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Starting with the stop timeline assigned also makes the director look already stopped,
        /// so TryUpdateDisplay's state check ignores an inactive event that arrives before any
        /// start.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            AddListeners();

            // Prevents unwanted performance hit when timeline PlayableDirector
            // with auto play mode is started for the first time at uncontrolled
            // time - e.g. when player triggers story event by advancing scene.
            m_playableDirector.playableAsset = m_subtitlesStopTimelineAsset;
        }

        protected override void OnDestroy()
        {
            RemoveListeners();

            base.OnDestroy();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventCombatResultsStateChanged>(HandleEventCombatResultsStateChanged, false, -1000);
            EventManager.AddListener<EventGamePauseChanged>(HandleEventGamePauseChanged, false, -1000);
            EventManager.AddListener<EventSubtitleStateChanged>(HandleEventSubtitleStateChanged, false, -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventCombatResultsStateChanged>(HandleEventCombatResultsStateChanged);
            EventManager.RemoveListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
            EventManager.RemoveListener<EventSubtitleStateChanged>(HandleEventSubtitleStateChanged);
        }

        /// <summary>
        /// Only records the mode's transform; subtitles already on screen stay where they are until
        /// the next active event.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            RectTransform rectTransform = GetGameModeTransform(enteringGameMode);

            m_currentSubtitleParent = rectTransform;
        }

        private void HandleEventCombatResultsStateChanged(EventCombatResultsStateChanged obj)
        {
            if (obj.m_state == EventCombatResultsStateChanged.State.Enter)
            {
                // Combat results always use the default position, whatever overrides exist for the
                // current mode.
                m_currentSubtitleParent = m_defaultTransform;
            }
        }

        private void HandleEventGamePauseChanged(EventGamePauseChanged evt)
        {
            SubtitlesUtils.SetCanvasVisibilityForPauseMenu(m_subtitlesCanvas, evt.m_isPaused);
        }

        private void HandleEventSubtitleStateChanged(EventSubtitleStateChanged evt)
        {
            // Ex: Switching out of combat while subtitles are playing
            if (evt.m_isActive && m_currentSubtitleParent != m_subtitlesTransform.parent)
            {
                // Re-parents only on active events and only when the parent differs. With
                // worldPositionStays false, the local layout is kept relative to the new parent,
                // e.g. when leaving combat mid-line.
                m_subtitlesTransform.SetParent(m_currentSubtitleParent, false);
            }

            // Called for both active and inactive events; the utility decides whether to replay a
            // timeline or only refresh the text.
            SubtitlesUtils.TryUpdateDisplay(
                evt.m_isActive, evt.m_locKey, m_playableDirector, m_subtitlesStartTimelineAsset, m_subtitlesStopTimelineAsset, m_subtitlesCanvas, m_dataContextBhv,
                OnSubtitlesStopFinished);
        }

        /// <summary>
        /// Subscribed to the director's stopped event when a fade-out starts. It hides the canvas,
        /// clears the text and unsubscribes itself, so it runs once per stop.
        /// </summary>
        private void OnSubtitlesStopFinished(PlayableDirector playableDirector)
        {
            m_subtitlesCanvas.enabled = false;
            m_dataContextBhv.SetStringValue(SubtitlesUtils.DATA_CONTEXT_KEY_SUBTITLES_TEXT, string.Empty);

            playableDirector.stopped -= OnSubtitlesStopFinished;
        }

        private RectTransform GetGameModeTransform(GameModeType gameModeType)
        {
            // The first override whose selected mode matches wins; if none matches, the default
            // transform is used.
            int index = Array.FindIndex(m_gameModeTransformOverrides, (def) => def.m_gameModeType.GetSelection() == gameModeType);
            if (index >= 0)
            {
                return m_gameModeTransformOverrides[index].m_transform;
            }

            return m_defaultTransform;
        }

        public void OnStoryScreenStart()
        {
            m_currentSubtitleParent = m_storyTransform;
        }

        /// <summary>
        /// Closing the story screen returns to the driving mode's position, not to whatever mode
        /// was current before.
        /// </summary>
        public void OnStoryScreenClose()
        {
            RectTransform rectTransform = GetGameModeTransform(GameModeType.DRIVING);

            m_currentSubtitleParent = rectTransform;
        }

        public void OnEnterNodeScreenStart()
        {
            m_currentSubtitleParent = m_upperTransform;
        }

        /// <summary>
        /// Same as closing the story screen: the driving mode's position is restored.
        /// </summary>
        public void OnEnterNodeScreenClose()
        {
            RectTransform rectTransform = GetGameModeTransform(GameModeType.DRIVING);

            m_currentSubtitleParent = rectTransform;
        }

        public void OnRelationshipOnsetStart()
        {
            m_currentSubtitleParent = m_upperTransform;
        }

        public void OnRelationshipOnsetClose()
        {
            // Relationship onset instead returns to the position of the mode that is currently
            // active.
            RectTransform rectTransform = GetGameModeTransform(GameModeMgr.CurrentMode);

            m_currentSubtitleParent = rectTransform;
        }
    }
}
