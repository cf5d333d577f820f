/*
 * Timeline clip asset that passes its serialized LUT asset to LUTPlayable.Create to build the
 * clip's playable.
 */
using Assets.Code.Rendering;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [Serializable]
    public class LUTPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        [SerializeField] private LUTAsset m_LUTAsset;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return LUTPlayable.Create(graph, m_LUTAsset);
        }

        /// <summary>
        /// Blending lets two clips on a LUT track overlap and blend.
        /// </summary>
        public ClipCaps clipCaps => ClipCaps.Blending;
    }
}
