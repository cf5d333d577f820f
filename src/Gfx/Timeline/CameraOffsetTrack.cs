/*
 * Track of camera offset clips. When the graph is built it creates a CameraOffsetMixer and hands
 * it the director's bound camera and a copy of the clips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [Serializable]
    [TrackClipType(typeof(CameraOffsetPlayableAsset))]
    [TrackColor(0.0f, 0.2f, 0.8f)]
    [TrackBindingType(typeof(Cinemachine.CinemachineVirtualCameraBase), TrackBindingFlags.None)]
    [ExcludeFromPreset]
    public class CameraOffsetTrack : TrackAsset
    {
        private CameraOffsetMixer m_cameraOffsetMixer;

        public override Playable CreateTrackMixer( PlayableGraph graph, 
                                                       GameObject go, 
                                                       int inputCount)
        {
            // The as-cast gives null when nothing, or a non-Cinemachine object, is bound, which
            // makes the mixer follow the main brain instead.
            var boundCamera = go.GetComponent<PlayableDirector>().GetGenericBinding(this) as Cinemachine.CinemachineVirtualCameraBase;
            var blendPlayable = ScriptPlayable<CameraOffsetMixer>.Create(graph, inputCount);
            m_cameraOffsetMixer = blendPlayable.GetBehaviour();
            m_cameraOffsetMixer.Setup(go, boundCamera, new List<TimelineClip>(GetClips()));
            return blendPlayable;
        }

        protected override void OnCreateClip(TimelineClip clip)
        {
            base.OnCreateClip(clip);
            // New clips start one second long.
            clip.duration = 1;
        }
    }
}
