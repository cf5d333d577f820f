/*
 * Playable behaviour that carries a clip's settings, override list and instance id into the
 * playable graph.
 */
using System.Collections.Generic;
using UnityEngine.Playables;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
	/// <summary>
	/// This is how the behavior gets inserted into the mixer tracks, playing the overrides.
	/// </summary>
	public class MaterialPropertyPlayableBehaviour : PlayableBehaviour
	{
		public MaterialPropertySettings materialPropertySettings { get; private set; }
		public List<MaterialPropertyOverride> InstanceOverrides { get; private set;}
		 
		public int instanceId { get; private set; }

		public static ScriptPlayable<MaterialPropertyPlayableBehaviour> Create(PlayableGraph graph,
			MaterialPropertySettings materialPropertySettings, List<MaterialPropertyOverride> instanceOverrides, int instanceID)
		{
			// Create is the only way to fill these properties from outside, since their setters
			// are private. The overrides list is stored as the same reference the caller passed,
			// so later edits to the asset's list show through here.
			var scriptPlayable = ScriptPlayable<MaterialPropertyPlayableBehaviour>.Create(graph);
			var behaviour = scriptPlayable.GetBehaviour();
			behaviour.materialPropertySettings = materialPropertySettings;
			behaviour.InstanceOverrides = instanceOverrides;
			behaviour.instanceId = instanceID;
			return scriptPlayable;
		}
	}
}
