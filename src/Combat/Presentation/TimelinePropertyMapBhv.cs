using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Assets.Code.Management;
using Assets.Code.Utils;

#if UNITY_EDITOR
using UnityEditor;
#endif

using Cinemachine;
using Assets.Code.Combat;
using Assets.Code.Actor;
using Assets.Code.Gfx.Timeline;
using Assets.Code.Combat.Signals;

namespace Assets.Code.Combat.Presentation
{
	[ExecuteInEditMode]
	public class TimelinePropertyMapBhv : MonoBehaviour {

		public const string ACTOR_ROOT = "ACTOR";
		public const string ART_ROOT = "ART";
		public const string ART_PREFAB = "ART_PREFAB";
		public const string CORPSE_ART_PREFAB = "CORPSE";
		public const string TAG = "TAG";

		private PlayableDirector m_PlayableDirector;
		private Dictionary<string, GameObject> m_BindingMap;

		private Dictionary<string, TimelinePropertyMapBhv> m_MutualBindingMaps;

		private BoneRemapping m_MyBoneRemapping;

		private BoneRemapping MyBoneRemapping
		{
			get
			{
				if (m_MyBoneRemapping == null)
				{
					m_MyBoneRemapping = MonobehaviourUtils.SearchForComponentInParent<BoneRemapping>(this);
				}

				return m_MyBoneRemapping;
			}
		}

		private void Initialize(bool force = false)
		{
			if (!force && m_PlayableDirector != null)
			{
				return;
			}

			ActorBhv actorBhv = GetComponentInParent<ActorBhv>();

			m_PlayableDirector = actorBhv.GetComponent<PlayableDirector>();

			// we put together lists of bindings that a timeline might ask for
			m_BindingMap = new Dictionary<string, GameObject>();
			AddChildrenToBindingMap(typeof(ParticleSystem));
			AddChildrenToBindingMap(typeof(Animator));
			AddChildrenToBindingMap(typeof(PlayableDirector));
			AddChildrenToBindingMap(typeof(ITimeControl));
			AddChildrenToBindingMap(typeof(TimelineBindingMarker));

			m_MutualBindingMaps = new Dictionary<string, TimelinePropertyMapBhv>();
			UpdateMutualBindingMaps(actorBhv);

			actorBhv.OnClassStateLoaded.AddListener(UpdateMutualBindingMaps);
		}

		private void OnDestroy()
		{
			ActorBhv actorBhv = GetComponentInParent<ActorBhv>();

			if (actorBhv != null)
			{
				actorBhv.OnClassStateLoaded.RemoveListener(UpdateMutualBindingMaps);
			}
		}

		private void UpdateMutualBindingMaps(ActorBhv actorBhv)
		{
			foreach (GameObject artState in actorBhv.GetArtStates())
			{
				TimelinePropertyMapBhv otherPropMap = artState.GetComponentInChildren<TimelinePropertyMapBhv>(true);

				if (otherPropMap == null || otherPropMap == this)
				{
					continue;
				}

				foreach (ResourceActor resourceActor in actorBhv.GetResourceActorsForArtState(artState))
				{
					if (m_MutualBindingMaps.ContainsKey(resourceActor.name))
					{
						Debug.LogWarning(
							$"Two TimelinePropertyMapBhv with the same {resourceActor.name} spawned under the same " +
							$"character, this might cause some binding issues",
							otherPropMap);
					}
					else
					{
						m_MutualBindingMaps.Add(resourceActor.name, otherPropMap);

						if (resourceActor.name != otherPropMap.MyBoneRemapping.name)
						{
							if (!m_MutualBindingMaps.ContainsKey(otherPropMap.m_MyBoneRemapping.name))
							{
								m_MutualBindingMaps.Add(otherPropMap.m_MyBoneRemapping.name, otherPropMap);
							}
						}
					}
				}
				
				otherPropMap.Initialize();
			}
		}

		[ContextMenu("Populate Director")]
		public void PopulateFromBindings()
		{
			Initialize(!Application.isPlaying);

			PlayableDirector director = m_PlayableDirector;
			PlayableAsset timeline = director.playableAsset;

			// for each binding
			foreach (PlayableBinding binding in timeline.outputs)
			{
				if (binding.sourceObject == null)
				{
					continue;
				}

				TrackAsset track = (TrackAsset)binding.sourceObject;
				if (track.mutedInHierarchy)
				{
					continue;
				}

				if (binding.outputTargetType != null || binding.streamName == "Markers")
				{
					GameObject trackBinding;
					if (TryGetBindingFromTimelineName(binding.streamName, out trackBinding))
					{
						if (typeof(Component).IsAssignableFrom(binding.outputTargetType))
						{
							Component component = trackBinding.GetComponent(binding.outputTargetType);
							director.SetGenericBinding(binding.sourceObject, component);
						}
						else
						{
							director.SetGenericBinding(binding.sourceObject, trackBinding);
						}
					}
					else
					{
						director.SetGenericBinding(binding.sourceObject, null);
					}
				}

				if (track.hasClips)
				{
					foreach (TimelineClip clip in track.GetClips())
					{
						Object asset = clip.asset;

						ControlPlayableAsset controlClip;
						TalbevikParticleSystemPlayableAsset particleClip;
						CinemachineShot shotClip;

						controlClip = asset as ControlPlayableAsset;
						if (controlClip != null)
						{
							GameObject found;
							if (TryGetBindingFromTimelineName(clip.displayName, out found))
							{
								// assign the prefab to the ExposedReference
								director.SetReferenceValue(controlClip.sourceGameObject.exposedName, found);
							}
							else
							{
								director.SetReferenceValue(controlClip.sourceGameObject.exposedName, null);
							}

							continue;
						}

						particleClip = asset as TalbevikParticleSystemPlayableAsset;
						if (particleClip != null)
						{
							GameObject found;
							if (TryGetBindingFromTimelineName(clip.displayName, out found))
							{
								// assign the prefab to the ExposedReference
								director.SetReferenceValue(particleClip.sourceGameObject.exposedName, found);
							}
							else
							{
								director.SetReferenceValue(particleClip.sourceGameObject.exposedName, null);
							}

							continue;
						}

						shotClip = asset as CinemachineShot;
						if (shotClip != null)
						{
							CinemachineVirtualCamera shotCam;
							if (TryGetBindingFromTimelineName(
								clip.displayName,
								out shotCam))
							{
								director.SetReferenceValue(shotClip.VirtualCamera.exposedName, shotCam);
							}
							else
							{
								director.SetReferenceValue(shotClip.VirtualCamera.exposedName, null);
							}
						}


					}
				}
			}
		}

