/*
 * Loads and unloads Unity scenes through Addressables and keeps track of them by category and by
 * name. Most public calls only record work: they fill queues of scene loads, categories to unload
 * and coroutine callbacks, and LateUpdate hands each frame's batch to a coroutine. That coroutine
 * runs the callbacks, unloads, loads, and can show a loading scene around the whole step. Additive
 * unloads are the exception and start at once. A counter raised by RequestLoad and lowered by
 * ReleaseLoad counts outstanding work, and the unload-then-load path waits for it to reach zero.
 * After loads finish, scenes are tracked and IScenesLoadedStart components are notified once the
 * main installer has loaded, then EventScenesLoaded fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Game;
using Assets.Code.UI;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using RedExternal;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Scene = UnityEngine.SceneManagement.Scene;
using static Assets.Code.Loading.SceneCategorizationData;

namespace Assets.Code.Loading
{
	public class TalbeVikSceneManagerBhv : SingletonMonoBehaviour<TalbeVikSceneManagerBhv>, IGameModeEnterAsyncPreStart
	{
		/// <summary>
		/// Set only when LateUpdate starts RunLoadingScreen, and cleared at the end of RunLoad;
		/// isLoading reads it.
		/// </summary>
		private Coroutine m_loadingCoroutine;
		/// <summary>
		/// Starts as the scene named by m_loadingSceneName and is reassigned to whichever loading
		/// scene RunLoadingScreen actually shows, so the same coroutine can unload it afterwards.
		/// </summary>
		private Scene m_loadingScene = default;
		/// <summary>
		/// Outstanding-work counter: each scene queued by QueueSceneForLoad adds one that RunLoad
		/// releases after tracking that scene, and RunUnload and RunLoad also bracket their own
		/// steps with a request and a release.
		/// </summary>
		private int m_loadingRequest = 0;
		/// <summary>
		/// Tracked scenes keyed first by category, then by name; UnloadSceneCategory_Internal and
		/// RunUnload read it to decide which scenes to unload.
		/// </summary>
		private Dictionary<SceneCategories, Dictionary<string, Scene>> m_scenesByCategory = new Dictionary<SceneCategories, Dictionary<string, Scene>>();
		/// <summary>
		/// Filled by the Completed handlers of both LoadSceneAsync overloads; UnloadSceneAsync
		/// needs an entry here to unload a scene through Addressables.
		/// </summary>
		private Dictionary<Scene, SceneInstance> m_sceneInstanceByScene = new Dictionary<Scene, SceneInstance>();
		/// <summary>
		/// Per scene name, the objects that asked for it additively; an additive unload only goes
		/// ahead once this set is empty or forced.
		/// </summary>
		private Dictionary<string, HashSet<UnityEngine.Object>> m_AdditiveLoadingSources = new Dictionary<string, HashSet<UnityEngine.Object>>();
		/// <summary>
		/// Names queued but not yet loaded; cleared whenever LateUpdate dispatches a batch and also
		/// as each scene reports loaded.
		/// </summary>
		private HashSet<string> m_loadSceneNameRequests = new HashSet<string>();
		/// <summary>
		/// Same names as the values in m_scenesByCategory, kept flat so IsSceneLoaded is a single
		/// lookup.
		/// </summary>
		private HashSet<string> m_loadedSceneNames = new HashSet<string>();
		/// <summary>
		/// The three callback lists collect coroutines for the next batch only; LateUpdate copies
		/// them into the coroutine it starts and then empties them.
		/// </summary>
		private List<BeforeLoadingScreen> m_beforeLoadingScreenCallbacks = new List<BeforeLoadingScreen>();
		private List<BeforeSceneUnload> m_beforeSceneUnloadCallbacks = new List<BeforeSceneUnload>();
		private List<BeforeSceneLoad> m_beforeSceneLoadCallbacks = new List<BeforeSceneLoad>();
		/// <summary>
		/// Two queues filled between LateUpdate calls; LateUpdate snapshots and clears both each
		/// time it starts a batch.
		/// </summary>
		private Queue<SceneCategories> m_categoriesToUnload = new Queue<SceneCategories>();
		private Queue<SceneLoadData> m_scenesToLoad = new Queue<SceneLoadData>();
		/// <summary>
		/// Handles for scenes loaded from an AssetReference; Add in LoadSceneAsync throws on a
		/// duplicate name, so an entry must be removed when its scene is unloaded.
		/// </summary>
		private Dictionary<string, AsyncOperationHandle<SceneInstance>> m_addressableSceneHandles = new Dictionary<string, AsyncOperationHandle<SceneInstance>>();

		[FormerlySerializedAs("loadingSceneName")]
		public string m_loadingSceneName = "Loading";
		[FormerlySerializedAs("emptyLoadingSceneName")]
		public string m_emptyLoadingSceneName = "EmptyLoading";
		[FormerlySerializedAs("categoryData")]
		public SceneCategorizationData m_categoryData;
		[FormerlySerializedAs("dependencyData")]
		public SceneDependancyData m_dependencyData;
		public string StartingSceneName { get; private set; }

		/// <summary>
		/// Loading-screen progress from 0 to 1, set only inside RunLoadingScreen.
		/// </summary>
		private float m_loadPercentage;
		public static float LoadPercentage { get { return Instance.m_loadPercentage; } }
		/// <summary>
		/// Works as the request flag for the loading-screen path: non-null means LateUpdate runs
		/// RunLoadingScreen with this scene and then resets it to null.
		/// </summary>
		private string m_usedLoadingSceneName;
		/// <summary>
		/// Also true before any instance exists, because HasInstance is asked not to search for
		/// one.
		/// </summary>
		public static bool isLoading { get { return !SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.HasInstance(tryToFind: false) || Instance.m_loadingCoroutine != null; } }
		/// <summary>
		/// False for the whole run of RunLoadingScreen; GameModeEnterAsyncPreStart returns it, so a
		/// mode change waits until the loading scene has been unloaded.
		/// </summary>
		private bool m_readyToEnterNextMode = true;

		/// <summary>
		/// While true, the next SendSceneLoadedEvents call replaces the given list with every open
		/// scene; it is set in Initialize and cleared on first use.
		/// </summary>
		private bool m_initialSceneEvents = true;

		/// <summary>
		/// Receives unload progress and load progress, each from 0 to 1.
		/// </summary>
		private delegate void ProgressCallback(float unloadProgress, float loadProgress);
		public delegate IEnumerator BeforeLoadingScreen();
		public delegate IEnumerator BeforeSceneUnload();
		public delegate IEnumerator BeforeSceneLoad();
		/// <summary>
		/// Per-scene report used inside RunUnload and RunLoad: the scene name and the fraction of
		/// the batch done.
		/// </summary>
		private delegate void SceneChange(string sceneName, float progress);
		/// <summary>
		/// Selects the pass in SendSceneEvent; Awake currently sends nothing, and only Start
		/// reaches IScenesLoadedStart.
		/// </summary>
		private enum SendEventType
		{
			Awake,
			Start,
		}

		/// <summary>
		/// One queued load: a scene name, an optional world offset applied to its root objects
		/// after loading, and an optional AssetReference used instead of the name.
		/// </summary>
		public class SceneLoadData
		{
			public string sceneName;
			public Vector3? offset;
			public AssetReference sceneRef;
			public IResourceLocation location;
		}

		/// <summary>
		/// Startup task. In play mode it returns a state with one pending task, which is removed
		/// only when WaitToCallInitialLoadEvent has tracked the open scenes and queued their
		/// dependencies; outside play mode it reports completion at once.
		/// </summary>
		[SystemStart]
		private OperationExecutionState AsyncLoadScenes()
		{
			if (Application.isPlaying)
			{
				m_loadingScene = SceneManager.GetSceneByName(m_loadingSceneName);

				OperationExecutionState state = new OperationExecutionState();
				state.AddPendingTask("AsyncLoadScenes", "C:\\Jenkins\\workspace\\DD2_Master_Build\\windows_release\\unity\\IronCrown\\Assets\\Code\\Loader\\TalbeVikSceneManagerBhv.cs");
				StartCoroutine(WaitToCallInitialLoadEvent(() => { state.RemovePendingTask("AsyncLoadScenes", "C:\\Jenkins\\workspace\\DD2_Master_Build\\windows_release\\unity\\IronCrown\\Assets\\Code\\Loader\\TalbeVikSceneManagerBhv.cs"); }));

				return state;
			}
			return OperationExecutionState.COMPLETED;
		}

		/// <summary>
		/// Waits until the end of the first frame so scenes opened at launch are listed, then
		/// tracks each of them in priority order from GetAllScenes. For a scene that is not yet
		/// loaded it waits only one frame before tracking it anyway. Dependencies of every initial
		/// scene except DontDestroyOnLoad are then queued, and LateUpdate will load them. Scene
		/// events are deferred until pending installs complete.
		/// </summary>
		private IEnumerator WaitToCallInitialLoadEvent(Action callback)
		{
			yield return new WaitForEndOfFrame();

			List<Scene> initialScenes = GetAllScenes();

			foreach (Scene s in initialScenes)
			{
				LogTalbeVikSceneMgr("TALBEVIK_SCENE Initial : " + s.name);
			}

			for (int i = 0; i < initialScenes.Count; i++)
			{
				Scene scene = initialScenes[i];
				if (scene.isLoaded != true)
				{
					LogTalbeVikSceneMgr("TALBEVIK_SCENE Loading : " + scene.name);

					yield return null;
				}
				else
				{
					LogTalbeVikSceneMgr("TALBEVIK_SCENE Loaded : " + scene.name);
				}
				TrackScene(scene);
			}

			for (int i = 0; i < initialScenes.Count; i++)
			{
				if (initialScenes[i].name != "DontDestroyOnLoad")
				{
					QueueDependantScenes(initialScenes[i].name);
				}
			}

			// The callback is invoked after the registration, so the startup task finishes with
			// the install callback already in place.
			Globals.RegisterPendingInstallsCompleteCallback(() => { OnGameSystemsLoaded(initialScenes); });
			callback.Invoke();
		}

		/// <summary>
		/// Sends the first scene events only when every open scene is loaded and the set of open
		/// scene names matches the initial set. If the count differs or any current name is missing
		/// from the initial list, it returns without sending; RunLoad sends events after any load
		/// it runs.
		/// </summary>
		private void OnGameSystemsLoaded(List<Scene> initialScenes)
		{
			if (CheckAllScenesLoaded(includeScenesToLoad: false))
			{
				List<Scene> newScenes = GetAllScenes();
				if (initialScenes.Count == newScenes.Count)
				{
					// Name-only comparison: with equal counts, each current scene name must appear
					// somewhere in the initial list.
					for (int i = newScenes.Count - 1; i > -1; i--)
					{
						bool same = false;
						for (int j = initialScenes.Count - 1; j > -1; j--)
						{
							if (newScenes[i].name == initialScenes[j].name)
							{
								same = true;
								break;
							}
						}

						if (!same)
						{
							return;
						}
					}
				}
				else
				{
					return;
				}
				LogTalbeVikSceneMgr("SendSceneLoadedEvents from OnGameSystemsLoaded");
				SendSceneLoadedEvents(newScenes, isAdditiveLoad: false);
			}
		}

		/// <summary>
		/// Records the first open scene as StartingSceneName and starts listening to Unity's scene
		/// loaded and unloaded events, which keep the tracking tables current. Outside play mode
		/// nothing is subscribed.
		/// </summary>
		[RunInMainThread]
		protected override void Initialize()
		{
			base.Initialize();

			if (!Application.isPlaying)
			{
				return;
			}

			m_initialSceneEvents = true;

			StartingSceneName = Application.isPlaying ? SceneManager.GetSceneAt(0).name : null;

			SceneManager.sceneLoaded += SceneManager_sceneLoaded;
			SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
		}

		/// <summary>
		/// Unsubscribes from the scene events and empties the source and loaded-name tables; the
		/// category table and the queues are left as they are.
		/// </summary>
		protected override void DoShutdown()
		{
			SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
			SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;

			m_AdditiveLoadingSources.Clear();
			m_loadedSceneNames.Clear();
		}

		/// <summary>
		/// Returns if the scene is or will be loaded (including additive loads)
		/// </summary>
		/// <param name="sceneName"></param>
		/// <returns></returns>
		public bool IsSceneLoading(string sceneName)
		{
			// Checks the pending request set first, then the queue, then whether Unity already
			// knows the scene by name; a scene that is still loading can already be valid there.
			if (m_loadSceneNameRequests.Contains(sceneName))
			{
				return true;
			}

			foreach (SceneLoadData scene in m_scenesToLoad)
			{
				if (scene.sceneName == sceneName)
				{
					return true;
				}
			}

			Scene loadedScene = SceneManager.GetSceneByName(sceneName);
			if (loadedScene.IsValid())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only tracked scenes count, so this can be false while IsSceneLoading is true.
		/// </summary>
		public bool IsSceneLoaded(string sceneName)
		{
			return m_loadedSceneNames.Contains(sceneName);
		}

		/// <summary>
		/// Tracks a scene by its own name.
		/// </summary>
		private void TrackScene(Scene scene)
		{
			TrackScene(scene.name, scene);
		}

		/// <summary>
		/// Files the scene under the category that m_categoryData gives for its name. The category
		/// entry is created even when the name turns out to be empty, and a name already tracked is
		/// ignored, so a second load event for it changes nothing. When only a name is given, the
		/// stored Scene is the default value.
		/// </summary>
		private void TrackScene(string sceneName, Scene scene = default(Scene))
		{
			SceneCategories category = m_categoryData.GetCategoryForScene(sceneName);
			if (!m_scenesByCategory.ContainsKey(category))
			{
				m_scenesByCategory.Add(category, new Dictionary<string, Scene>());
			}

			if (sceneName.IsNullOrEmpty() || m_scenesByCategory[category].ContainsKey(sceneName))
			{
				return;
			}

			m_scenesByCategory[category][sceneName] = scene;
			m_loadedSceneNames.Add(sceneName);
		}

		/// <summary>
		/// Removes the scene from its category and from the loaded names; the category entry itself
		/// stays, even when it becomes empty.
		/// </summary>
		private void UntrackScene(Scene scene)
		{
			SceneCategories category = m_categoryData.GetCategoryForScene(scene.name);
			if (m_scenesByCategory.ContainsKey(category) && m_scenesByCategory[category].ContainsKey(scene.name))
			{
				m_scenesByCategory[category].Remove(scene.name);
			}

			m_loadedSceneNames.Remove(scene.name);
		}

		/// <summary>
		/// Loading scenes are skipped, so they never enter the category table and a category unload
		/// cannot remove them.
		/// </summary>
		private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			if (scene.name == m_loadingSceneName || scene.name == m_emptyLoadingSceneName)
			{
				return;
			}
			// The request is cleared as soon as Unity reports the load, before RunLoad has
			// finished with the scene.
			m_loadSceneNameRequests.Remove(scene.name);

			TrackScene(scene);
		}

		/// <summary>
		/// Mirrors the loaded handler: the two loading scenes are never untracked because they were
		/// never tracked.
		/// </summary>
		private void SceneManager_sceneUnloaded(Scene scene)
		{
			if (scene.name == m_loadingSceneName || scene.name == m_emptyLoadingSceneName)
			{
				return;
			}

			UntrackScene(scene);
		}

		/// <summary>
		/// Replaces every game scene with the given one, using the empty loading scene as cover.
		/// </summary>
		public static void LoadScene(
			string sceneName,
			BeforeLoadingScreen beforeLoadingScreenCallback = null,
			BeforeSceneUnload beforeSceneUnloadCallback = null,
			BeforeSceneLoad beforeSceneLoadCallback = null)
		{
			Instance.LoadScene_Internal(
				sceneName,
				beforeLoadingScreenCallback,
				beforeSceneUnloadCallback,
				beforeSceneLoadCallback);
		}

		/// <summary>
		/// Setting m_usedLoadingSceneName makes the next LateUpdate choose the loading-screen path.
		/// All scenes in AllGame categories are queued for unload, and the new scene is loaded with
		/// this component as its source, so it counts as held by the manager.
		/// </summary>
		private void LoadScene_Internal(
			string sceneName,
			BeforeLoadingScreen beforeLoadingScreenCallback = null,
			BeforeSceneUnload beforeSceneUnloadCallback = null,
			BeforeSceneLoad beforeSceneLoadCallback = null)
		{
			m_usedLoadingSceneName = m_emptyLoadingSceneName;

			if (beforeLoadingScreenCallback != null)
			{
				m_beforeLoadingScreenCallbacks.Add(beforeLoadingScreenCallback);
			}

			UnloadSceneCategory_Internal(SceneCategories.AllGame, beforeSceneUnloadCallback);

			LoadSceneAdditively_Internal(
				sceneName,
				gameObject,
				beforeSceneLoadCallback);
		}

		/// <summary>
		/// Same as LoadScene but shows the loading scene named by m_loadingSceneName, which also
		/// drives LoadPercentage.
		/// </summary>
		public static void LoadSceneWithLoadingScreen(
			string sceneName,
			BeforeLoadingScreen beforeLoadingScreenCallback = null,
			BeforeSceneUnload beforeSceneUnloadCallback = null,
			BeforeSceneLoad beforeSceneLoadCallback = null)
		{
			Instance.LoadSceneWithLoadingScreen_Internal(
				sceneName,
				beforeLoadingScreenCallback,
				beforeSceneUnloadCallback,
				beforeSceneLoadCallback);
		}

		/// <summary>
		/// Differs from LoadScene_Internal only in which loading scene name is recorded for
		/// LateUpdate.
		/// </summary>
		private void LoadSceneWithLoadingScreen_Internal(
			string sceneName,
			BeforeLoadingScreen beforeLoadingScreenCallback = null,
			BeforeSceneUnload beforeSceneUnloadCallback = null,
			BeforeSceneLoad beforeSceneLoadCallback = null)
		{
			m_usedLoadingSceneName = m_loadingSceneName;

			if (beforeLoadingScreenCallback != null)
			{
				m_beforeLoadingScreenCallbacks.Add(beforeLoadingScreenCallback);
			}

			UnloadSceneCategory_Internal(SceneCategories.AllGame, beforeSceneUnloadCallback);
			LoadSceneAdditively_Internal(sceneName, gameObject, beforeSceneLoadCallback);
		}

		// beforeSceneLoadCallback is only called after the scene is queued to load, so it's not guaranteed every time after calling this function per say
		// because it will only be called if it's not already loaded or queued to load etc.
		public static bool LoadSceneAdditively(
			string sceneName,
			UnityEngine.Object source = null,
			BeforeSceneLoad beforeSceneLoadCallback = null,
			Vector3? offset = null)
		{
			return Instance.LoadSceneAdditively_Internal(sceneName, source, beforeSceneLoadCallback, offset);
		}


		/// <summary>
		/// Loads the scene from an Addressables reference; sceneName is the key used for tracking
		/// and for the source table.
		/// </summary>
		public static bool LoadSceneAdditively(
			AssetReference assetRef,
			string sceneName,
			UnityEngine.Object source = null,
			Vector3? offset = null)
		{
			return Instance.LoadSceneAdditively_Internal(sceneName, source, null, offset, assetRef);
		}


		/// <summary>
		/// The location is stored on the queued SceneLoadData; loading itself goes through the name
		/// or the asset reference.
		/// </summary>
		public static bool LoadSceneAdditively(
			IResourceLocation location,
			string sceneName,
			UnityEngine.Object source,
			Vector3? offset = null)
		{
			return Instance.LoadSceneAdditively_Internal(sceneName, source, null, offset, null, location);
		}

		/// <summary>
		/// The source is recorded before the loaded check, so a caller asking for a scene that is
		/// already loaded still holds it and must release it with UnloadAdditiveScene. Returns
		/// false for an already loaded scene and true once the scene and its dependencies are
		/// queued. A null source still creates an empty source set for the name.
		/// </summary>
		private bool LoadSceneAdditively_Internal(
			string sceneName,
			UnityEngine.Object source,
			BeforeSceneLoad beforeSceneLoadCallback = null,
			Vector3? offset = null,
			AssetReference assetRef = null,
			IResourceLocation location = null)
		{
			HashSet<UnityEngine.Object> sources;
			if (!m_AdditiveLoadingSources.TryGetValue(sceneName, out sources))
			{
				sources = new HashSet<UnityEngine.Object>();
				m_AdditiveLoadingSources.Add(sceneName, sources);
			}
			if (source != null)
			{
				sources.Add(source);
			}

			if (beforeSceneLoadCallback != null)
			{
				m_beforeSceneLoadCallbacks.Add(beforeSceneLoadCallback);
			}

			RedDebug.Log(TextBasedEditorPrefsBaseType.SCENE_MANAGER_TAG, "Requested to load " + sceneName + " scene additively", gameObject);

			if (m_loadedSceneNames.Contains(sceneName))
			{
				return false;
			}

			QueueSceneForLoad(sceneName, offset, assetRef, location);
			QueueDependantScenes(sceneName);

			return true;
		}

		/// <summary>
		/// Queues, for the next LateUpdate, every tracked category whose flags are all contained in
		/// the given category.
		/// </summary>
		public static void UnloadSceneCategory(SceneCategories sceneCategory, BeforeSceneUnload beforeSceneUnloadCallback = null)
		{
			Instance.UnloadSceneCategory_Internal(sceneCategory, beforeSceneUnloadCallback);
		}

		private void UnloadSceneCategory_Internal(SceneCategories sceneCategory, BeforeSceneUnload beforeSceneUnloadCallback = null)
		{
			if (beforeSceneUnloadCallback != null)
			{
				m_beforeSceneUnloadCallbacks.Add(beforeSceneUnloadCallback);
			}

			foreach (KeyValuePair<SceneCategories, Dictionary<string, Scene>> sceneCategoryPair in m_scenesByCategory)
			{
				// The mask test keeps a tracked category only if all of its bits are inside the
				// requested value; a category sharing just some bits with it is not unloaded. The
				// Contains check stops a category from being queued twice in one frame.
				if ((sceneCategoryPair.Key & sceneCategory) == sceneCategoryPair.Key && m_scenesByCategory.ContainsKey(sceneCategoryPair.Key) && !m_categoriesToUnload.Contains(sceneCategoryPair.Key))
				{
					m_categoriesToUnload.Enqueue(sceneCategoryPair.Key);
				}
			}
		}

		/// <summary>
		/// Drops one source's hold on an additive scene, unloading it when no holder is left;
		/// forceUnload ignores other holders.
		/// </summary>
		public static bool UnloadAdditiveScene(string sceneName, UnityEngine.Object source, bool forceUnload = false)
		{
			return Instance.UnloadAdditiveScene_Internal(sceneName, source, forceUnload);
		}

		/// <summary>
		/// Unloads regardless of which objects asked for the scene.
		/// </summary>
		public static bool UnloadAdditiveSceneByForce(string sceneName)
		{
			return Instance.UnloadAdditiveScene_Internal(sceneName, null, true);
		}

		/// <summary>
		/// Returns true whenever the scene was tracked as loaded, even when other sources still
		/// hold it and nothing is unloaded. A scene with no source entry at all is unloaded at
		/// once. Example: two sources hold a scene; the first call removes one and leaves one, so
		/// nothing unloads; the second empties the set and the scene is unloaded.
		/// </summary>
		private bool UnloadAdditiveScene_Internal(string sceneName, UnityEngine.Object source, bool forceUnload)
		{
			bool unloaded = false;
			if (m_loadedSceneNames.Contains(sceneName))
			{
				Scene scene = SceneManager.GetSceneByName(sceneName);

				bool unloadScene = true;
				HashSet<UnityEngine.Object> sources;
				if (m_AdditiveLoadingSources.TryGetValue(sceneName, out sources))
				{
					unloadScene = false;
					if (forceUnload)
					{
						sources.Clear();
					}
					else
					{
						sources.Remove(source);
					}

					if (sources.Count == 0)
					{
						unloadScene = true;
					}
				}

				if (unloadScene)
				{
					// Unloading the scene instance also releases its addressable handle.
					UnloadSceneAsync(scene);
					// Dropping the entry lets the same name be loaded from its AssetReference
					// again without Add throwing.
					m_addressableSceneHandles.Remove(sceneName);
				}

				unloaded = true;
			}
			else
			{
				Debug.LogWarningFormat("Attempted to unload {0} scene which was never loaded.", sceneName);
			}

			return unloaded;
		}

		/// <summary>
		/// Queues the scene only if it is neither tracked nor already requested, queued or known to
		/// Unity, so repeated requests in one frame add one entry. Each queued scene raises the
		/// work counter once, and RunLoad lowers it after tracking that scene.
		/// </summary>
		private void QueueSceneForLoad(string sceneName, Vector3? offset, AssetReference assetRef, IResourceLocation loc)
		{
			if (!IsSceneLoaded(sceneName) && !IsSceneLoading(sceneName))
			{
				RequestLoad();
				m_loadSceneNameRequests.Add(sceneName);

				m_scenesToLoad.Enqueue(new SceneLoadData
				{
					sceneName = sceneName,
					offset = offset,
					sceneRef = assetRef,
					location = loc
				});
			}
		}

		/// <summary>
		/// Queues the names the dependency data returns, with no offset or asset reference.
		/// QueueSceneForLoad does not queue dependencies itself, so only those names are added.
		/// </summary>
		private void QueueDependantScenes(string sceneName)
		{
			string[] dependencies = m_dependencyData.GetSceneDependenciesToLoad(sceneName);
			foreach (string dependency in dependencies)
			{
				QueueSceneForLoad(dependency, null, null, null);
			}
		}

		/// <summary>
		/// Dispatches at most one batch per frame, in priority order: a loading-screen request
		/// first, then any queued unloads (with loads if some are queued), then loads alone. Each
		/// branch copies the queues and callback lists into the coroutine and then clears them, so
		/// requests made after this point go into the next batch. A plain load runs as additive;
		/// the loading-screen and unload paths load as non-additive. Callbacks of a kind the chosen
		/// branch does not use are cleared without running.
		/// </summary>
		private void LateUpdate()
		{
			if (m_usedLoadingSceneName != null)
			{
				LogTalbeVikSceneMgr("Start RunLoadingScreen");

				m_loadingCoroutine = StartCoroutine(RunLoadingScreen(
					m_usedLoadingSceneName,
					new List<SceneCategories>(m_categoriesToUnload),
					new List<SceneLoadData>(m_scenesToLoad),
					m_beforeLoadingScreenCallbacks.Copy(),
					m_beforeSceneUnloadCallbacks.Copy(),
					m_beforeSceneLoadCallbacks.Copy()));

				m_scenesToLoad.Clear();
				m_loadSceneNameRequests.Clear();
				m_categoriesToUnload.Clear();
				m_beforeLoadingScreenCallbacks.Clear();
				m_beforeSceneLoadCallbacks.Clear();
				m_beforeSceneUnloadCallbacks.Clear();
				m_usedLoadingSceneName = null;
			}
			else if (m_categoriesToUnload.Count > 0)
			{
				if (m_scenesToLoad.Count > 0)
				{
					LogTalbeVikSceneMgr("Start RunUnloadThenLoadScene");

					StartCoroutine(RunUnloadThenLoadScene(
						new List<SceneCategories>(m_categoriesToUnload),
						new List<SceneLoadData>(m_scenesToLoad),
						m_beforeSceneUnloadCallbacks.Copy(),
						m_beforeSceneLoadCallbacks.Copy(),
						null));
				}
				else
				{
					LogTalbeVikSceneMgr("Start RunUnload");

					StartCoroutine(RunUnload(
						new List<SceneCategories>(m_categoriesToUnload),
						m_beforeSceneUnloadCallbacks.Copy()));
				}

				m_scenesToLoad.Clear();
				m_loadSceneNameRequests.Clear();
				m_categoriesToUnload.Clear();
				m_beforeLoadingScreenCallbacks.Clear();
				m_beforeSceneLoadCallbacks.Clear();
				m_beforeSceneUnloadCallbacks.Clear();
			}
			else if (m_scenesToLoad.Count > 0)
			{
				LogTalbeVikSceneMgr("Start RunLoad");

				StartCoroutine(RunLoad(new List<SceneLoadData>(m_scenesToLoad), true, new List<BeforeSceneLoad>(m_beforeSceneLoadCallbacks)));

				m_scenesToLoad.Clear();
				m_loadSceneNameRequests.Clear();
				m_categoriesToUnload.Clear();
				m_beforeLoadingScreenCallbacks.Clear();
				m_beforeSceneLoadCallbacks.Clear();
				m_beforeSceneUnloadCallbacks.Clear();
			}
		}

		/// <summary>
		/// Runs the before-loading-screen callbacks, shows the loading scene if it is not already
		/// open, runs the unload-then-load step with progress reported, then unloads the loading
		/// scene. Each callback is stepped with MoveNext once per frame, so the values it yields
		/// are not waited on; every step takes exactly one frame.
		/// </summary>
		private IEnumerator RunLoadingScreen(
			string usedLoadingSceneName,
			List<SceneCategories> categoriesToUnload,
			List<SceneLoadData> scenesToLoad,
			List<BeforeLoadingScreen> beforeLoadingScreenCallbacks,
			List<BeforeSceneUnload> beforeSceneUnloadCallbacks,
			List<BeforeSceneLoad> beforeSceneLoadCallbacks)
		{
			m_readyToEnterNextMode = false;

			foreach (BeforeLoadingScreen beforeLoadingScreenCallback in beforeLoadingScreenCallbacks)
			{
				IEnumerator callbackEnumerator = beforeLoadingScreenCallback();
				while (callbackEnumerator.MoveNext())
				{
					LogTalbeVikSceneMgr("RunLoadingScreen beforeLoadingCallbacks tick");
					yield return null;
				}
			}

			// Show the loading screen
			m_loadPercentage = 0;

			// The loading scene is loaded through LoadSceneAsync, so its SceneInstance is recorded
			// and UnloadSceneAsync can later unload it.
			RedDebug.Log(TextBasedEditorPrefsBaseType.SCENE_MANAGER_TAG, "Show loading screen", gameObject);

			if (!m_loadingScene.isLoaded)
			{
				AsyncOperationHandle<SceneInstance> sceneLoadOp = LoadSceneAsync(usedLoadingSceneName, LoadSceneMode.Additive);

				do
				{
					LogTalbeVikSceneMgr("RunLoadingScreen load loadingScene tick");
					yield return null;
				}
				while (!sceneLoadOp.IsDone);
			}
			m_loadingScene = SceneManager.GetSceneByName(usedLoadingSceneName);

			// Allow time for the scene setup to run
			yield return null;

			// Unload progress counts for 30% and load progress for 70% of LoadPercentage. Example:
			// with unloading done (1) and 2 of 4 scenes loaded (0.5), the value is 0.3 + 0.35 =
			// 0.65.
			LogTalbeVikSceneMgr("Start RunUnloadThenLoadScene");

			// Do unloading and loading of desired scene(s)
			yield return RunUnloadThenLoadScene(
				categoriesToUnload,
				scenesToLoad,
				beforeSceneUnloadCallbacks,
				beforeSceneLoadCallbacks,
				(float unloadProgress, float loadProgress) =>
				{
					m_loadPercentage = (unloadProgress * 0.3f) + (loadProgress * 0.7f);
				});
			// Hide the loading screen
			RedDebug.Log(TextBasedEditorPrefsBaseType.SCENE_MANAGER_TAG, "Hide loading screen", gameObject);

			// The loading scene must stop being active before this point; RunUnloadThenLoadScene
			// has already made another scene active.
			LogTalbeVikSceneMgr(string.Format("Start Unload of {0}", m_loadingScene));

			AsyncOperationHandle unloadOp = UnloadSceneAsync(m_loadingScene);
			do
			{
				yield return null;
			}
			while (!unloadOp.IsDone);

			LogTalbeVikSceneMgr(string.Format("Finished Unload of {0}", m_loadingScene));
			m_readyToEnterNextMode = true;
		}

		/// <summary>
		/// Lets a game mode change proceed only when no loading screen is running.
		/// </summary>
		public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
		{
			return m_readyToEnterNextMode;
		}

		/// <summary>
		/// Unloads the categories, frees unused assets, loads the queued scenes as non-additive,
		/// then waits until every open scene is loaded, more than one scene is open and the work
		/// counter is back to zero. With a progress callback, the unload phase reports (progress,
		/// 0) and the load phase reports (1, progress).
		/// </summary>
		private IEnumerator RunUnloadThenLoadScene(
			List<SceneCategories> categoriesToUnload,
			List<SceneLoadData> scenesToLoad,
			List<BeforeSceneUnload> beforeSceneUnloadCallbacks,
			List<BeforeSceneLoad> beforeSceneLoadCallbacks,
			ProgressCallback progressCallback = null)
		{
			if (progressCallback == null)
			{
				yield return RunUnload(
					categoriesToUnload,
					beforeSceneUnloadCallbacks);
			}
			else
			{
				yield return RunUnload(
					categoriesToUnload,
					beforeSceneUnloadCallbacks,
					(string sceneName, float progress) =>
					{
						progressCallback.Invoke(progress, 0);
					});
			}

			// Runs after the unload finishes and before the new scenes load, so assets used only
			// by the unloaded scenes can be freed first.
			AsyncOperation asyncOp = Resources.UnloadUnusedAssets();
			do
			{
				yield return null;
			} while (!asyncOp.isDone);

			yield return null;

			if (progressCallback == null)
			{
				yield return RunLoad(
					scenesToLoad,
					false,
					beforeSceneLoadCallbacks);
			}
			else
			{
				yield return RunLoad(
					scenesToLoad,
					false,
					beforeSceneLoadCallbacks,
					(string sceneName, float loadProgress) =>
					{
						progressCallback.Invoke(1f, loadProgress);
					});
			}

			// Each scene is waited on in turn until Unity reports it loaded.
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				while (!scene.isLoaded)
				{
					yield return null;
				}
			}

			// Waits until at least one scene besides the loading scene is open.
			while (SceneManager.sceneCount <= 1)
			{
				yield return null;
			}

			// if the active scene is the loading scene, set another scene as active so the loading scene can unload
			if (SceneManager.GetActiveScene() == m_loadingScene)
			{
				// Picks the first open scene that is not the loading scene.
				for (int i = 0; i < SceneManager.sceneCount; i++)
				{
					Scene scene = SceneManager.GetSceneAt(i);
					if (scene != m_loadingScene)
					{
						SceneManager.SetActiveScene(scene);
						break;
					}
				}
			}

			// wait until the loading request is cleared (i.e. the installs are complete and their callbacks are processed)
			do
			{
				// Do-while form waits at least one frame even if the counter is already zero.
				yield return null;
			} while (m_loadingRequest > 0);
		}

		/// <summary>
		/// Gathers the tracked scenes of every given category before any callbacks run, so scenes
		/// tracked during the callbacks are not included. Each scene except DontDestroyOnLoad is
		/// unloaded one after another inside its own request/release pair, and its sources and
		/// addressable handle are dropped first. Every category passed in must already exist in
		/// m_scenesByCategory.
		/// </summary>
		private IEnumerator RunUnload(
			List<SceneCategories> categoriesToUnload,
			List<BeforeSceneUnload> beforeSceneUnloadCallbacks,
			SceneChange updateCallback = null)
		{
			List<Scene> scenesToUnload = new List<Scene>();
			foreach (SceneCategories category in categoriesToUnload)
			{
				scenesToUnload.AddRange(m_scenesByCategory[category].Values);
			}

			// Also discards any categories queued since LateUpdate took its snapshot.
			m_categoriesToUnload.Clear();

			foreach (BeforeSceneUnload beforeSceneUnloadCallback in beforeSceneUnloadCallbacks)
			{
				IEnumerator callbackEnumerator = beforeSceneUnloadCallback();
				while (callbackEnumerator.MoveNext())
				{
					yield return null;
				}
			}

			int unloadCount = 0;

			foreach (Scene scene in scenesToUnload)
			{
				if (scene.name != "DontDestroyOnLoad")
				{
					RequestLoad();

					string sceneName = scene.name;

					if (m_AdditiveLoadingSources.ContainsKey(sceneName))
					{
						m_AdditiveLoadingSources.Remove(sceneName);
					}
					m_addressableSceneHandles.Remove(sceneName);

					AsyncOperationHandle unloadOp = UnloadSceneAsync(scene);
					do
					{
						yield return null;
					} while (!unloadOp.IsDone);

					unloadCount++;

					if (updateCallback != null)
					{
						// Fraction of the gathered list done. Example: the third of four scenes
						// reports 3 / 4 = 0.75.
						updateCallback.Invoke(sceneName, 1f * unloadCount / scenesToUnload.Count);
					}

					ReleaseLoad();
				}
			}
		}

		/// <summary>
		/// Starts every load at once and waits until all handles are done, then runs the
		/// before-load callbacks, tracks each scene, applies offsets and finally sends scene
		/// events. With an empty list the wait ends at once and the callback is never called.
		/// </summary>
		private IEnumerator RunLoad(
			List<SceneLoadData> scenesToLoad,
			bool isAdditiveLoad,
			List<BeforeSceneLoad> beforeSceneLoadCallbacks,
			SceneChange updateCallback = null)
		{
			int numScenesToLoad = scenesToLoad.Count;
			int numScenesLoaded = 0;

			List<AsyncOperationHandle<SceneInstance>> loadQueue = new List<AsyncOperationHandle<SceneInstance>>();
			string[] sceneNamesLoading = new string[scenesToLoad.Count];

			for (int i = 0; i < scenesToLoad.Count; i++)
			{
				// The out name comes from the load data or the handle's debug name and is used for
				// logging; the real scene name is taken from the completed result below.
				AsyncOperationHandle<SceneInstance> asyncOp = LoadSceneAsync(scenesToLoad[i], out string sceneName, LoadSceneMode.Additive);

				if (!asyncOp.IsValid())
				{
					Debug.LogError("Invalid load for " + sceneName + ".");
				}

				RedDebug.Log(TextBasedEditorPrefsBaseType.SCENE_MANAGER_TAG, "Loading scene " + sceneName, gameObject);

				loadQueue.Add(asyncOp);

				int cachedIndex = i;
				// Stores the actual scene name by queue index so the scene can be found after all
				// loads finish, and reports progress in completion order. Example: with three
				// scenes, the second completion reports 2 / 3 whatever its index.
				asyncOp.Completed += (AsyncOperationHandle<SceneInstance> op) =>
				{
					string loadedSceneName = op.Result.Scene.name;
					sceneNamesLoading[cachedIndex] = loadedSceneName;

					numScenesLoaded += 1;
					updateCallback?.Invoke(loadedSceneName, 1f * numScenesLoaded / numScenesToLoad);
				};
			}

			while (true)
			{
				bool done = true;
				foreach (AsyncOperationHandle<SceneInstance> asyncOp in loadQueue)
				{
					if (!asyncOp.IsDone)
					{
						done = false;
						break;
					}
				}

				if (done)
				{
					break;
				}
				else
				{
					yield return null;
				}
			}

			// These callbacks run after the scenes have loaded but before they are tracked and
			// before any events are sent.
			foreach (BeforeSceneLoad beforeSceneLoadCallback in beforeSceneLoadCallbacks)
			{
				IEnumerator callbackEnumerator = beforeSceneLoadCallback();
				while (callbackEnumerator.MoveNext())
				{
					yield return null;
				}
			}

			// Do final setup and then release the queue
			List<Scene> scenes = new List<Scene>(scenesToLoad.Count);
			for (int j = 0; j < scenesToLoad.Count; j++)
			{
				SceneLoadData sceneLoadData = scenesToLoad[j];
				// Looks the scene up by the name recorded when its load completed.
				Scene loadedScene = SceneManager.GetSceneByName(sceneNamesLoading[j]);
				scenes.Add(loadedScene);
				TrackScene(loadedScene);

				// Do final setup
				if (sceneLoadData.offset != null)
				{
					// Make a separate copy of the list so that we can keep transform updates from moving kinematic rigidbodies
					GameObject[] rootGameObjects = loadedScene.GetRootGameObjects();
					// Non-kinematic bodies are made kinematic for the move and restored
					// afterwards; bodies that were already kinematic are dropped from the list so
					// they stay kinematic.
					foreach (GameObject rootGameObject in rootGameObjects)
					{
						List<Rigidbody> rigidbodies = new List<Rigidbody>(rootGameObject.GetComponentsInChildren<Rigidbody>());
						for (int k = rigidbodies.Count - 1; k > -1; k--)
						{
							if (rigidbodies[k].isKinematic)
							{
								rigidbodies.RemoveAt(k);
							}
							else
							{
								rigidbodies[k].isKinematic = true;
							}
						}

						rootGameObject.transform.position += sceneLoadData.offset.Value;

						// Reset kinematic
						for (int k = rigidbodies.Count - 1; k > -1; k--)
						{
							// Only bodies this loop switched are switched back.
							rigidbodies[k].isKinematic = false;
						}
					}
				}

				RedDebug.Log(TextBasedEditorPrefsBaseType.SCENE_MANAGER_TAG, sceneLoadData.sceneName + " loaded", gameObject);
				// Balances the RequestLoad made when this scene was queued.
				ReleaseLoad();
			}

			// Keeps the counter above zero while events are being scheduled, so the loop waiting
			// for zero cannot end in between.
			RequestLoad();

			LogTalbeVikSceneMgr("SendSceneLoadedEvents from RunLoad");

			SendSceneLoadedEvents(scenes, isAdditiveLoad);

			ReleaseLoad();

			// Clears isLoading even when this load is one step inside RunLoadingScreen, before the
			// loading scene is unloaded.
			m_loadingCoroutine = null;
		}

		/// <summary>
		/// Lists Unity's open scenes sorted by ascending category priority. This object's own scene
		/// is put first when SceneManager does not list it, as with the DontDestroyOnLoad scene.
		/// </summary>
		private List<Scene> GetAllScenes()
		{
			List<Scene> scenes = new List<Scene>();
			int sceneCount = SceneManager.sceneCount;

			for (int i = 0; i < sceneCount; i++)
			{
				scenes.Add(SceneManager.GetSceneAt(i));
			}

			scenes.Sort((sceneA, sceneB) => m_categoryData.GetPriorityForScene(sceneA.name).CompareTo(
				m_categoryData.GetPriorityForScene(sceneB.name)));

			if (!scenes.Contains(gameObject.scene))
			{
				scenes.Insert(0, gameObject.scene);
			}
			return scenes;
		}

		/// <summary>
		/// Requests for more loading to happen, blocking the sending of scene loaded events
		/// and blocking the target game mode from entering until all requests have been lifted.
		/// Not to be confused with scene loading requests.
		/// </summary>
		private void RequestLoad()
		{
			// Paired with ReleaseLoad; RunUnloadThenLoadScene waits for this to return to zero.
			m_loadingRequest++;
			RedDebug.Log(TextBasedEditorPrefsBaseType.SCENE_MANAGER_TAG, string.Format("Request load, total={0}", m_loadingRequest), gameObject);
		}

		/// <summary>
		/// Releases a previously requested load.
		/// </summary>
		private void ReleaseLoad()
		{
			m_loadingRequest--;
			RedDebug.Log(TextBasedEditorPrefsBaseType.SCENE_MANAGER_TAG, string.Format("Release load, total={0}", m_loadingRequest), gameObject);
		}

		/// <summary>
		/// Sends scene events for every open scene as a non-additive load.
		/// </summary>
		public void SendSceneLoadedEvents()
		{
			List<Scene> scenes = GetAllScenes();
			SendSceneLoadedEvents(scenes, false);
		}

		/// <summary>
		/// The first call after Initialize always covers all open scenes, whatever list is passed.
		/// </summary>
		private void SendSceneLoadedEvents(List<Scene> scenes, bool isAdditiveLoad)
		{
			if (m_initialSceneEvents)
			{
				scenes = GetAllScenes();
				m_initialSceneEvents = false;
			}
			StartCoroutine(SendSceneLoadedEvents_Routine(scenes, isAdditiveLoad));
		}

		/// <summary>
		/// Waits for the main installer to reach Loaded, then runs an Awake pass over every scene,
		/// then a Start pass, then raises EventScenesLoaded. Because each pass covers all scenes
		/// before the next begins, every scene has finished one pass before any scene starts the
		/// next.
		/// </summary>
		private IEnumerator SendSceneLoadedEvents_Routine(List<Scene> scenes, bool isAdditiveLoad)
		{
			while (Globals.MainInstaller.State != InstallerState.Loaded)
			{
				yield return null;
			}

			foreach (Scene scene in scenes)
			{
				SendSceneEvent(scene, SendEventType.Awake);
			}

			foreach (Scene scene in scenes)
			{
				SendSceneEvent(scene, SendEventType.Start);
			}

			EventScenesLoaded.Trigger(scenes, isAdditiveLoad);
		}

		/// <summary>
		/// Invalid scenes, such as a default Scene, are skipped.
		/// </summary>
		private void SendSceneEvent(Scene scene, SendEventType eventType)
		{
			if (!scene.IsValid())
			{
				return;
			}

			GameObject[] rootGameObjects = scene.GetRootGameObjects();
			foreach (GameObject rootGameObject in rootGameObjects)
			{
				switch (eventType)
				{
					case SendEventType.Awake:
						break;
					case SendEventType.Start:
						// Includes inactive objects, so disabled components are notified too.
						IScenesLoadedStart[] loadedStarts = rootGameObject.GetComponentsInChildren<IScenesLoadedStart>(true);
						foreach (IScenesLoadedStart loadedStart in loadedStarts)
						{
							loadedStart.OnScenesLoadedStart();
						}
						break;
					default:
						Debug.LogError(string.Format("{0} not found", eventType));
						break;
				}
			}
		}

		/// <summary>
		/// Go through every scene that needs to load (optional) as well as every scene currently
		/// in memory, and return whether or not every scene has been fully loaded.
		/// This helps ensure that no Updates() are run before all scenes have loaded.
		/// </summary>
		public bool CheckAllScenesLoaded(bool includeScenesToLoad)
		{
			// The queue check is optional; the loop below looks only at scenes Unity already has
			// open.
			if (includeScenesToLoad && m_scenesToLoad.Count > 0)
			{
				return false;
			}

			int num_scenes = SceneManager.sceneCount;
			for (int i = 0; i < num_scenes; i++)
			{
				if (!SceneManager.GetSceneAt(i).isLoaded)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes to the GameModeFlow file log only when the editor preference for scene-loading
		/// logs is on.
		/// </summary>
		private void LogTalbeVikSceneMgr(string log)
		{
			if (TextBasedEditorPrefsBaseType.LOG_TALBEVIK_SCENE_LOADING.GetValue())
			{
				LogToFileUtils.AppendToLog("GameModeFlow", "TalbeVikSceneMgr : " + log);
			}
		}

		#region Addressables

		/// <summary>
		/// Without an asset reference the scene is loaded by its name as an Addressables address.
		/// With one, the handle is recorded by name and the SceneInstance is stored on completion
		/// for later unloading. Loading the same name twice from a reference before it has been
		/// unloaded makes Add throw.
		/// </summary>
		private AsyncOperationHandle<SceneInstance> LoadSceneAsync(
			SceneLoadData sceneLoadData,
			out string sceneName,
			LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
		{
			if (sceneLoadData.sceneRef == null)
			{
				sceneName = sceneLoadData.sceneName;
				return LoadSceneAsync(
					sceneLoadData.sceneName,
					loadSceneMode);
			}

			AsyncOperationHandle<SceneInstance> asyncOp = sceneLoadData.sceneRef.LoadSceneAsync(loadSceneMode);
			// Add throws if the same name already has a handle. Unloading the scene releases the
			// handle and removes the entry.
			m_addressableSceneHandles.Add(sceneLoadData.sceneName, asyncOp);

			asyncOp.Completed += (AsyncOperationHandle<SceneInstance> handle) =>
			{
				m_sceneInstanceByScene.Add(handle.Result.Scene, handle.Result);
			};

			sceneName = asyncOp.DebugName;
			return asyncOp;
		}

		/// <summary>
		/// Loads by address and records the SceneInstance on completion; the Dictionary Add throws
		/// if the same Scene is already recorded.
		/// </summary>
		public AsyncOperationHandle<SceneInstance> LoadSceneAsync(
			string address,
			LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
		{
			AsyncOperationHandle<SceneInstance> asyncOp = Addressables.LoadSceneAsync(address, loadSceneMode);

			asyncOp.Completed += (AsyncOperationHandle<SceneInstance> handle) =>
			{
				m_sceneInstanceByScene.Add(handle.Result.Scene, handle.Result);
			};

			return asyncOp;
		}

		/// <summary>
		/// Unloads through Addressables when the scene has a recorded SceneInstance and removes
		/// that record first. For the scene with the fixed launch name it hands the unload to
		/// LaunchSceneBhv when one exists. Otherwise it logs an error and returns a default handle.
		/// </summary>
		private AsyncOperationHandle UnloadSceneAsync(Scene scene)
		{
			if (m_sceneInstanceByScene.TryGetValue(scene, out SceneInstance sceneInstance))
			{
				Debug.Log("TalbeVikSceneManagerBhv.UnloadSceneAsync: Trying to unload scene instance " + scene.name);
				m_sceneInstanceByScene.Remove(scene);
				return Addressables.UnloadSceneAsync(sceneInstance);
			}
			else if (scene.name == "rh_splash_launch")
			{
				LaunchSceneBhv launchSceneBhv = UnityEngine.Object.FindObjectOfType<LaunchSceneBhv>();
				if (launchSceneBhv != null)
				{
					return launchSceneBhv.UnloadLoadingSceneAsync();
				}
			}

			Debug.LogError("No scene instance for scene " + scene.name + ".");

			return new AsyncOperationHandle();
		}

		#endregion
	}
}
