/*
 * Routes a VideoPlayer's decoded audio into an FMOD user stream instead of Unity's audio output.
 * Start switches the player to API-only audio and prepares it, and OnVideoPrepared hooks the
 * sample provider and starts playback. SampleFramesAvailable appends each batch of interleaved
 * samples to a static buffer and, on its first call, creates and plays a looping stream. That
 * stream pulls from the buffer through PCMRead. The buffer, its size and its play index are static
 * and shared by every instance, and the lock guards them between the two callbacks.
 */
using Assets.Code.Utils;
using FMOD;
using RedExternal;
using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Experimental.Audio;
using UnityEngine.Experimental.Video;
using UnityEngine.Video;

namespace Assets.Code.Audio.Video
{
	/// <summary>
	/// Sample reader that uses audio sample frames
	/// available in the VideoPlayer as a way to stream in video with arbitrary audio.
	/// </summary>
	[RequireComponent(typeof(VideoPlayer))]
	public class VideoPlayerAudioSampleBhv : MonoBehaviour
	{
		private const int HOLDING_BUFFER_SIZE = 100000;

		private FMOD.Sound m_sound;

		/// <summary>
		/// Grows on demand from its initial two floats; the live samples lie between
		/// m_currentPlayIndex and m_sampleArraySize.
		/// </summary>
		private static float[] m_sampleAsFloatArray = new float[2];

		private static int m_sampleArraySize = 0;
		private static int m_currentPlayIndex = 0;
		private static readonly object m_sampleLock = new object();

		private VideoPlayer m_videoPlayer;

		private AudioSampleProvider m_sampleProvider;

		private bool m_soundStarted = false;

        private static NativeArray<float> m_lastSampleArray;

		private void Start()
		{
			//Initialize the video player and also the Event instance
			m_videoPlayer = GetComponent<VideoPlayer>();

			if (m_videoPlayer == null )
			{
				UnityEngine.Debug.LogError("Missing VideoPlayer on VideoPlayerAudioSampleBhv.", gameObject);
			}

            // APIOnly keeps the video's audio out of Unity's output so it can be read through an
            // AudioSampleProvider.
            m_videoPlayer.audioOutputMode = VideoAudioOutputMode.APIOnly;
			m_videoPlayer.prepareCompleted += OnVideoPrepared;
			m_videoPlayer.Prepare();
            
		}

		private void OnDestroy()
		{
			if (m_videoPlayer != null)
			{
				m_videoPlayer.prepareCompleted -= OnVideoPrepared;
			}
			if (m_sampleProvider != null)
			{
				m_sampleProvider.sampleFramesAvailable -= SampleFramesAvailable;
			}
			if (m_soundStarted)
			{
				m_sound.release();
				m_soundStarted = false;
			}
		}

		private void OnVideoPrepared(VideoPlayer vp)
		{
			m_sampleProvider = vp.GetAudioSampleProvider(0);
			m_sampleProvider.sampleFramesAvailable += SampleFramesAvailable;
			m_sampleProvider.enableSampleFramesAvailableEvents = true;
			// Makes the provider raise sampleFramesAvailable once fewer than a quarter of its
			// queue frames are free; for example, a 4096-frame queue gives a threshold of 1024.
			m_sampleProvider.freeSampleFrameCountLowThreshold = m_sampleProvider.maxSampleFrameCount / 4;
			vp.Play();
		}

		private void SampleFramesAvailable(AudioSampleProvider provider, uint sampleFrameCount)
		{
			RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"{nameof(SampleFramesAvailable)}() called with {sampleFrameCount} samples.", gameObject);

			// Frames are interleaved, so the float count is frames times channels; 1024 stereo
			// frames need 2048 floats.
			int totalChannellen = (int)sampleFrameCount * provider.channelCount;


			using (NativeArray<float> tempNativeArray = m_lastSampleArray = new NativeArray<float>(totalChannellen, Allocator.Temp))
			{
				uint sampleFrames = provider.ConsumeSampleFrames(m_lastSampleArray);
				RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"{nameof(SampleFramesAvailable)}() got {sampleFrames} sample frames.", gameObject);

