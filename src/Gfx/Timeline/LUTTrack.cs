/*
 * Timeline track that accepts only LUT clips; it lets the base set up each new clip, then sets
 * that clip's length to one second.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [TrackColor(0.3f, 0.1f, 0.3f)]
    [TrackClipType(typeof(LUTPlayableAsset))]
    [ExcludeFromPreset]
    [System.Serializable]
    public class LUTTrack : TrackAsset
    {
        protected override void OnCreateClip(TimelineClip clip)
        {
            base.OnCreateClip(clip);
            clip.duration = 1;
        }
    }
}
