// Stand-in for UnityEngine (VideoModule): video players that show nothing but keep time: prepared on the frame after Prepare, ending (loopPointReached) once the clip's length has played.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip }
    public enum VideoAudioOutputMode { AudioSource, APIOnly }

    public sealed class VideoClip : Object
    {
        public double length { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        static readonly List<VideoPlayer> s_All = new List<VideoPlayer>();
        public VideoPlayer() { s_All.Add(this); }

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        VideoClip m_Clip;
        public VideoClip clip { get => m_Clip; set { if (m_Clip != value) { m_Clip = value; Reset(); } } }
        public string url { get; set; } = "";
        public VideoSource source { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.AudioSource;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;

        bool m_Preparing, m_Prepared, m_Playing, m_Paused, m_PlayWhenPrepared;
        int m_PrepareFrame;
        double m_Time;

        public bool isPrepared => m_Prepared;
        public bool isPlaying => m_Playing && !m_Paused;
        /// <summary>
        /// Only a clip gives a length; with a url alone it stays 0, so playback stops and raises
        /// loopPointReached on its first playing tick, unlike Unity, which takes the length from
        /// the loaded file.
        /// </summary>
        public double length => m_Clip != null ? m_Clip.length : 0.0;
        public double time { get => m_Time; set => m_Time = Math.Max(0.0, value); }

        void Reset() { m_Preparing = m_Prepared = m_Playing = m_Paused = m_PlayWhenPrepared = false; m_Time = 0.0; }

        public void Prepare()
        {
            if (m_Prepared || m_Preparing) return;
            m_Preparing = true;
            m_PrepareFrame = Time.frameCount;
        }
        public void Play()
        {
            m_Paused = false;
            if (m_Playing) return;
            if (!m_Prepared) { m_PlayWhenPrepared = true; Prepare(); return; }
            m_Playing = true;
            started?.Invoke(this);
        }
        public void Pause() { if (m_Playing) m_Paused = true; }
        public void Stop() => Reset();

        // One frame of the player: finishes preparing, advances playback, reports the end.
        void Tick(float dt)
        {
            if (m_Preparing && Time.frameCount > m_PrepareFrame)
            {
                m_Preparing = false;
                m_Prepared = true;
                if (m_Clip == null && string.IsNullOrEmpty(url)) { errorReceived?.Invoke(this, "VideoPlayer has no clip or URL to play."); }
                prepareCompleted?.Invoke(this);
                if (m_PlayWhenPrepared && m_Prepared) { m_PlayWhenPrepared = false; m_Playing = true; started?.Invoke(this); }
                return;
            }
            if (!m_Playing || m_Paused) return;
            m_Time += dt * playbackSpeed;
            if (m_Time >= length)
            {
                if (isLooping && length > 0.0) m_Time %= length;
                else { m_Time = length; m_Playing = false; }
                loopPointReached?.Invoke(this);
            }
        }

        internal static void TickAll(float dt)
        {
            s_All.RemoveAll(v => v == null);
            foreach (var v in s_All.ToArray())
                if (v != null && v.isActiveAndEnabled) v.Tick(dt);
        }
    }
}
