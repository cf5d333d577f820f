/*
 * Shake clip that wraps an AnimationCurveAsset. It samples the curves and takes the clip's default
 * length from them, giving a zero offset and one second when no curve asset is assigned.
 */
using Cinemachine;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [Serializable]
    public class CameraShakePlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        [SerializeField]
        public AnimationCurveAsset AnimationCurveAsset;

        /// <summary>
        /// Set by CameraShakeTrack when it creates this clip's playable, and read by
        /// CameraShakePlayable for priority and tag.
        /// </summary>
        public CameraShakeTrack Track { get; private set; }
        public Vector3 EvaluateOffset(float time)
        {
            return (AnimationCurveAsset != null) ? AnimationCurveAsset.Definition.EvaluateOffset(time) : Vector3.zero;
        }

        public float Duration 
        { 
            get { return (AnimationCurveAsset != null) ? AnimationCurveAsset.Definition.Duration : 1; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return CameraShakePlayable.Create(graph, this);
        }

        public override double duration
        {
            get { return Duration; }
        }

        public void SetTrack(CameraShakeTrack track)
        {
            Track = track;
        }

        public ClipCaps clipCaps
        {
            // No clip capabilities, so shake clips cannot blend, loop or change speed.
            get { return ClipCaps.None; }
        }
    }
}
