using System;
using System.Text;
using Assets.Code.Gfx.Timeline;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

namespace Assets.Code.Presentation
{
	/// <summary>
	/// A very bare bones version of Unity's PlayableBinding class that helps resolve
	/// bindings between scenes.
	/// </summary>
	public class CrossSceneTimelineBindingBhv : SetCameraOnTimelineBhv
	{
		const char PATH_SEPERATOR = '/';
		const string SCENE_EXTENSION = ".unity";

		StringBuilder CachedStringBuilder
		{
			get
			{
				if (m_CachedStringBuilder == null)
				{
					m_CachedStringBuilder = new StringBuilder();
				}
				return m_CachedStringBuilder;
			}
		}

		protected override void OnTimelinePlay(PlayableDirector playableDirector)
		{
			base.OnTimelinePlay(playableDirector);

			foreach (var output in playableDirector.playableAsset.outputs)
			{
				// Ignore the marker output
				if (output.streamName == "Markers")
				{
					continue;
				}

				TrackAsset track = output.sourceObject as TrackAsset;

				// An editor only asset (like an editor only track), just ignore
				if (output.sourceObject == null)
				{
					continue;
				}

				// Only bindings left empty are resolved, so a binding already set in the same
				// scene is never overridden.
				if (output.outputTargetType != null && playableDirector.GetGenericBinding(output.sourceObject) == null)
				{
					GameObject bindGameObject;
					if (GetGameObjectForBinding(track.name, out bindGameObject))
					{
						// This checks whether the target type derives from Component.
						if (typeof(Component).IsAssignableFrom(output.outputTargetType))
						{
							Component component = bindGameObject.GetComponent(output.outputTargetType);
							playableDirector.SetGenericBinding(output.sourceObject, component);
						}
						else
						{
							playableDirector.SetGenericBinding(output.sourceObject, bindGameObject);
						}
					}
				}

				// Assign generic references within clips
				if (track.hasClips)
				{
					foreach (var clip in track.GetClips())
					{
						// Find exposed reference properties that might live in a different scene
						if (clip.asset is CinemachineShot cinemachineShot)
						{
							CinemachineVirtualCameraBase virtualCamera;
							// Clip display names use the same "scene.unity/object" path format as
							// track names, for example "Town.unity/CamA".
							if (GetComponentForBinding(clip.displayName, out virtualCamera))
							{
								playableDirector.SetReferenceValue(cinemachineShot.VirtualCamera.exposedName, virtualCamera);
							}
						}
						else if (clip.asset is ControlPlayableAsset controlPlayableAsset)
						{
							GameObject foundGameObject;
							if (GetGameObjectForBinding(clip.displayName, out foundGameObject))
							{
								playableDirector.SetReferenceValue(controlPlayableAsset.sourceGameObject.exposedName, foundGameObject);
							}
						}
						else if (clip.asset is TalbevikParticleSystemPlayableAsset talbeVikParticleSystemPlayableAsset)
						{
							GameObject foundGameObject;
							if (GetGameObjectForBinding(clip.displayName, out foundGameObject))
							{
								playableDirector.SetReferenceValue(talbeVikParticleSystemPlayableAsset.sourceGameObject.exposedName, foundGameObject);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Slash separated path of [scene name].unity/[game object name]
		/// </summary>
		bool GetGameObjectForBinding(string bindingName, out GameObject foundGameObject)
		{
			foundGameObject = null;
			string[] splitted = bindingName.Split(PATH_SEPERATOR);
			// If our first split does not have UnityEngine scene extension
			// it does not fit the proper format
			if (!splitted[0].EndsWith(SCENE_EXTENSION))
			{
				return false;
			}

			if (splitted.Length <= 1)
			{
				Debug.LogWarning($"{bindingName} does not have a proper 'scene.unity/game_object_name' path", this);
				return false;
			}
			CachedStringBuilder.Clear();
			// The first element should be the scene name
			CachedStringBuilder.Append(splitted[0]);
			// We need to drop the scene extension
			CachedStringBuilder.Remove(splitted[0].Length - SCENE_EXTENSION.Length, SCENE_EXTENSION.Length);
			string sceneName = CachedStringBuilder.ToString();
			Scene scene = SceneManager.GetSceneByName(sceneName);
			if (!scene.isLoaded)
			{
				Debug.LogWarning($"Could not load {bindingName} because the {sceneName} scene is not loaded", this);
				return false;
			}
			// Only the first name after the scene is used, so "A.unity/B/C" looks up "B". The
			// search may return null, in which case the method reports failure.
			foundGameObject = SceneUtils.SearchGameObjectByName(scene, splitted[1]);
			return foundGameObject != null;
		}

		bool GetComponentForBinding<ComponentType>(string bindingName, out ComponentType component) where ComponentType : Component
		{
			component = default;
			GameObject foundGameObject;
			if (GetGameObjectForBinding(bindingName, out foundGameObject))
			{
				component = foundGameObject.GetComponent<ComponentType>();
			}
			return component != null;
		}

		StringBuilder m_CachedStringBuilder = new StringBuilder();
	}
}