		private void AddChildrenToBindingMap(System.Type type)
		{

			Component[] components = GetComponentsInChildren(type, true);
			foreach (Component component in components)
			{
				if (!m_BindingMap.ContainsKey(component.name))
				{
					m_BindingMap.Add(component.name, component.gameObject);
				}
			}
		}

		/// <summary>
		/// We look for a binding for the input name.
		/// If we find binding, we return true and we set foundBinding to be the binding found
		/// for that name.
		/// </summary>
		/// <param name="timelineName"></param>
		/// <param name="foundBinding"></param>
		/// <returns></returns>
		private bool TryGetBindingFromTimelineName<BindingType>(string timelineName, out BindingType foundBinding)
			where BindingType : Object
		{
			foundBinding = null;
			GameObject found;
			if (timelineName.StartsWith(TAG))
			{
				found = GameObject.FindGameObjectWithTag(timelineName.Substring(4, timelineName.Length - 4));
			}
			else
			{
				string strippedTimelineName = timelineName;
				int offsetIndex = strippedTimelineName.LastIndexOf("+", System.StringComparison.InvariantCultureIgnoreCase);
				if (offsetIndex > 0)
				{
					strippedTimelineName = strippedTimelineName.Substring(0, offsetIndex);
				}

				int slashIndex = strippedTimelineName.IndexOf("/", System.StringComparison.InvariantCultureIgnoreCase);
				string foreignParentName = null;
				if (slashIndex != -1)
				{
					foreignParentName = strippedTimelineName.Substring(0, slashIndex);
					strippedTimelineName = strippedTimelineName.Substring(slashIndex + 1);

					if (foreignParentName == CORPSE_ART_PREFAB)
					{
						foreignParentName = gameObject.GetComponentInParent<CombatActorBhv>().GetDeathClassName();

						// return quickly for corpse prefab;
						if (string.IsNullOrEmpty(foreignParentName))
						{
							return false;
						}
					}

					if (m_MutualBindingMaps.ContainsKey(foreignParentName))
					{
						return m_MutualBindingMaps[foreignParentName]
							.TryGetBindingFromTimelineName(strippedTimelineName, out foundBinding);
					}
				}

				if (!m_BindingMap.TryGetValue(strippedTimelineName, out found))
				{
					switch (strippedTimelineName)
					{
						case ACTOR_ROOT:
							ActorBhv actorBhv = GetComponentInParent<ActorBhv>();
							if (actorBhv != null)
							{
								found = actorBhv.gameObject;
							}
							break;
						case ART_ROOT:
							Animator animatorBhv = gameObject.GetComponentInChildren<Animator>(true);
							if (animatorBhv != null)
							{
								found = animatorBhv.gameObject;
							}
							else
							{
								found = gameObject;
							}
							break;

						case ART_PREFAB:
							BoneRemapping boneBhv = gameObject.GetComponentInParent<BoneRemapping>();
							if (boneBhv != null)
							{
								found = boneBhv.gameObject;
							}
							else
							{
								found = gameObject;
							}
							break;
					}
				}

				if (found == null)
				{
					var searchTransform = transform;

					if (foreignParentName == ACTOR_ROOT)
					{
						searchTransform = transform.GetComponentInParent<ActorBhv>().transform;
					}
					else if (MyBoneRemapping != null)
					{
						searchTransform = MyBoneRemapping.transform;
					}

					// Special case we try to resolve by bone path
					if (MyBoneRemapping != null && MyBoneRemapping.TryGetBone(strippedTimelineName, out Transform bone))
					{
						found = bone.gameObject;
					}
					else
					{
						Transform searchBinding = searchTransform.SearchForChildByName(strippedTimelineName);

						// if we find a result, add it to the map for speedier loads next time
						if (searchBinding != null)
						{
							m_BindingMap.Add(strippedTimelineName, searchBinding.gameObject);

							found = searchBinding.gameObject;
						}
					}
				}
			}

			if (found != null)
			{
				if (typeof(BindingType) == typeof(GameObject))
				{
					foundBinding = found as BindingType;
				}
				else if (typeof(BindingType).IsSubclassOf(typeof(Component)))
				{
					foundBinding = found.GetComponent<BindingType>();
				}
			}

			return foundBinding != null;
		}

		public string PropertyMapName
		{
			get
			{
				if (transform.parent != null && transform.parent.name != "character")
				{
					return transform.parent.name;
				}

				return name;
			}
		}
	}
}
