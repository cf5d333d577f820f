/*
 * A clip asset that remembers its own TimelineClip, set by LoopTrack before the playable is built,
 * so the loop behaviour knows where the clip starts.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
	[Serializable]
	public class LoopPlayableAsset : PlayableAsset
	{
		public TimelineClip clip { get; private set; }

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return LoopPlayable.Create(graph, this, owner.GetComponent<PlayableDirector>());
		}

		public void SetClip(TimelineClip clip)
		{
			this.clip = clip;
		}
	}
}
