using UnityEngine;
using UnityEngine.Video;
using FMODUnity;
using FMOD.Studio;


namespace Assets.Code.Audio.Video
{

	/// <summary>
	/// Drives one sound event so its timeline follows the VideoPlayer clock on the same object.
	/// </summary>
	[RequireComponent (typeof(VideoPlayer))]
	public class VideoPlayerAudioBhv : MonoBehaviour
	{


		[SerializeField]
		private EventReference m_eventRef;

		private 
		VideoPlayer
		m_videoPlayer;


		private bool m_isPlaying;

		private bool m_isPaused;

		/// <summary>
		/// Allowed gap between audio and video time before correcting; compared against
		/// milliseconds.
		/// </summary>
		const float MAX_AUDIO_DRIFT_IN_MSECS = 50f;

		private FMOD.Studio.EventInstance m_eventInstance;

		private void Start()
		{
			//Initialize the video player and also the Event instance
			m_videoPlayer = GetComponent<VideoPlayer>();
			m_eventInstance = RuntimeManager.CreateInstance( m_eventRef );

		}

		private void OnDestroy()
		{
			m_eventInstance.stop(STOP_MODE.IMMEDIATE);
			m_eventInstance.release();
		}


		private void Update()
		{
			// If we are playing...
			if(m_videoPlayer.isPlaying)
			{
				// Step 1: See what the media time is.
				Debug.Log(string.Format("VIDEO PLAYER TIME IS {0}", m_videoPlayer.time));
				// Video time in seconds to whole milliseconds, truncated; 2.3456 s gives 2345.
				int movieTimeInMsecs = ((((int)(m_videoPlayer.time*1000.0f))));

				// Step 2: Start the audio track at the appropriate time (after seeking video, for invstance).
				if( m_isPlaying == false )
				{
					// Seek audio to same time as video, and start
					// Do this even if we're seeking (i.e. paused) because we don't want to clip the audio when starting a seek
					m_eventInstance.setTimelinePosition(movieTimeInMsecs);
					// The event starts here and the next frame begins drift checks; the early
					// return skips them this frame.
					m_eventInstance.start();
					m_isPlaying = true;
					return;
				}

				// Step 3: Check to see if the audio is too far ahead or behind the video, and seek accordingly.
				// Both pause and also seek the audio if this happens. When the video is paused, wait until it's caught up to resume audio.
				if( m_isPaused )
				{
					// If video player has resumed playing because we are buffered...
					int currentEventPosition;
					m_eventInstance.getTimelinePosition(out currentEventPosition);
					// Audio stays paused until the video reaches the position where audio was
					// held.
					if ( movieTimeInMsecs >= currentEventPosition )
					{
						m_eventInstance.setPaused(false);
						m_isPaused = false;
					}
				}
				else // not paused
				{
					int currentEventPosition;
					m_eventInstance.getTimelinePosition(out currentEventPosition);
					// If we're way ahead of the video playback...
					if( currentEventPosition > (movieTimeInMsecs + MAX_AUDIO_DRIFT_IN_MSECS) )
					{
						// Pause audio and wait for the video to catch up to resume
						m_eventInstance.setPaused(true);
						m_isPaused = true;
					}
					else
					{
						// Or, if we're behind...
						if( currentEventPosition < (movieTimeInMsecs - MAX_AUDIO_DRIFT_IN_MSECS) )
						{
							// ...seek audio to the current time to try to bring it back in time. We don't pause in this case because it can lead to runaway delay
							m_eventInstance.setTimelinePosition( movieTimeInMsecs );
						}
					}
				}
			}
			// If we aren't playing...
			else
			{
				// If were either playing normally or buffering, stop the audio, setting internal vars to unpaused
				// and not playing, so that when the video resumes it'll seek to the correct point and start again.
				if( m_isPlaying || m_isPaused )
				{
					m_eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
					m_isPaused = false;
					m_isPlaying = false;
				}
			}
		}
	}
}
