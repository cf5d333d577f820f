using System.Collections.Generic;
using System.Text.RegularExpressions;
using Assets.Code.Loading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Utils {
	public static class SceneUtils {

		/// <summary>
		/// Roots are searched in scene order and the first match is returned. Returns default when
		/// nothing matches.
		/// </summary>
		public static ComponentType GetComponentFromSceneRoots<ComponentType>( this Scene scene, bool includeInactive ) {
			foreach ( var eachRootObj in scene.GetRootGameObjects() ) {
				var component = eachRootObj.GetComponentInChildren<ComponentType>( includeInactive );
				if ( component != null ) {
					return component;
				}
			}
			return default( ComponentType );
		}

		public static List<ComponentType> GetComponentsFromSceneRoots<ComponentType>( this Scene scene, bool includeInactive ) {
			List<ComponentType> retVal = new List<ComponentType>();

			foreach (var eachRootObj in scene.GetRootGameObjects()) {
				if (eachRootObj != null) {
					var components = eachRootObj.GetComponentsInChildren<ComponentType>(includeInactive);
					retVal.AddRange(components);
				}
			}
			return retVal;
		}

		public static GameObject SearchGameObjectByName( Scene scene, string name ) {
			foreach ( var rootGameObject in scene.GetRootGameObjects() ) {
				// The first root holding a match wins; returns null when none does.
				var foundTransform = rootGameObject.transform.SearchForChildByName( name );
				if ( foundTransform != null ) {
					return foundTransform.gameObject;
				}
			}
			return null;
		}

		public static Regex GetCombatArenaSceneRegex() {
			// Matches any name containing "combat_arena_". A new Regex is built on each call.
			var regex = new Regex( "(combat_arena_)" );
			return regex;
		}

		public static List<Scene> GetLoadedScenes() {
			var returnList = new List<Scene>(SceneManager.sceneCount);
			// Walks from the last index down, so the list is in reverse scene order. Scenes not
			// yet loaded are skipped.
			for ( int i = SceneManager.sceneCount - 1; i > -1; --i ) {
				var scene = SceneManager.GetSceneAt( i );
				if ( scene.isLoaded ) {
					returnList.Add( scene );
				}
			}
			return returnList;
		}

		/// <summary>
		/// Gets a trans form from the game scene by its hierarchy path
		/// </summary>
		/// <param name="scene">A scene to search in</param>
		/// <param name="path">This is the path of the object relative to the scene. Folder seperations are designated by a backslash each.</param>
		/// <param name="foundTransform">A transform to return the found object to</param>
		public static bool TryGetTransformByHierarchyPath( Scene scene, string path, out Transform foundTransform ) {
			// Segments are split on a single backslash, e.g. "Root\UI\Button". The first must name
			// a root object and each later one a direct child. The first match at each level wins,
			// so with duplicate sibling names the earliest is taken.
			foundTransform = null;

			var split = path.Split( '\\' );

			GameObject[] rootGos = scene.GetRootGameObjects();

			Transform foundRootTransform = null;
			foreach ( GameObject rootGo in rootGos ) {
				if ( rootGo.name == split[0] ) {
					foundRootTransform = rootGo.transform;
					break;
				}
			}

			if ( foundRootTransform == null ) {
				return false;
			}

			Transform currentTransform = foundRootTransform;

			if ( split.Length > 1 ) {

				for ( int i = 1; i < split.Length; ++i ) {
					bool wasFound = false;

					for ( int childIndex = 0; childIndex < currentTransform.childCount; ++childIndex ) {
						Transform child = currentTransform.GetChild( childIndex );
						if ( child.name == split[i] ) {
							currentTransform = child;
							wasFound = true;
							break;
						}
					}

					if ( !wasFound ) {
						return false;
					}
				}

				foundTransform = currentTransform;
			} else {
				foundTransform = foundRootTransform;
			}

			return true;
		}

		public static bool IsSceneLoadingOrLoaded(this Scene scene) {
			// The validity check comes first, so the later checks only run on a valid scene.
			if ( !scene.IsValid() ) {
				return false;
			}
			if ( scene.isLoaded ) {
				return true;
			}
			// scenes with root objects are considered to be loading
			if (scene.rootCount > 0) {
				return true;
			}
			// if we are in the middle of loading a scene, we should cover just in case
			if (TalbeVikSceneManagerBhv.HasInstance( false ) && TalbeVikSceneManagerBhv.Instance.IsSceneLoaded(scene.name)) {
				return true;
			}
			return false;
		}
	}
}
