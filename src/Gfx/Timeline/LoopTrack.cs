/*
 * A track of loop clips. Before building each clip's playable, it hands the clip to its
 * LoopPlayableAsset so the behaviour can jump back to that clip's start.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
	[Serializable] [TrackClipType(typeof(LoopPlayableAsset))] [TrackColor(0f, 1f, 0.8f)] [ExcludeFromPreset]
	public class LoopTrack : TrackAsset
	{
		protected override Playable CreatePlayable(PlayableGraph graph, GameObject gameObject, TimelineClip clip)
		{
			(clip.asset as LoopPlayableAsset).SetClip(clip);

			return base.CreatePlayable(graph, gameObject, clip);
		}
	}
}
