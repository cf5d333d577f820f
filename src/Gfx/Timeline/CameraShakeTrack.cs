/*
 * Track for shake clips that carries a camera tag filter and a priority. It hands itself to each
 * clip asset before the playable is built, so the playable can read both.
 */
using Cinemachine;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [Serializable]
    [TrackClipType(typeof(CameraShakePlayableAsset))]
    [TrackColor(1,1,0)]
    [ExcludeFromPreset]
    public class CameraShakeTrack : TrackAsset
    {
        [SerializeField]
        [TagField]
        [Tooltip("If not null only apply to cameras with this tag")]
        private string m_CameraTag;
        public string CameraTag 
        {
            get { return m_CameraTag;  }
        }

        [SerializeField]
        [Tooltip("How prioritized will this shake be versus others? Highest value will be the one used")]
        private int m_Priority = 10;
        public int Priority
        {
            get { return m_Priority; }
        }

        protected override UnityEngine.Playables.Playable CreatePlayable(UnityEngine.Playables.PlayableGraph graph, GameObject gameObject, TimelineClip clip)
        {
            CameraShakePlayableAsset cameraShakePlayableAsset = clip.asset as CameraShakePlayableAsset;
            // Must happen before base.CreatePlayable, which builds the CameraShakePlayable that
            // reads Track.
            cameraShakePlayableAsset.SetTrack(this);
            return base.CreatePlayable(graph, gameObject, clip);
        }
    }
}
