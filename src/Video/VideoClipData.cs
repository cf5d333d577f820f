/*
 * One serializable cinematic entry: the name it is looked up by, full, medium and low resolution
 * clips chosen by quality level, and its FMOD audio event.
 */
using FMODUnity;
using System;
using UnityEngine;
using UnityEngine.Video;

namespace Assets.Code.Video
{
    [Serializable]
    public class VideoClipData
    {
        [SerializeField]
        public string m_Name;
        [SerializeField]
        public VideoClip m_VideoClip;
        [SerializeField]
        public VideoClip m_MediumResVideoClip;
        [SerializeField]
        public VideoClip m_LowResVideoClip;
        [SerializeField]
        public EventReference m_AudioEventRef;
    }
}
