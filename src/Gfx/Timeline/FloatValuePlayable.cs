/*
 * A behaviour that keeps a reference to its FloatValuePlayableAsset so a mixer can read the clip's
 * constant Value from each input.
 */
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
	public class FloatValuePlayable : PlayableBehaviour
	{
		private FloatValuePlayableAsset m_FloatValuePlayableAsset;

		public float Value => m_FloatValuePlayableAsset.Value;

		public static ScriptPlayable<FloatValuePlayable> Create(PlayableGraph graph, FloatValuePlayableAsset floatValuePlayableAsset)
		{
			var inst = ScriptPlayable<FloatValuePlayable>.Create(graph);
			inst.GetBehaviour().m_FloatValuePlayableAsset = floatValuePlayableAsset;

			return inst;
		}
	}
}
