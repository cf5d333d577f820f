/*
 * Defines the fixed set of game modes as instances of a custom enum. Each mode bundles the scene
 * it runs in, an input map name, run-flow flags and the scene transition used to enter it. The
 * static field initializers build the instances, and the last one, SIZE, also triggers
 * SetupExceptions. SetupExceptions fills per-destination tables that replace the default
 * transition depending on the mode being left. Callers then use the instance methods to query,
 * load, activate or unload the mode's scene through SceneManager, Addressables and
 * TalbeVikSceneManagerBhv. They also pick the entry transition with GetTransitionFrom and infer
 * the current mode from whichever set-mode scenes are loaded.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Loading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

using Assets.Code.UI.Transitions;


namespace Assets.Code.Game
{
    /// <summary>
    /// Use this class to load the Scene regardless of the mode
    /// <example>
    /// e.g. this is used for loading the opening scene for the campaign as well as luanching directly into the Hero Story Scenes
    /// </example>
    /// </summary>
    public class GameModeType : CustomEnum<GameModeType>
    {
        #region Data

        /// <summary>
        /// Scene looked up by name through SceneManager and, for dynamically loaded modes, used as
        /// the Addressables key. Several modes leave it empty, which makes the name-based checks
        /// below report the scene as not loaded or not the starting scene.
        /// </summary>
        public readonly string m_sceneName;
        public readonly string m_inputMapName;
        /// <summary>
        /// Only modes with this set are candidates in DetermineCurrentModeFromLoadedScenes;
        /// DEPRECATED_MENUS, RESULTS, UNDETERMINED and SIZE leave it false.
        /// </summary>
        public readonly bool m_isLoadedSceneSetMode;

        // * Used to determine the most relevant scene if there are multiple 
        //      set-mode scenes and all are loaded.
        public readonly int m_loadedSceneModePriority;

        /// <summary>
        /// Each named mode gets its own single bit, from 1 &lt;&lt; 0 for DEPRECATED_MENUS to 1
        /// &lt;&lt; 12 for REALTIME_CINEMATIC, while UNDETERMINED and SIZE use 0, so ANDing their
        /// flag with any mask gives zero.
        /// </summary>
        public readonly int m_flag;
        public readonly bool m_canTransitionToSelf;
        public readonly bool m_isStartPointOfRun;
        public readonly bool m_isEndPointOfRun;
        public readonly bool m_isInBiome;
        public readonly bool m_isRunEndCashOut;
        public readonly bool m_canAbandon;
        public readonly bool m_isManualHandleGameOver;

        public readonly bool m_fillDebugRoster;

        /// <summary>
        /// Passed to TalbeVikSceneManagerBhv.LoadSceneAdditively when LoadAddressableScene loads
        /// this mode's scene; every mode here sets it to zero.
        /// </summary>
        public readonly Vector3 m_worldOffset;
        /// <summary>
        /// Gates both LoadAddressableScene and SetSceneAsNotActive; it is true only for
        /// HERO_SELECT, INN, ALTAR_OF_HOPE and REALTIME_CINEMATIC.
        /// </summary>
        public readonly bool m_isSceneDynamicallyLoaded;
        /// <summary>
        /// Read only by SetSceneAsActive, which changes SceneManager's active scene only when this
        /// is true and the scene is loaded.
        /// </summary>
        public readonly bool m_setSceneAsActive;
        public readonly bool m_showTransitionThrobber;

        /// <summary>
        /// Returned by GetTransitionFrom when this mode has no exception for the mode being left;
        /// SIZE holds null here.
        /// </summary>
        private readonly SceneTransition m_defaultTransition;

        //Map of modes -> tuple, that contains a boolean if that mode has history requirement to transition
        private readonly Dictionary<GameModeType, System.Tuple<SceneTransition,bool>> m_transitionExceptions = new Dictionary<GameModeType, System.Tuple<SceneTransition,bool>>();
        /// <summary>
        /// Static field initializers run in declaration order, so each mode below exists before the
        /// next is built. SIZE, declared last, is the one whose construction fills the transition
        /// exceptions, so new modes must be declared before it.
        /// </summary>
        [StaticInitializer]
        
        public static readonly GameModeType
            DEPRECATED_MENUS = new GameModeType(
                name: "DEPRECATED_MENUS",
                flag: 1 << 0,
                defaultTransition: SceneTransition.SKIP,
                showTransitionThrobber: false,
                sceneName: "",
                inputMapName: "",
                isLoadedSceneSetMode: false,
                loadedSceneModePriority: 0,
                canTransitionToSelf: false,
                setSceneAsActive: false,
                isStartPointOfRun: false,
                isEndPointOfRun: false,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),

            DRIVING = new GameModeType(
                name: "DRIVING",
                flag: 1 << 1,
                defaultTransition: SceneTransition.WIPE_TO_RIGHT,
                showTransitionThrobber: false,
                sceneName: "MainScene",
                inputMapName: "Driving",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: true,
                setSceneAsActive: true,
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: true,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: true,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),

            COMBAT = new GameModeType(
                name: "COMBAT",
                flag: 1 << 2,
                defaultTransition: SceneTransition.GO_TO_COMBAT,
                showTransitionThrobber: true,
                sceneName: "combat",
                inputMapName: "Combat",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: true,
                setSceneAsActive: false,
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: true,
                isManualHandleGameOver: true,
                isRunEndCashOut: false,
                canAbandon: true,
                fillDebugRoster: true,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),

            HERO_SELECT = new GameModeType(
                name: "HERO_SELECT",
                flag: 1 << 3,
                defaultTransition: SceneTransition.WIPE_TO_LEFT,
                showTransitionThrobber: false,
                sceneName: "hero_select",
                inputMapName: "Driving",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: true,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: new Vector3(0, 0, 0), // NOTE: Since this is now a fully loaded addressable scene, no logic necessary for world offset
                isSceneDynamicallyLoaded: true
            ),

            INN = new GameModeType(
                name: "INN",
                flag: 1 << 4,
                defaultTransition: SceneTransition.WIPE_TO_TOP,
                showTransitionThrobber: true,
                sceneName: "inn",
                inputMapName: "Driving", // Using Driving until we have an Inn Input Map
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: true,
                canAbandon: false,
                fillDebugRoster: true,
                worldOffset: new Vector3(0, 0, 0), // NOTE: Since this is now a fully loaded addressable scene, no logic necessary for world offset
                isSceneDynamicallyLoaded: true
            ),
            LOADING = new GameModeType(
                name: "LOADING",
                flag: 1 << 5,
                defaultTransition: SceneTransition.SKIP,
                showTransitionThrobber: true,
                sceneName: "rh_splash_launch",
                inputMapName: "Driving",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 0, // NOTE: Only use when starting game as hero story, since isn't considered a run the GameModeType needs to NOT override it
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: false,
                isEndPointOfRun: false,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),

            HERO_STORY_INTRO = new GameModeType(
                name: "HERO_STORY_INTRO",
                flag: 1 << 6,
                defaultTransition: SceneTransition.WIPE_TO_RIGHT,
                showTransitionThrobber: false,
                sceneName: "hero_story_intro",
                inputMapName: "Driving",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: true,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),
            CINEMATIC = new GameModeType(
                name: "CINEMATIC",
                flag: 1 << 7,
                defaultTransition: SceneTransition.FADE_IN_AND_OUT,
                showTransitionThrobber: false,
                sceneName: "cinematic",
                inputMapName: "Cinematic",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: false,
                isEndPointOfRun: false,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),
            RESULTS = new GameModeType(
                name: "RESULTS",
                flag: 1 << 8,
                defaultTransition: SceneTransition.WIPE_TO_RIGHT,
                showTransitionThrobber: false,
                sceneName: "combat_results",
                inputMapName: "", // Pre-update input map
                isLoadedSceneSetMode: false,
                loadedSceneModePriority: 0,
                canTransitionToSelf: false,
                setSceneAsActive: false, // NOTE: Scene will not get additively loaded so this isn't relevant
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: true,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),
            MAIN_MENU = new GameModeType(
                name: "MAIN_MENU",
                flag: 1 << 9,
                defaultTransition: SceneTransition.WIPE_TO_RIGHT,
                showTransitionThrobber: false,
                sceneName: "main_menu",
                inputMapName: "Driving",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 2,
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: false,
                isEndPointOfRun: true,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),
            ALTAR_OF_HOPE = new GameModeType(
                name: "ALTAR_OF_HOPE",
                flag: 1 << 10,
                defaultTransition: SceneTransition.WIPE_TO_LEFT,
                showTransitionThrobber: false,
                sceneName: "altar_of_hope",
                inputMapName: "", // Pre-update input map
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: true,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: true,
                worldOffset: new Vector3(0, 0, 0), // NOTE: Since this is now a fully loaded addressable scene, no logic necessary for world offset
                isSceneDynamicallyLoaded: true
            ),
            EMBARK = new GameModeType(
                name: "EMBARK",
                flag: 1 << 11,
                defaultTransition: SceneTransition.WIPE_TO_LEFT,
                showTransitionThrobber: true,
                sceneName: "",
                inputMapName: "",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: true,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),
            REALTIME_CINEMATIC = new GameModeType(
                name: "REALTIME_CINEMATIC",
                flag: 1 << 12,
                defaultTransition: SceneTransition.WIPE_TO_LEFT,
                showTransitionThrobber: false,
                sceneName: "", // We dynamically assign, no known name at SceneManager Level
                inputMapName: "",
                isLoadedSceneSetMode: true,
                loadedSceneModePriority: 1,
                canTransitionToSelf: false,
                setSceneAsActive: true,
                isStartPointOfRun: true,
                isEndPointOfRun: false,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: true,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: true
            ),
            UNDETERMINED = new GameModeType(
                name: "UNDETERMINED",
                flag: 0,
                defaultTransition: SceneTransition.SKIP,
                showTransitionThrobber: false,
                sceneName: "",
                inputMapName: "",
                isLoadedSceneSetMode: false,
                loadedSceneModePriority: 0,
                canTransitionToSelf: false,
                setSceneAsActive: false,
                isStartPointOfRun: false,
                isEndPointOfRun: false,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false
            ),

            SIZE = new GameModeType(
                name: null,
                flag: 0,
                defaultTransition: null,
                showTransitionThrobber: false,
                sceneName: null,
                inputMapName: null,
                isLoadedSceneSetMode: false,
                loadedSceneModePriority: 0,
                canTransitionToSelf: false,
                setSceneAsActive: false,
                isStartPointOfRun: false,
                isEndPointOfRun: false,
                isInBiome: false,
                isManualHandleGameOver: false,
                isRunEndCashOut: false,
                canAbandon: false,
                fillDebugRoster: false,
                worldOffset: Vector3.zero,
                isSceneDynamicallyLoaded: false

            )
            ;


        /// <summary>
        /// Copies every argument into its readonly field and passes the name to the CustomEnum
        /// base.
        /// </summary>
        private GameModeType(
                        string name,
                        int flag,
                        SceneTransition defaultTransition,
                        bool showTransitionThrobber,
                        string sceneName,
                        string inputMapName,
                        bool isLoadedSceneSetMode,
                        int loadedSceneModePriority,
                        bool canTransitionToSelf,
                        bool setSceneAsActive,
                        bool isStartPointOfRun,
                        bool isEndPointOfRun,
                        bool isInBiome,
                        bool isManualHandleGameOver,
                        bool isRunEndCashOut,
                        bool canAbandon,
                        bool fillDebugRoster,
                        Vector3 worldOffset,
                        bool isSceneDynamicallyLoaded
            ) : base(name)
        {
            m_flag = flag;
            m_sceneName = sceneName;
            m_isLoadedSceneSetMode = isLoadedSceneSetMode;
            m_loadedSceneModePriority = loadedSceneModePriority;
            m_defaultTransition = defaultTransition;
            m_showTransitionThrobber = showTransitionThrobber;
            m_inputMapName = inputMapName;
            m_canTransitionToSelf = canTransitionToSelf;
            m_setSceneAsActive = setSceneAsActive;


            m_isStartPointOfRun = isStartPointOfRun;
            m_isEndPointOfRun = isEndPointOfRun;
            m_isInBiome = isInBiome;
            m_isManualHandleGameOver = isManualHandleGameOver;
            m_isRunEndCashOut = isRunEndCashOut;
            m_canAbandon = canAbandon;
            m_fillDebugRoster = fillDebugRoster;
            m_worldOffset = worldOffset;
            m_isSceneDynamicallyLoaded = isSceneDynamicallyLoaded;


            // SIZE is the only instance with a null name, so SetupExceptions runs once, inside
            // SIZE's constructor, when all other modes are assigned but SIZE itself is still null;
            // no exception refers to SIZE. A second null or empty name would run it again, and the
            // repeated Add calls would throw.
            if (StringUtils.IsNullOrEmpty(name)) //is this best way to initialize all exceptions?
            {
                SetupExceptions();
            }

        }

        /// <summary>
        /// Registers, per destination mode, the transition and throbber flag to use when arriving
        /// from particular source modes. For example, every in-run mode going to MAIN_MENU uses
        /// GO_TO_MAIN_MENU without a throbber, while entering MAIN_MENU from UNDETERMINED or
        /// LOADING uses GAME_START with one.
        /// </summary>
        private static void SetupExceptions()
        {
            MAIN_MENU.AddTransitionException(DRIVING, SceneTransition.GO_TO_MAIN_MENU, false);
            MAIN_MENU.AddTransitionException(INN, SceneTransition.GO_TO_MAIN_MENU, false);
            MAIN_MENU.AddTransitionException(EMBARK, SceneTransition.GO_TO_MAIN_MENU, false);
            MAIN_MENU.AddTransitionException(COMBAT, SceneTransition.GO_TO_MAIN_MENU, false);
            MAIN_MENU.AddTransitionException(HERO_SELECT, SceneTransition.GO_TO_MAIN_MENU, false);
            MAIN_MENU.AddTransitionException(HERO_STORY_INTRO, SceneTransition.GO_TO_MAIN_MENU, false);
            MAIN_MENU.AddTransitionException(ALTAR_OF_HOPE, SceneTransition.GO_TO_MAIN_MENU, false);
            MAIN_MENU.AddTransitionException(UNDETERMINED, SceneTransition.GAME_START, true);
            MAIN_MENU.AddTransitionException(LOADING, SceneTransition.GAME_START, true);


            // Entering DRIVING from UNDETERMINED skips the transition. A DRIVING-to-DRIVING change
            // wipes to the top with a throbber instead of the default WIPE_TO_RIGHT without one,
            // and arriving from MAIN_MENU wipes to the bottom with a throbber.
            DRIVING.AddTransitionException(UNDETERMINED, SceneTransition.SKIP, false);
            DRIVING.AddTransitionException(DRIVING, SceneTransition.WIPE_TO_TOP, true);
            DRIVING.AddTransitionException(MAIN_MENU, SceneTransition.WIPE_TO_BOTTOM, true);

            // Entering these modes from UNDETERMINED uses SKIP with no throbber, whatever their
            // default transition is.
            COMBAT.AddTransitionException(UNDETERMINED, SceneTransition.SKIP, false);
            HERO_SELECT.AddTransitionException(UNDETERMINED, SceneTransition.SKIP, false);
            INN.AddTransitionException(UNDETERMINED, SceneTransition.SKIP, false);
            LOADING.AddTransitionException(UNDETERMINED, SceneTransition.SKIP, false);
            HERO_STORY_INTRO.AddTransitionException(UNDETERMINED, SceneTransition.SKIP, false);

            // RESULTS reached from DRIVING, COMBAT or HERO_STORY_INTRO uses GO_TO_RESULTS; from
            // any other mode it falls back to WIPE_TO_RIGHT without a throbber.
            RESULTS.AddTransitionException(DRIVING, SceneTransition.GO_TO_RESULTS, false);
            RESULTS.AddTransitionException(COMBAT, SceneTransition.GO_TO_RESULTS, false);
            RESULTS.AddTransitionException(HERO_STORY_INTRO, SceneTransition.GO_TO_RESULTS, false);
            // Arriving in DRIVING from EMBARK keeps WIPE_TO_LEFT but adds the throbber; as the
            // fourth DRIVING key, EMBARK must not repeat an earlier source, or Dictionary.Add
            // throws.
            DRIVING.AddTransitionException(EMBARK, SceneTransition.WIPE_TO_LEFT, true);
        }
        #endregion Data

        #region Utility

        /// <summary>
        /// Returns false without asking SceneManager when the scene name fails the IsNullOrEmpty
        /// check, so EMBARK and REALTIME_CINEMATIC, whose names are empty, never count as loaded
        /// here.
        /// </summary>
        public bool GetSceneIsLoaded()
        {
            if (StringUtils.IsNullOrEmpty(m_sceneName))
            {
                return false;
            }

            return SceneManager.GetSceneByName(m_sceneName).isLoaded;
        }

        /// <summary>
        /// Unlike GetSceneIsLoaded, this has no empty-name guard and returns whatever
        /// SceneManager.GetSceneByName gives, which may be an invalid or unloaded scene, so callers
        /// need to check it.
        /// </summary>
        public Scene GetScene()
        {
            return SceneManager.GetSceneByName(m_sceneName);
        }

        /// <summary>
        /// Compares names only, so a mode with an empty scene name matches only an active scene
        /// whose name is also empty.
        /// </summary>
        public bool IsActiveScene()
        {
            return SceneManager.GetActiveScene().name == m_sceneName;
        }

        /// <summary>
        /// Checks whether the game was launched from this mode's scene, using StartingSceneName
        /// from TalbeVikSceneManagerBhv.Instance. It tries an exact match first, then name prefixes
        /// for the two modes whose scene name is empty.
        /// </summary>
        public bool WasStartingGameMode()
        {
            // The string.IsNullOrEmpty guard keeps modes with empty scene names from matching an
            // empty starting name.
            if (!string.IsNullOrEmpty(m_sceneName) && TalbeVikSceneManagerBhv.Instance.StartingSceneName == m_sceneName)
            {
                return true;
            }

            // EMBARK has no fixed scene name, so any starting scene whose name begins with embark
            // counts. StartsWith here is case-sensitive, and StartingSceneName must not be null
            // when this prefix check or the one below is reached.
            if (this == EMBARK)
            {
                if (TalbeVikSceneManagerBhv.Instance.StartingSceneName.StartsWith("embark"))
                {
                    return true;
                }
            }

            // For Realtime Cinematics, I have to do a similar check of only the placeholder scene name (at the front)
            //      because the additional scene addons don't hot swap between the two different build types
            if (this == REALTIME_CINEMATIC)
            {
                if (TalbeVikSceneManagerBhv.Instance.StartingSceneName.StartsWith("combat_intro"))
                {
                    return true;
                }
            }

            return false;
        }

        // An IEnumerator to allow us to actually block asynchronous program flow while SceneManager processes loading this scene
        public IEnumerator LoadAddressableScene()
        {
            // Only HERO_SELECT, INN, ALTAR_OF_HOPE and REALTIME_CINEMATIC do any loading here; for
            // every other mode the coroutine just yields one frame and ends.
            if (this.m_isSceneDynamicallyLoaded)
            {
                // Double check we aren't trying to reload a scene that's already loaded
                if (SceneManager.GetSceneByName(m_sceneName).isLoaded)
                {
                    // Ends at once, without the final one-frame yield, when the scene is already
                    // loaded.
                    yield break;
                }

                // Set by the sceneLoaded handler below and polled once per frame by the wait loop.
                bool sceneFinishedLoading = false;

                // Setup Adressable Load Request
                AsyncOperationHandle<IList<IResourceLocation>> locationHandle = Addressables.LoadResourceLocationsAsync(m_sceneName, typeof(SceneInstance));
                // Yielding the handle suspends the coroutine until Addressables has resolved the
                // locations for the scene key.
                yield return locationHandle;

                // If no location is found, nothing is logged: the load is skipped and the
                // coroutine goes straight to releasing the handle. When several locations match,
                // only the first is used.
                if (locationHandle.Result != null && locationHandle.Result.Count > 0)
                {
                    // Actually load Scene
                    if (!TalbeVikSceneManagerBhv.LoadSceneAdditively(locationHandle.Result[0], this.m_sceneName, null, this.m_worldOffset))
                    {
                        // After a failed start, the coroutine waits one frame and then still
                        // releases the location handle.
                        Debug.LogError("Could not load scene " + this.m_sceneName);
                        yield return null;
                    }
                    else
                    {
                        Debug.Log("Start LoadSceneAdditively: " + this.m_sceneName);

                        // Setup our Scene Load Finished callback, so we can yield for it's completion
                        UnityAction<Scene, LoadSceneMode> onSceneLoaded = null;
                        // The handler is declared as null first so this lambda can refer to itself
                        // and unsubscribe once the matching scene arrives. Events for other scene
                        // names are ignored and leave it attached.
                        onSceneLoaded = delegate (Scene scene, LoadSceneMode loadSceneMode)
                        {
                            if (scene.name == this.m_sceneName)
                            {
                                sceneFinishedLoading = true;
                                SceneManager.sceneLoaded -= onSceneLoaded;
                            }
                        };
                        // The handler is attached only after LoadSceneAdditively returns, so the
                        // wait relies on sceneLoaded being raised later; the loop below has no
                        // timeout.
                        SceneManager.sceneLoaded += onSceneLoaded;

                        while (!sceneFinishedLoading)
                        {
                            yield return null;
                        }
                    }
                }

                // Release handle so we don't run out of memory
                Addressables.Release(locationHandle);
            }

            yield return null;
        }

        public void SetSceneAsActive()
        {
            // Changes the active scene only when the name is set, the scene is loaded and
            // m_setSceneAsActive is true. For example, COMBAT has that flag false, so this does
            // nothing even with combat loaded.
            if (!StringUtils.IsNullOrEmpty(m_sceneName))
            {
                var scene = SceneManager.GetSceneByName(m_sceneName);
                if (scene.isLoaded && m_setSceneAsActive)
                {
                    SceneManager.SetActiveScene(scene);
                    Debug.Log("SetSceneAsActive: " + this.m_sceneName);
                }
            }
        }

        public void SetSceneAsNotActive()
        {
            // Unloads the mode's scene through TalbeVikSceneManagerBhv.UnloadAdditiveScene, but
            // only for dynamically loaded modes; for all others it is a no-op.
            if (this.m_isSceneDynamicallyLoaded)
            {
                TalbeVikSceneManagerBhv.UnloadAdditiveScene(m_sceneName, null, false);
            }
        }

        /// <summary>
        /// Called on the mode being entered: it starts from that mode's default transition and
        /// throbber flag, then replaces both if an exception is keyed by the mode being left.
        /// Example: entering MAIN_MENU from COMBAT gives GO_TO_MAIN_MENU without a throbber instead
        /// of WIPE_TO_RIGHT; entering COMBAT from DRIVING finds no exception and gives GO_TO_COMBAT
        /// with the throbber.
        /// </summary>
        public void GetTransitionFrom(GameModeType modeEnteringFrom, out SceneTransition transitionType, out bool showTransitionThrobber)
        {
            transitionType = m_defaultTransition;
            showTransitionThrobber = m_showTransitionThrobber;
            // Item2 of the stored tuple is what comes back as showTransitionThrobber.
            if (m_transitionExceptions.TryGetValue(modeEnteringFrom, out var transition))
            {
                transitionType = transition.Item1;
                showTransitionThrobber = transition.Item2;
            }
        }

        private void AddTransitionException(GameModeType modeEnteringFrom, SceneTransition transition, bool showTransitionThrobber)
        {
            // Dictionary.Add throws if the source mode already has an exception on this
            // destination, so each source and destination pair may be registered only once.
            m_transitionExceptions.Add(modeEnteringFrom, new System.Tuple<SceneTransition,bool>(transition, showTransitionThrobber));
        }

        #endregion Utility

        /// <summary>
        /// Checks all set-mode scenes to determine if they're already 
        /// loaded, if any are loaded we just return the mode, if none 
        /// are loaded UNDETERMINED will be returned.
        /// </summary>
        /// <returns></returns>
        public static GameModeType DetermineCurrentModeFromLoadedScenes()
        {
            // Stays null until a loaded set-mode scene is found, so the first match is taken
            // whatever its priority.
            GameModeType result = null;

            // loop through all GameModeTypes with a modeEnumValue
            for (int modeEnumValue = 0; modeEnumValue < GameModeType.SIZE.EnumValue; modeEnumValue++)
            {
                // The loop is bounded by SIZE.EnumValue, and each integer below it is mapped to a
                // mode with Cast. Example: with MainScene and main_menu both loaded, MAIN_MENU
                // wins in either visiting order, because 1 < 2. With DRIVING and COMBAT both
                // loaded at priority 1, the strict comparison keeps whichever is reached first.
                var mode = Cast(modeEnumValue);
                // only potentially set-mode scenes
                if (mode.m_isLoadedSceneSetMode)
                {
                    // is loaded!
                    if (mode.GetSceneIsLoaded())
                    {
                        // take the loaded mode with the highest priority

                        // - no other modes loaded
                        if (result == null)
                            result = mode;
                        // - this mode has a higher priority than the current result
                        else if (result.m_loadedSceneModePriority < mode.m_loadedSceneModePriority)
                            result = mode;
                    }
                }
            }

            // LOADING, at priority 0, is returned only when no other set-mode scene is loaded. If
            // none is loaded at all, for example only combat_results is open, the result is
            // UNDETERMINED rather than null.
            if (result != null)
                return result;

            return UNDETERMINED;
        }
    }
}