				var floatArray = m_lastSampleArray.ToArray();
				m_lastSampleArray.CopyTo(floatArray);
				RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Copied to array with {floatArray.Length} floats.", gameObject);

				// drop already played samples, grow our array only if needed and copy newly captured array
				lock (m_sampleLock)
				{
					// Compacts before appending: with size 10 and index 6, the 4 unplayed floats
					// move to the front and the index resets to 0, then 8 new floats give size 12,
					// resizing first if capacity is below 12.
					int remaining = m_sampleArraySize - m_currentPlayIndex;
					Array.Copy(m_sampleAsFloatArray, m_currentPlayIndex, m_sampleAsFloatArray, 0, remaining);
					m_currentPlayIndex = 0;
					m_sampleArraySize = remaining;
					if (m_sampleArraySize + floatArray.Length > m_sampleAsFloatArray.Length)
					{
						Array.Resize(ref m_sampleAsFloatArray, m_sampleArraySize + floatArray.Length);
					}
					Array.Copy(floatArray, 0, m_sampleAsFloatArray, m_sampleArraySize, floatArray.Length);
					m_sampleArraySize += floatArray.Length;
				}

				// start the sound from FMOD
				if (!m_soundStarted)
				{
					FMOD.CREATESOUNDEXINFO exinfo = new FMOD.CREATESOUNDEXINFO();

					exinfo.cbsize = Marshal.SizeOf(exinfo);
					exinfo.decodebuffersize = m_sampleProvider.sampleRate;
					// For 48000 Hz stereo this is 48000 * 2 * 4 / 10 = 38400 bytes of stream
					// buffer.
					exinfo.length = m_sampleProvider.sampleRate * m_sampleProvider.channelCount * sizeof(float) / 10;        // Hold a tenth of a second.
					exinfo.numchannels = m_sampleProvider.channelCount;
					exinfo.defaultfrequency = (int)(m_sampleProvider.sampleRate);
					exinfo.format = FMOD.SOUND_FORMAT.PCMFLOAT;
					exinfo.pcmreadcallback = PCMRead;

					// OPENUSER with no name makes FMOD fill the stream only from PCMRead, and
					// LOOP_NORMAL keeps it calling back as the short buffer cycles.
					FMODUnity.RuntimeManager.CoreSystem.createStream(
						(IntPtr)0,
						FMOD.MODE.LOOP_NORMAL | FMOD.MODE.OPENUSER,
						ref exinfo,
						out m_sound
					);

					FMOD.ChannelGroup channelGroup;
					FMOD.Channel channel;
					FMODUnity.RuntimeManager.CoreSystem.getMasterChannelGroup(out channelGroup);
					FMODUnity.RuntimeManager.CoreSystem.playSound(m_sound, channelGroup, false, out channel);
					m_soundStarted = true;
				}
			}
		}

		private static FMOD.RESULT PCMRead(IntPtr sound, IntPtr data, uint datalen )
		{
			RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"{nameof(PCMRead)}() called with {datalen} buffer size.", null);
			if (m_sampleAsFloatArray != null)
			{
				lock (m_sampleLock)
				{
					int lenToCopy = (int)datalen / 4; // 4 here represents sizeof(float)

					// don't copy over the end if we don't have enough to fill 
					if (lenToCopy > (m_sampleArraySize - m_currentPlayIndex))
					{
						// When fewer samples are buffered than asked for, only those are copied and
						// the rest of the buffer is filled with silence.
						lenToCopy = m_sampleArraySize - m_currentPlayIndex;
					}

					Marshal.Copy(m_sampleAsFloatArray, m_currentPlayIndex, data, lenToCopy);
					m_currentPlayIndex += lenToCopy;

					// Whatever the buffer could not supply is zeroed. For example, datalen 4096
					// asks for 1024 floats; with 300 buffered, 300 are copied and 724 are cleared.
					int lenToClear = (int)datalen / 4 - lenToCopy;
					if (lenToClear > 0)
					{
						Marshal.Copy(new float[lenToClear], 0, IntPtr.Add(data, lenToCopy * sizeof(float)), lenToClear);
					}
				}
			}
			return FMOD.RESULT.OK;
		}

	}
}
