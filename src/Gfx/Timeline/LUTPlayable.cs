/*
 * Applies a colour lookup table from a LUTAsset while its clip plays, by setting global shader
 * state. On graph start or behaviour play, whichever comes first, AddLUT loads the texture whose
 * resolution matches the LUT manager's setting. It then enables the blend keyword and sets the
 * current and previous tables. m_IsInitialized stops AddLUT from running twice. Pausing or
 * destroying clears that state, releases the texture when the manager is not using it and restores
 * the manager's current table.
 */
using Assets.Code.Rendering;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
	public class LUTPlayable : PlayableBehaviour
	{
		private static readonly string _LUT_BLEND = "_LUT_BLEND";

		/// <summary>
		/// Property IDs come from the field names, so renaming a field changes which shader
		/// property it sets.
		/// </summary>
		private static readonly int _LastLUT = Shader.PropertyToID(nameof(_LastLUT));
		private static readonly int _CurrentLUT = Shader.PropertyToID(nameof(_CurrentLUT));
		private static readonly int _LUTContribution = Shader.PropertyToID(nameof(_LUTContribution));
		private static readonly int _Ease = Shader.PropertyToID(nameof(_Ease));

		private LUTAsset m_LUTAsset;
		private Texture2D m_LUTAssetTexture;
		private bool m_IsInitialized;

		public static ScriptPlayable<LUTPlayable> Create(PlayableGraph graph, LUTAsset lutAsset)
		{
			var scriptPlayable = ScriptPlayable<LUTPlayable>.Create(graph);
			scriptPlayable.GetBehaviour().m_LUTAsset = lutAsset;

			return scriptPlayable;
		}

		private void LoadLUTAssetTexture(AssetReferenceTexture2D LUTTextureRef)
		{
			// WaitForCompletion blocks until the Addressables load finishes, so the texture exists
			// before the globals are set.
			m_LUTAssetTexture = LUTTextureRef.SafeLoadHandle<Texture2D>().WaitForCompletion();
		}

		public override void PrepareFrame(Playable playable, FrameData info)
		{
			UpdateLUT(playable, info.weight);
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			ClearLUT();
		}

		public override void OnGraphStart(Playable playable)
		{
			// Both start callbacks can fire for one clip; the flag lets only the first one load
			// the table.
			if (m_IsInitialized)
			{
				return;
			}

			AddLUT();
		}

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			if (m_IsInitialized)
			{
				return;
			}

			AddLUT();
		}

		public override void OnPlayableDestroy(Playable playable)
		{
			if (!m_IsInitialized)
			{
				return;
			}

			ClearLUT();
		}

		private void AddLUT()
		{
			m_IsInitialized = true;

			Texture2D LastLUTTexture = null;
			// Without a manager instance the low resolution table is loaded and the previous table
			// stays null.
			LUTManager.LUTResolutionType currentLUTResolution = LUTManager.LUTResolutionType.LUT_LOW_RESOLUTION;

			if (LUTManager.HasInstance())
			{
				LastLUTTexture = LUTManager.Instance.GetCurrentLUT(true);
				currentLUTResolution = LUTManager.Instance.LUTResolution;
			}

			if (currentLUTResolution == LUTManager.LUTResolutionType.LUT_LOW_RESOLUTION)
			{
				LoadLUTAssetTexture(m_LUTAsset.LUTLowRes);
			}
			else
			{
				LoadLUTAssetTexture(m_LUTAsset.LUTHighRes);
			}

			Debug.Log("----------");
			Debug.Log("AddLUT");
			Debug.Log("m_LastLUT (from Shader/LUT Manager) = " + LastLUTTexture);
			Debug.Log("m_CurrentLUT (from Playable) = " + m_LUTAssetTexture);
			Debug.Log("----------");

			Shader.EnableKeyword(_LUT_BLEND);
			Shader.SetGlobalFloat(_LUTContribution, 1f);
			Shader.SetGlobalTexture(_CurrentLUT, m_LUTAssetTexture);
			Shader.SetGlobalTexture(_LastLUT, LastLUTTexture);
			Shader.SetGlobalFloat(_Ease, 1f);
		}

		private void UpdateLUT(Playable playable, float weight)
		{
			var time = (float)playable.GetTime();
			float contributionValue = Mathf.Clamp01(m_LUTAsset.BlendCurve.Evaluate(time) * weight);

			// Ease receives the raw clip weight, so it moves between 0 and 1 while the clip blends
			// in or out.
			Shader.SetGlobalFloat(_Ease, weight);
		}

		private void ClearLUT()
		{
			m_IsInitialized = false;

			if (LUTManager.HasInstance())
			{
				Texture2D lastLUTTexture = LUTManager.Instance.GetCurrentLUT(true);
				LUTManager.LUTResolutionType currentLUTResolution = LUTManager.Instance.LUTResolution;

				// Which reference is released follows the manager's resolution at clear time; it
				// matches the one loaded by AddLUT while that setting is unchanged.
				if (!LUTManager.Instance.IsUsingTexture(m_LUTAssetTexture))
				{
					if (currentLUTResolution == LUTManager.LUTResolutionType.LUT_LOW_RESOLUTION)
					{
						m_LUTAsset.LUTLowRes.ReleaseAsset();
					}
					else
					{
						m_LUTAsset.LUTHighRes.ReleaseAsset();
					}
				}

				m_LUTAssetTexture = null;

				Debug.Log("----------");
				Debug.Log("ClearLUT");
				Debug.Log("m_CurrentLUT restored to = " + lastLUTTexture);
				Debug.Log("----------");

				Shader.DisableKeyword(_LUT_BLEND);
				Shader.SetGlobalFloat(_LUTContribution, 0f);
				Shader.SetGlobalTexture(_CurrentLUT, lastLUTTexture);
				Shader.SetGlobalFloat(_Ease, 0f);
			}
			else
			{
				// With no manager, AddLUT loaded the low resolution table.
				if (m_LUTAssetTexture != null)
				{
					m_LUTAsset.LUTLowRes.ReleaseAsset();
					m_LUTAssetTexture = null;
				}

				Shader.DisableKeyword(_LUT_BLEND);
				Shader.SetGlobalFloat(_LUTContribution, 0f);
				Shader.SetGlobalTexture(_CurrentLUT, null);
				Shader.SetGlobalFloat(_Ease, 0f);
			}
		}
	}
}
