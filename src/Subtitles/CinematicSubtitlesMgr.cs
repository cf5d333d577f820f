/*
 * Shows timed subtitles only while the game is in cinematic mode. Entering that mode subscribes to
 * cinematic tick and pause events. Leaving it unsubscribes, clears the display and drops the
 * cached cues. On each tick the cues for the playing video are loaded once from
 * LibraryCinematicSubtitles. The first cue whose start time falls in the tick's time window then
 * either shows its text or clears it. Both are done through SubtitlesUtils.TryUpdateDisplay, which
 * gets the director, both timelines and OnSubtitlesStopFinished as the stopped callback.
 */
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Presentation.Events;
using Assets.Code.Utils;
using Assets.Code.Video.Events;

using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Subtitles
{
	public class CinematicSubtitlesMgr :  SingletonMonoBehaviour<CinematicSubtitlesMgr>, IGameModeEnterStart, IGameModeExitComplete
	{
		[SerializeField]
		[Tooltip("Enables/disables display of on-screen text.")]
		private Canvas m_subtitlesCanvas;

		[SerializeField]
		[Tooltip("Populates on-screen text.")]
		private DataContextBhv m_dataContextBhv;

		[Header("Animation")]
		[SerializeField]
		[Tooltip("Fades the subtitles in and out.")]
		private PlayableDirector m_playableDirector;

		/// <summary>
		/// The start and stop timelines are handed together with the director to SubtitlesUtils on
		/// every display update.
		/// </summary>
		[SerializeField]
		private TimelineAsset m_subtitlesStartTimelineAsset;

		[SerializeField]
		private TimelineAsset m_subtitlesStopTimelineAsset;

		/// <summary>
		/// Cues for the cinematic now playing. This stays null until the first tick loads them and
		/// is set back to null on leaving cinematic mode, so the next cinematic loads its own list.
		/// </summary>
		private CinematicSubtitlesDefinition[] m_currentDefs;

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
			// The director holds the stop timeline before any subtitle has been shown.
			m_playableDirector.playableAsset = m_subtitlesStopTimelineAsset;
		}
		
		private void AddListeners()
		{
			EventManager.AddListener<EventCinematicTick>(HandleEventCinematicTick);
			EventManager.AddListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
		}

		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventCinematicTick>(HandleEventCinematicTick);
			EventManager.RemoveListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
		}

		//IGameModeEnterStart
		public void OnGameModeEnterStart( GameModeType enteringGameMode , bool isLoad)
		{
			// Listeners are added only for cinematic mode, and isLoad plays no part.
			if(enteringGameMode == GameModeType.CINEMATIC)
			{
				AddListeners();
			}
		}

		public void OnGameModeExitComplete( GameModeType exitingGameMode )
		{
			if(exitingGameMode == GameModeType.CINEMATIC)
			{
				RemoveListeners();
				// Any text still up is cleared before the cue list is dropped.
				SetCurrentDefinition(null);
				m_currentDefs = null;
			}
		}

		private void HandleEventCinematicTick(EventCinematicTick evt)
		{
			string cinematicName = evt.VideoName;
			// A null result is not cached, so every later tick retries the lookup. The library
			// returns null only for a null or empty name. An unknown name gives an empty array,
			// which is cached, and then no cue ever matches.
			if (m_currentDefs == null)
			{
				m_currentDefs = LibraryCinematicSubtitles.GetDefinitionsForCinematic(cinematicName);
				if (m_currentDefs == null)
				{
					Debug.LogError("Couldn't get cinematic subtitles for cinematic \"" + cinematicName + "\".", gameObject);
					return;
				}
			}

			// A tick with no cue starting in its window leaves the display as it is. A Text cue
			// therefore stays up until a later Clear or Text cue fires.
			var def = FindDefinitionInRange(evt.PreviousSeconds, evt.CurrentSeconds);
			if (def != null)
			{
				switch (def.SubtitlesType)
				{
					case CinematicSubtitlesType.Text:
						SetCurrentDefinition(def);
						break;
					case CinematicSubtitlesType.Clear:
						SetCurrentDefinition(null);
						break;
					default:
						Debug.LogError($"Unrecognized {nameof(CinematicSubtitlesType)} \"{def.SubtitlesType}\".", gameObject);
						break;
				}
			}
		}

		private void HandleEventGamePauseChanged(EventGamePauseChanged evt)
		{
			SubtitlesUtils.SetCanvasVisibilityForPauseMenu(m_subtitlesCanvas, evt.m_isPaused);
		}

		/// <summary>
		/// Only the first match in array order is returned. If two cues start inside one window,
		/// the later one is skipped.
		/// </summary>
		private CinematicSubtitlesDefinition FindDefinitionInRange(float startTime, float endTime)
		{
			foreach (var def in m_currentDefs)
			{
				// The window is half-open: [startTime, endTime). For example, ticks 1.9→2.0 and
				// then 2.0→2.1 fire a cue at 2.0 only on the second tick. If startTime is not
				// below endTime, nothing matches.
				if (def.m_startTime >= startTime && def.m_startTime < endTime)
				{
					return def;
				}
			}

			return null;
		}



		/// <summary>
		/// Stopped handler for the director. It hides the canvas and empties the bound
		/// "subtitles_text" value. It then unsubscribes itself, so each subscription runs it once.
		/// </summary>
		private void OnSubtitlesStopFinished(PlayableDirector playableDirector)
		{
			m_subtitlesCanvas.enabled = false;
			m_dataContextBhv.SetStringValue("subtitles_text", string.Empty);
			playableDirector.stopped -= OnSubtitlesStopFinished;
		}

		/// <summary>
		/// A null definition means hide: the populated flag is false and the key is null. Otherwise
		/// the cue's key is passed on to be shown.
		/// </summary>
		private void SetCurrentDefinition(CinematicSubtitlesDefinition def)
		{
			bool subtitlesTextIsPopulated;
			string locKey;
			if (def != null)
			{
				subtitlesTextIsPopulated = true;
				locKey = def.m_locKey;
			}
			else
			{
				subtitlesTextIsPopulated = false;
				locKey = null;
			}

			SubtitlesUtils.TryUpdateDisplay(
				subtitlesTextIsPopulated, locKey, 
				m_playableDirector, 
				m_subtitlesStartTimelineAsset, m_subtitlesStopTimelineAsset, 
				m_subtitlesCanvas, 
				m_dataContextBhv,
				OnSubtitlesStopFinished
			);
		}


	}
}
