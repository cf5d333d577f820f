/*
 * Clip asset holding one camera offset; it builds a CameraOffsetPlayable that carries that offset.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [Serializable]
    [DisplayName("Camera Offset")]
    public class CameraOffsetPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        [SerializeField]
        private Vector3 m_CameraOffset = Vector3.zero;

        public ClipCaps clipCaps
        {
            // Allows clips to blend, which gives the mixer the partial input weights it lerps
            // between.
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return CameraOffsetPlayable.Create(graph, m_CameraOffset);
        }
    }
}
