/*
 * Timeline clip asset that builds a MaterialPropertyPlayableBehaviour carrying material property
 * settings and per-clip overrides; ClipCaps.Blending lets overlapping clips blend.
 */
using Assets.Code.Utils.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
	/// <summary>
	/// This is the clip that shows up in timeline
	/// </summary>
	[Serializable]
	[System.ComponentModel.DisplayName("Material Property Clip")]
	public class MaterialPropertyPlayableAsset : PlayableAsset, ITimelineClipAsset
	{
		[ReadOnly] public ExposedReference<MaterialPropertySettings> m_DynamicMaterialPropertySetting;
		[SerializeField] MaterialPropertySettings m_MaterialPropertySettings;
		[SerializeField] List<MaterialPropertyOverride> m_InstanceOverrides = new List<MaterialPropertyOverride>();

		public ClipCaps clipCaps => ClipCaps.Blending;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			// The exposed reference, resolved through the graph, takes precedence; the serialized
			// settings are used only when it resolves to null. The clip's own instance id is
			// passed along with its serialized override list.
			var settings = m_DynamicMaterialPropertySetting.Resolve(graph.GetResolver());

			if (settings == null)
			{
				settings = m_MaterialPropertySettings;
			}

			var playable = MaterialPropertyPlayableBehaviour.Create(
				graph, settings, m_InstanceOverrides, GetInstanceID());

			return playable;
		}
	}
}
