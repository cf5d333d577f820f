/*
 * A blendable clip asset that stores one serialized float and creates a FloatValuePlayable
 * pointing back at this asset to expose that number.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
	[Serializable] [DisplayName("Float Value")]
	public class FloatValuePlayableAsset : PlayableAsset, ITimelineClipAsset
	{
		[SerializeField] private float m_Value;

		public ClipCaps clipCaps
		{
			get { return ClipCaps.Blending; }
		}

		public float Value
		{
			get { return m_Value; }
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return FloatValuePlayable.Create(graph, this);
		}
	}
}
