/*
 * Extension helpers that bind scene objects to timeline tracks on a PlayableDirector by matching
 * output stream names. Generic bindings attach the object to the track output itself. Reference
 * bindings walk each clip on matching tracks and set that clip's main exposed reference, whose
 * name comes from GetMainExposedReferenceName for three clip asset types. BindControlTrack maps a
 * TrackType to a fixed track name and binds a character to the control clips there.
 * DestroyControlTracksForGameObject removes graph outputs of control tracks whose first clip
 * references a given object.
 */
using Assets.Code.Gfx.Timeline;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
	public static class CombatTimelineUtils
	{
		/// <summary>
		/// Each value maps to one track-name constant below; a timeline's track must carry that
		/// exact name to be bound.
		/// </summary>
		public enum TrackType
		{
			Default_Performer,
			Riposte_Performer,
			Actout_Performer
		}

		private const string TRACKNAME_PERFORMER = "Performer Track";
		private const string TRACKNAME_RIPOSTE_PERFORMER = "Riposter Track";
		private const string TRACKNAME_ACTOUT_PERFORMER = "Act Out Track";

		public static void BindControlTrack(this PlayableDirector playableDirector, GameObject character, TrackType trackType)
		{
			// Without a timeline asset nothing is bound; the TrySet helpers read
			// playableAsset.outputs without this check.
			if(playableDirector.playableAsset == null)
			{
				return;
			}

			string trackName = null;
			switch (trackType)
			{
				case TrackType.Default_Performer:
				{
					trackName = TRACKNAME_PERFORMER;
					break;
				}
				case TrackType.Riposte_Performer:
				{
					trackName = TRACKNAME_RIPOSTE_PERFORMER;
					break;
				}
				case TrackType.Actout_Performer:
				{
					trackName = TRACKNAME_ACTOUT_PERFORMER;
					break;
				}
				// An unmapped value only logs an error and binds nothing.
				default:
				{
					Debug.LogError($"No implementation for {trackType} Control Tracks");
					return;
				}
			}
			// The result is ignored, so a timeline lacking the named track leaves the character
			// unbound without any log.
			playableDirector.TrySetReferenceValue<ControlTrack, ControlPlayableAsset>(trackName, character);
		}

		/// <summary>
		/// Considers all <see cref="TrackAsset">TrackAssets</see> broadly and return if any bindings occured
		/// </summary>
		public static bool TrySetReferenceValue(this PlayableDirector playableDirector, string streamName, GameObject toBind)
		{
			var isBoundAtLeastOnce = false;
			// Every output with the stream name is visited, and every clip on each matching track
			// gets the same object. Returns true if at least one clip was bound; a matching track
			// with no clips gives false.
			foreach (PlayableBinding output in playableDirector.playableAsset.outputs)
			{
				if (output.streamName == streamName)
				{
					if (output.sourceObject is TrackAsset trackAsset)
					{
						var timelineClips = trackAsset.GetClips();
						foreach (var timelineClip in timelineClips)
						{
							// Any PlayableAsset passes this test. For an unsupported type,
							// GetMainExposedReferenceName logs and returns a default name, which
							// is still set and still counts as bound.
							if (timelineClip.asset is PlayableAsset pa)
							{
								playableDirector.SetReferenceValue(pa.GetMainExposedReferenceName(), toBind);
								isBoundAtLeastOnce = true;
							}
						}
					}
				}
			}
			return isBoundAtLeastOnce;
		}

		/// <summary>
		/// Specifically look for tracks of the specified type
		/// </summary>
		public static bool TrySetReferenceValue<TrackT,ClipT> (this PlayableDirector playableDirector, string streamName, GameObject toBind) where TrackT: TrackAsset where ClipT: PlayableAsset
		{
			var isBoundAtLeastOnce = false;
			foreach (PlayableBinding output in playableDirector.playableAsset.outputs)
			{
				if (output.streamName == streamName)
				{
					// Unlike the non-generic version, both the track type and the clip asset type
					// must match.
					if (output.sourceObject is TrackT trackAsset)
					{
						var timelineClips = trackAsset.GetClips();
						foreach (var timelineClip in timelineClips)
						{
							if (timelineClip.asset is ClipT pa)
							{
								playableDirector.SetReferenceValue(pa.GetMainExposedReferenceName(), toBind);
								isBoundAtLeastOnce = true;
							}
						}
					}
				}
			}
			return isBoundAtLeastOnce;
		}

		public static bool TrySetGenericBinding(this PlayableDirector playableDirector, string streamName, GameObject toBind)
		{
			bool boundAtLeastOnce = false;
			foreach (PlayableBinding output in playableDirector.playableAsset.outputs)
			{
				if(output.streamName == streamName)					
				{
					// Binds the output's source object itself, not its clips; any output with the
					// name counts, whatever its type.
					playableDirector.SetGenericBinding(output.sourceObject, toBind);
					boundAtLeastOnce = true;
				}
			}
			return boundAtLeastOnce;
		}


		/// <summary>
		/// Specifically look for tracks of the specified type
		/// </summary>
		public static bool TrySetGenericBinding<TrackT>(this PlayableDirector playableDirector, string streamName, GameObject toBind) where TrackT: TrackAsset
		{
			bool boundAtLeastOnce = false;
			foreach (PlayableBinding output in playableDirector.playableAsset.outputs)
			{
				if(output.streamName == streamName && output.sourceObject is TrackT trackT)
				{
					playableDirector.SetGenericBinding(output.sourceObject, toBind);
					boundAtLeastOnce = true;
				}
			}
			return boundAtLeastOnce;
		}
		/// <summary>
		/// Covers only control, particle-system and material-property clip assets. Any other type
		/// logs an error, with the asset as context, and returns a default PropertyName.
		/// </summary>
		public static PropertyName GetMainExposedReferenceName(this PlayableAsset playableAsset)
		{
			switch (playableAsset)
			{
				case ControlPlayableAsset cpa:
				return cpa.sourceGameObject.exposedName;
				case TalbevikParticleSystemPlayableAsset rpsa:
				return rpsa.sourceGameObject.exposedName;
				case MaterialPropertyPlayableAsset mppa:
				return mppa.m_DynamicMaterialPropertySetting.exposedName;
			}
			Debug.LogError($"{playableAsset.GetType().Name} is not implemented in {nameof(CombatTimelineUtils)}.{nameof(GetMainExposedReferenceName)}", playableAsset);
			return default;
		}

		/// <summary>
		/// Destroys all outputs from control tracks which written on the target gameObject
		/// <para>
		/// This is useful to destroy all the existing control track outputs before destroying the gameObject.
		/// </para>
		/// </summary>
		public static void DestroyControlTracksForGameObject(this PlayableDirector playableDirector, GameObject target)
		{
			// A graph that was never built or has been destroyed is left alone.
			if(playableDirector.playableGraph.IsValid())
			{
				int count = playableDirector.playableGraph.GetOutputCountByType<ScriptPlayableOutput>();
				// Walked backwards, so destroying an output inside the loop only shifts indices
				// already visited.
				for(int i = count - 1; i >= 0; i--)
				{
					PlayableOutput playableOutput = playableDirector.playableGraph.GetOutputByType<ScriptPlayableOutput>(i);
					if(!playableOutput.IsOutputNull())
					{

						if (playableOutput.GetReferenceObject() is ControlTrack controlTrack)
						{
							var enumerator = controlTrack.GetClips().GetEnumerator();
							// Only the first clip decides: a track whose first clip references
							// another object is kept, even if later clips reference the target.
							if(enumerator.MoveNext())
							{
								if(enumerator.Current is TimelineClip clip && clip.asset is ControlPlayableAsset asset)
								{
									if (playableDirector.GetReferenceValue(asset.GetMainExposedReferenceName(), out _) == target)
									{
										playableDirector.playableGraph.DestroyOutput(playableOutput);
									}
								}
							}
							// Disposed by hand because the enumerator is driven without foreach.
							enumerator.Dispose();
						}
					}
				}
			}
		}
	}
}
