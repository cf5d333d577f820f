/*
 * Tracks the current game mode and runs each switch between modes as a chain of coroutines.
 * SetMode leads to ChangeModeAndNotify, which waits for any running change to end. It then runs
 * ExitMode, swaps the current mode, loads the mode's addressable scene, clears object pools and
 * unused assets, and finally runs EnterInNewMode. Each phase calls receivers found on installer
 * systems and in loaded scenes: async pre-start ones are polled each frame until ready, and start
 * and complete ones are called once, followed by one-shot callbacks. Scene-load events are handled
 * at once when idle, or queued while a change runs and drained as routines finish.
 * m_ModeChangeState and m_NotifyRoutineCount are the shared state that orders all of this.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Events;
using Assets.Code.Gfx;
using Assets.Code.Inputs;
using Assets.Code.Loading;
using Assets.Code.Management;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Transitions;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Game
{
    /// <summary>
    /// Singleton holding the mode state; the static CurrentMode and IsLoadingGameMode read through
    /// m_instance, so they return defaults before an instance exists.
    /// </summary>
    public class GameModeMgr : Singleton<GameModeMgr>
    {
        /// <summary>
        /// Log name passed to LogToFileUtils whenever the game-mode logging preference is on.
        /// </summary>
        public const string DEBUG_LOG_FILE_NAME = "GameModeFlow";

        /// <summary>
        /// Set to Time.frameCount in EnterInNewMode just after enter-start receivers run; stays -1
        /// until the first mode is entered.
        /// </summary>
        public int FrameWhenGameModeEntered { get; private set; } = -1;

        /// <summary>
        /// EXITING lasts from the start of ChangeModeAndNotify through the scene load and asset
        /// unload; ENTERING covers EnterInNewMode; NOT_CHANGING is the idle state that lets a new
        /// change or an immediate scene-load start.
        /// </summary>
        private enum ModeChangeState
        {
            EXITING,
            ENTERING,
            NOT_CHANGING
        }

        /// <summary>
        /// Keyed by interface Type. Filled on the first CallOnInstaller call for that type and
        /// never cleared here, so later calls reuse the same objects in the same order, whatever
        /// comparison they pass.
        /// </summary>
        Dictionary<object, object[]> m_CachedObjects = new Dictionary<object, object[]>();

        /// <summary>
        /// Switched to the target mode in ChangeModeAndNotify after the exit phase, before the
        /// target's scene is loaded.
        /// </summary>
        private GameModeType m_CurrentMode = GameModeType.UNDETERMINED;
        /// <summary>
        /// Copied from m_CurrentMode when a change starts, so during and after the change it names
        /// the mode being left.
        /// </summary>
        private GameModeType m_LastGameModeType = GameModeType.UNDETERMINED;
        private GameModeType m_NextGameModeType = GameModeType.UNDETERMINED;
        private ModeChangeState m_ModeChangeState = ModeChangeState.NOT_CHANGING;

        /// <summary>
        /// Scene paths each tracked receiver type has already been called for; cleared at the start
        /// of each mode change so every scene hears the new mode once.
        /// </summary>
        private Dictionary<Type, HashSet<string>> m_NotifiedSceneByType = new Dictionary<Type, HashSet<string>>();

        /// <summary>
        /// One-shot callbacks: each list is swapped for a new empty one just before it is invoked,
        /// so each callback runs on only the next matching phase.
        /// </summary>
        private List<Action<GameModeType>> m_OnNextGameModeEnterStart = new List<Action<GameModeType>>();
        private List<Action<GameModeType>> m_OnNextGameModeEnterComplete = new List<Action<GameModeType>>();
        private List<Action<GameModeType>> m_OnNextGameModeExitStart = new List<Action<GameModeType>>();
        private List<Action<GameModeType>> m_OnNextGameModeExitComplete = new List<Action<GameModeType>>();
        /// <summary>
        /// Incremented at the start and decremented at the end of every ChangeModeAndNotify and
        /// NotifyOfCurrentMode. A value above zero makes IsLoadingGameMode true. The value also
        /// picks the path in NotifyOfCurrentMode and which routine plays the enter transition.
        /// </summary>
        private int m_NotifyRoutineCount = 0;

        /// <summary>
        /// Polling frames an async pre-start wait can run before the receivers it still waits on
        /// are logged.
        /// </summary>
        private const int LOG_IS_READY_HOLDUPS_COUNT = 5;

        public static GameModeType CurrentMode { get { return (m_instance == null) ? GameModeType.UNDETERMINED : m_instance.m_CurrentMode; } }

        /// <summary>
        /// Subscribes to scene-load events and to changes of the logging preference; Shutdown
        /// removes both.
        /// </summary>
        [SystemStart]
        protected void Initialize()
        {
            EventManager.AddListener<EventScenesLoaded>(HandleScenesLoaded);
            TextBasedEditorPrefsBaseType.LOG_GAME_MODE_CHANGES.AddChangeListener(OnLogGameModeChange);
        }

        [SystemStop]
        protected override void Shutdown()
        {
            EventManager.RemoveListener<EventScenesLoaded>(HandleScenesLoaded);
            TextBasedEditorPrefsBaseType.LOG_GAME_MODE_CHANGES.RemoveChangeListener(OnLogGameModeChange);

            base.Shutdown();
        }

        /// <summary>
        /// Runs when the preference changes. Because LogGameMode writes to the file only while the
        /// preference is on, turning logging off writes nothing here.
        /// </summary>
        private void OnLogGameModeChange()
        {
            LogGameMode("CURRENT GAME MODE : " + m_CurrentMode.GetName());
        }

        public bool IsChangingState()
        {
            return m_ModeChangeState != ModeChangeState.NOT_CHANGING;
        }

        public bool IsEnteringState()
        {
            return m_ModeChangeState == ModeChangeState.ENTERING;
        }

        public bool IsExitingState()
        {
            return m_ModeChangeState == ModeChangeState.EXITING;
        }

        /// <summary>
        /// Also true when no instance exists, so callers treat a missing manager as still loading.
        /// </summary>
        public static bool IsLoadingGameMode { get { return (m_instance == null) || (m_instance.m_NotifyRoutineCount > 0); } }

        /// <summary>
        /// Gathers every installer system that implements the interface, plus matching components
        /// under SystemsRoot (inactive ones included), then sorts them and caches the result.
        /// Receivers are invoked with no try/catch, so an exception stops the loop and reaches the
        /// caller.
        /// </summary>
        void CallOnInstaller<InterfaceType>(Action<InterfaceType> perInterfaceFunction, Comparison<InterfaceType> comparison = null)  where InterfaceType : class
        {
            object[] objects = null; 
            if (!m_CachedObjects.TryGetValue(typeof(InterfaceType), out objects))
            {
                List<InterfaceType> objectList = new List<InterfaceType>();

                foreach (object obj in Globals.MainInstaller.Systems.GetSystemEnumerable())
                {
                    InterfaceType interfaceObj = obj as InterfaceType;
                    if (interfaceObj != null)
                    {
                        objectList.Add(interfaceObj);
                    }
                }

                InterfaceType[] systemRootObjs = Globals.MainInstaller.SystemsRoot.GetComponentsInChildren<InterfaceType>(true);
                // Components under SystemsRoot are merged into the list gathered from Systems, so
                // the installer path covers both sources.
                ListUtils.AddRangeUnique(objectList, systemRootObjs);

                if (comparison != null)
                {
                    objectList.Sort(comparison);
                }

                // Stored as object[] so one dictionary can hold arrays for every interface type;
                // the foreach below casts each entry back.
                objects = new object[objectList.Count];
                for (int i = 0; i < objectList.Count; ++i)
                {
                    objects[i] = objectList[i];
                }

                m_CachedObjects[typeof(InterfaceType)] = objects;
            }

            foreach (InterfaceType obj in objects)
            {
                perInterfaceFunction.Invoke(obj);
            }
        }

        /// <summary>
        /// Calls the action on every component of the interface type in the given scenes, sorted
        /// when a comparison is passed. With trackNotified, each scene is handled only once per
        /// interface type until ChangeModeAndNotify clears the record, so repeat notices for a scene
        /// that is already loaded do not call its receivers twice.
        /// </summary>
        private void CallOnScenes<InterfaceType>(IEnumerable<Scene> loadedScenes, Action<InterfaceType> perInterfaceFunction, bool trackNotified, Comparison<InterfaceType> comparison = null)
        {
            // Async pre-start calls pass false, so every loaded scene is asked again each time
            // they run.
            HashSet<string> notifiedScenes = trackNotified ? GetScenesNotifiedForType(typeof(InterfaceType)) : null;

            List<InterfaceType> objects = new List<InterfaceType>();
            Transform systemRoot = Globals.MainInstaller.SystemsRoot;
            foreach (Scene scene in loadedScenes)
            {
                if (notifiedScenes != null && notifiedScenes.Contains(scene.path))
                {
                    continue;
                }

                // Looks the scene up again by path; a scene no longer loaded gives an invalid
                // Scene and is skipped without being marked as notified.
                Scene safeScene = SceneManager.GetSceneByPath(scene.path);
                if (safeScene.IsValid())
                {
                    foreach (GameObject go in safeScene.GetRootGameObjects())
                    {
                        foreach (InterfaceType obj in go.GetComponentsInChildren<InterfaceType>(true))
                        {
                            MonoBehaviour bhv = obj as MonoBehaviour;
                            // When the installer path is not run (notifyInstaller false),
                            // components under SystemsRoot get no call at all for that phase.
                            if (bhv != null && systemRoot != null && systemRoot.gameObject.scene == bhv.gameObject.scene && bhv.gameObject.transform.IsChildOf(systemRoot))
                            {
                                //already caught in the installer path
                                continue;
                            }
                            objects.Add(obj);
                        }
                    }

                    if (notifiedScenes != null)
                    {
                        // A scene is marked once its components are gathered and before any of
                        // them run, so a scene with no receivers is still marked.
                        notifiedScenes.Add(safeScene.path);
                    }
                }
            }

            if (comparison != null)
            {
                objects.Sort(comparison);
            }

            foreach (InterfaceType obj in objects)
            {
                // Each receiver gets its own try block: an exception is logged and the remaining
                // receivers still run, unlike CallOnInstaller.
                try
                {
                    perInterfaceFunction.Invoke(obj);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// When idle, processes the load at once; during a change, stores the scenes and the
        /// additive flag at matching positions in two lists, to be popped together when a routine
        /// finishes.
        /// </summary>
        void HandleScenesLoaded(EventScenesLoaded evt)
        {

            List<string> scenePaths = new List<string>();
            foreach (Scene scene in evt.m_LoadedScenes)
            {
                // The names are collected only for the log messages below.
                scenePaths.Add(scene.name);
            }

            LogGameMode("HandleScenesLoaded : " + string.Join(", ", scenePaths));

            if (m_ModeChangeState == ModeChangeState.NOT_CHANGING)
            {
                LogGameMode("IMMEDIATE MODE CHANGE FROM SCENE LOAD : " + string.Join(", ", scenePaths));
                MonoBehaviourRunner.RunRoutine(ProcessSceneLoaded(evt.m_IsAdditiveLoad, evt.m_LoadedScenes));
            }
            else
            {
                LogGameMode("QUEUED MODE CHANGE FROM SCENE LOAD : " + string.Join(", ", scenePaths));
                m_scenesLoadedQueue.Add(new List<Scene>(evt.m_LoadedScenes));
                m_scenesLoadedAdditive.Add(evt.m_IsAdditiveLoad);
            }
        }

        /// <summary>
        /// A non-additive load first tries to derive the mode from the loaded scenes. If a change
        /// starts, that change notifies every scene. If no change starts, or the load was additive,
        /// only the given scenes are told the current mode, with no exit phase. The body runs to
        /// completion on its first MoveNext.
        /// </summary>
        IEnumerator ProcessSceneLoaded(bool isAdditiveLoad, IReadOnlyList<Scene> scenes)
        {
            if (!isAdditiveLoad)
            {
                bool modeSet = SetModeByLoadedScenes();
                LogGameMode($"MODE SET FROM SCENE : {modeSet}");
                
                if (!modeSet)
                {
                    LogGameMode("MODE NotifyOfCurrentMode From !AdditiveLoad");
                    MonoBehaviourRunner.RunRoutine(NotifyOfCurrentMode(scenes, false));
                }
            }
            else
            {
                LogGameMode("MODE NotifyOfCurrentMode From AdditiveLoad");
                MonoBehaviourRunner.RunRoutine(NotifyOfCurrentMode(scenes, false));
            }
            yield break;
        }

        /// <summary>
        /// The override from GameModeOverrideBhv applies once: setting IsInCurrentGameMode to true
        /// makes later calls use the requested mode while that flag stays true.
        /// </summary>
        public void SetMode(GameModeType mode, bool isLoad = false, SceneTransition transitionOverride = null, bool? showTransitionThrobberOverride = null)
        {
            if (SingletonMonoBehaviour<GameModeOverrideBhv>.HasInstance() == true)
            {
                GameModeType gameModeOverride = SingletonMonoBehaviour<GameModeOverrideBhv>.Instance.GetGameModeOverride();
                if (gameModeOverride != null && SingletonMonoBehaviour<GameModeOverrideBhv>.Instance.IsInCurrentGameMode == false)
                {
                    mode = gameModeOverride;
                    SingletonMonoBehaviour<GameModeOverrideBhv>.Instance.IsInCurrentGameMode = true;
                    Debug.Log("Overriding Game Mode to: " + mode.GetName());
                }
            }

            SetModeInternal(mode, isLoad, transitionOverride, showTransitionThrobberOverride);
        }

        /// <summary>
        /// Registers a callback for the next enter start only; the other three methods do the same
        /// for their phases.
        /// </summary>
        public void OnNextGameModeEnterStart(Action<GameModeType> callback)
        {
            m_OnNextGameModeEnterStart.Add(callback);
        }

        public void OnNextGameModeEnterComplete(Action<GameModeType> callback)
        {
            m_OnNextGameModeEnterComplete.Add(callback);
        }

        public void OnNextGameModeExitStart(Action<GameModeType> callback)
        {
            m_OnNextGameModeExitStart.Add(callback);
        }

        public void OnNextGameModeExitComplete(Action<GameModeType> callback)
        {
            m_OnNextGameModeExitComplete.Add(callback);
        }

        public GameModeType GetCurrentMode()
        {
            return m_CurrentMode;
        }

        public GameModeType GetPreviousMode()
        {
            return m_LastGameModeType;
        }

        public GameModeType GetNextMode()
        {
            return m_NextGameModeType;
        }

        /// <summary>
        /// Returns false with no work when the target equals the current mode and the mode cannot
        /// transition to itself. Otherwise it starts the change coroutine and returns true at once,
        /// even though the change may first wait for another to finish. Passing UNDETERMINED as the
        /// current mode skips the exit phase, as on the first mode set.
        /// </summary>
        bool SetModeInternal(GameModeType newMode, bool isLoad, SceneTransition transitionOverride = null, bool? showTransitionThrobberOverride = null)
        {
            LogGameMode("STARTED MODE CHANGE : From : " + m_CurrentMode.GetName() + " To : " + newMode.GetName() + ". Mode State : " + Enum.GetName(typeof(ModeChangeState), m_ModeChangeState), true);

            if (newMode == m_CurrentMode && newMode.m_canTransitionToSelf == false)
            {
                return false;
            }

            List<Scene> loadedScenes = SceneUtils.GetLoadedScenes();
            MonoBehaviourRunner.RunRoutine(ChangeModeAndNotify(loadedScenes, newMode, isLoad, m_CurrentMode != GameModeType.UNDETERMINED, true, transitionOverride, showTransitionThrobberOverride));

            return true;
        }

        /// <summary>
        /// Returns true only when the derived mode differs from the current one and SetModeInternal
        /// accepts it; ProcessSceneLoaded falls back to notifying the scenes on false.
        /// </summary>
        bool SetModeByLoadedScenes()
        {
            GameModeType gameMode = GameModeType.DetermineCurrentModeFromLoadedScenes();
            if (gameMode != CurrentMode)
            {
                return SetModeInternal(gameMode, false);
            }

            return false;
        }

        /// <summary>
        /// Waits while a change is exiting, then tells the given scenes about m_NextGameModeType,
        /// which after a finished change equals the current mode. With no other routine running, it
        /// calls pre-start, start and complete directly, with no transition. Because start and
        /// complete are tracked, scenes already notified since the last change are skipped, so only
        /// new scenes get them.
        /// </summary>
        IEnumerator NotifyOfCurrentMode(IEnumerable<Scene> loadedScenes, bool isLoad)
        {
            m_NotifyRoutineCount++;
            int routineNumber = m_NotifyRoutineCount;
            LogGameMode($"NOTIFYING OF MODE   FROM : {m_LastGameModeType.GetName()}, TO : {m_NextGameModeType.GetName()}. CURR : {m_CurrentMode.GetName()}. MODE : {Enum.GetName(typeof(ModeChangeState), m_ModeChangeState)} ROUTINE : {routineNumber}");

            while (m_ModeChangeState == ModeChangeState.EXITING)
            {
                yield return null;
            }

            LogGameMode("MODE NOTIFIED AS : " + m_NextGameModeType.GetName());

			// This reads the live count rather than routineNumber: 1 means no change or other
			// notify is running. Otherwise the work goes through EnterInNewMode with FULL_MANUAL,
			// and the routine number above 1 keeps it from playing the enter transition.
			if (m_NotifyRoutineCount == 1)
			{
				IEnumerator waitForEnterIsReady = NotifyGameModeEnterAsyncPreStart(loadedScenes, m_LastGameModeType, m_NextGameModeType, false, isLoad);
				while (waitForEnterIsReady.MoveNext())
				{
					yield return null;
				}

				CallGameModeEnterStart(loadedScenes, m_NextGameModeType, isLoad, false);
				CallGameModeEnterComplete(loadedScenes, m_NextGameModeType, isLoad, false);
			}
			else
			{
				IEnumerator waitForEnterIsReady = EnterInNewMode(loadedScenes, m_LastGameModeType, m_NextGameModeType, isLoad, false, SceneTransition.FULL_MANUAL, routineNumber);
				while (waitForEnterIsReady.MoveNext())
				{
					yield return null;
				}
			}

            m_NotifyRoutineCount--;

            // Only the last routine to finish drains the queue, and only one entry; the routine
            // that entry starts drains the next when it ends.
            if (m_NotifyRoutineCount == 0 && m_scenesLoadedQueue.Count > 0)
            {
                MonoBehaviourRunner.RunRoutine(ProcessSceneLoaded(m_scenesLoadedAdditive.PopFront(), m_scenesLoadedQueue.PopFront()));
            }
        }

        /// <summary>
        /// Mode changes run one at a time: each request waits here until the state is NOT_CHANGING,
        /// and the first to see it sets EXITING, so the others keep waiting.
        /// </summary>
        IEnumerator ChangeModeAndNotify(IEnumerable<Scene> loadedScenes, GameModeType to, bool isLoad, bool exitCurrentMode, bool notifyInstaller, SceneTransition transitionOverride, bool? showTransitionThrobberOverride)
        {
            while (m_ModeChangeState != ModeChangeState.NOT_CHANGING)
            {
                yield return null;
            }

            // Clears the per-scene records so every scene is notified again for the new mode, and
            // reads the scenes again, only now that an earlier change has finished with both.
            foreach (var keyValPair in m_NotifiedSceneByType)
            {
                keyValPair.Value.Clear();
            }
            loadedScenes = SceneUtils.GetLoadedScenes();

            // From here until the change ends, GetPreviousMode and GetNextMode describe this
            // change.
            m_LastGameModeType = m_CurrentMode;
            m_NextGameModeType = to;

            m_ModeChangeState = ModeChangeState.EXITING;

            // routineNumber is 1 when no notify routine is already running, which makes this
            // change the one that plays the enter transition in EnterInNewMode.
            m_NotifyRoutineCount++;
            int routineNumber = m_NotifyRoutineCount;

            // The default transition and throbber come from the target mode given the mode being
            // left; each override replaces its own value independently.
            m_NextGameModeType.GetTransitionFrom(m_LastGameModeType, out SceneTransition transition, out bool showThrobber);
            if (transitionOverride != null)
            {
                transition = transitionOverride;
            }

            if (showTransitionThrobberOverride.HasValue)
            {
                showThrobber = showTransitionThrobberOverride.Value;
            }

            if (exitCurrentMode)
            {
                IEnumerator exitEnumerator = ExitMode(loadedScenes, m_LastGameModeType, to, notifyInstaller, transition, showThrobber);
                while (exitEnumerator.MoveNext())
                {
                    yield return null;
                }
            }

            // The mode switches before the scene load, so CurrentMode already reports the target
            // while the state is still EXITING.
            m_CurrentMode = m_NextGameModeType;

            yield return m_CurrentMode.LoadAddressableScene();
            m_CurrentMode.SetSceneAsActive();
            m_LastGameModeType.SetSceneAsNotActive();

            LogGameMode("MODE CHANGE : From : " + m_LastGameModeType.GetName() + " To : " + m_CurrentMode.GetName(), true);

            // Pools are destroyed between exit and enter, after the new scene is active.
            SpawnVfxData.UnloadGameObjectPools();
            GlobalObjectPool.DestroyAllPools();

            while (!SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.CheckAllScenesLoaded(true))
            {
                yield return null;
            }

            // The do-while yields at least one frame before checking isDone, then polls each frame
            // until the unload completes.
            AsyncOperation asyncOp = Resources.UnloadUnusedAssets();
            do
            {
                yield return null;
            }
            while (!asyncOp.isDone);

            LogGameMode("MODE STATE : ENTERING");
            // Scene loads arriving from here on are still queued, since the state is not
            // NOT_CHANGING.
            m_ModeChangeState = ModeChangeState.ENTERING;

            // The scene list is read again because the addressable scene load and later loads may
            // have changed it since the exit phase.
            List <Scene> sceneList = SceneUtils.GetLoadedScenes();
 
            IEnumerator enterEnumerator = EnterInNewMode(sceneList, m_LastGameModeType, to, isLoad, notifyInstaller, transition, routineNumber);
            while (enterEnumerator.MoveNext())
            {
                yield return null;
            }

            m_NotifyRoutineCount--;

            LogGameMode("MODE STATE : NOT_CHANGING");
            // The state is reset before the queue is drained so that ProcessSceneLoaded can start
            // a new change or notify at once.
            m_ModeChangeState = ModeChangeState.NOT_CHANGING;

            if (m_scenesLoadedQueue.Count > 0)
            {
                MonoBehaviourRunner.RunRoutine(ProcessSceneLoaded(m_scenesLoadedAdditive.PopFront(), m_scenesLoadedQueue.PopFront()));
            }
        }

        /// <summary>
        /// Parallel queues: an entry's scenes and additive flag share an index, and both are popped
        /// together to stay aligned.
        /// </summary>
        private List<List<Scene>> m_scenesLoadedQueue = new List<List<Scene>>();
        private List<bool> m_scenesLoadedAdditive = new List<bool>();

        /// <summary>
        /// Runs exit pre-start polling, disables the input map of the mode being left, and calls
        /// exit-start receivers. It then waits for any fade to black and plays the exit transition
        /// unless the screen is already black. Last, it raises background loading priority and
        /// calls exit-complete receivers. m_CurrentMode still holds the old mode here.
        /// </summary>
        IEnumerator ExitMode(IEnumerable<Scene> loadedScenes, GameModeType from, GameModeType to, bool notifyInstaller, SceneTransition transition, bool showTransitionThrobber)
        {
            IEnumerator WaitForExitIsReady = NotifyGameModeExitAsyncPreStart(loadedScenes, from, to, notifyInstaller);
			while (WaitForExitIsReady.MoveNext())
			{
				yield return null;
			}

            SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled(m_CurrentMode.m_inputMapName, false);

            CallGameModeExitStart(loadedScenes, from, notifyInstaller);

            if (SingletonMonoBehaviour<ScreenFaderBhv>.Instance.FadingToBlack)
            {
                while (SingletonMonoBehaviour<ScreenFaderBhv>.Instance.FadingToBlack)
                {
                    yield return null;
                }
            }

            if (!SingletonMonoBehaviour<ScreenFaderBhv>.Instance.IsBlack)
            {
                TransitionType exitTransition = transition.m_exitTransition;
                // Leaving the main menu always uses a MANUAL exit transition, whatever the mode
                // pair chose.
                if (from == GameModeType.MAIN_MENU)
                {
                    exitTransition = TransitionType.MANUAL;
                }

                IEnumerator fadeTransition = SingletonMonoBehaviour<ScreenFaderBhv>.Instance.PlayTransitionAndWaitForFinish(exitTransition, true, showTransitionThrobber);
                while (fadeTransition.MoveNext())
                {
                    yield return null;
                }
            }

            // Background loading priority goes High for the coming load, and EnterInNewMode
            // restores Normal unless entering LOADING. For example, MAIN_MENU to LOADING sets High
            // and keeps it. LOADING to another mode leaves it untouched on exit and then sets
            // Normal on enter.
            if (from != GameModeType.LOADING)
            {
                Application.backgroundLoadingPriority = ThreadPriority.High;
            }

            CallGameModeExitComplete(loadedScenes, from, notifyInstaller);
        }

        /// <summary>
        /// Runs enter pre-start polling, calls enter-start receivers, and records the frame. After
        /// one more frame it restores loading priority and waits for the fader to finish. It then
        /// plays the enter transition when this is routine 1, waits while the fader blocks, calls
        /// enter-complete receivers, and enables the input map.
        /// </summary>
        IEnumerator EnterInNewMode(IEnumerable<Scene> loadedScenes, GameModeType from, GameModeType to, bool isLoad, bool notifyInstaller, SceneTransition transition, int routineNumber)
        {
            LogGameMode($"ENTERINNEWMODE EnterInNewMode");
            IEnumerator waitForEnterIsReady = NotifyGameModeEnterAsyncPreStart(loadedScenes, from, to, notifyInstaller, isLoad);

			while (waitForEnterIsReady.MoveNext())
			{
				yield return null;
			}

            LogGameMode($"ENTERINNEWMODE CallGameModeEnterStart");
            CallGameModeEnterStart(loadedScenes, to, isLoad, notifyInstaller);
            FrameWhenGameModeEntered = Time.frameCount;

            yield return null; // one full frame for everyone to catch up

            if (to != GameModeType.LOADING)
            {
                Application.backgroundLoadingPriority = ThreadPriority.Normal;
            }

            while (!SingletonMonoBehaviour<ScreenFaderBhv>.Instance.IsFinished)
            {
                yield return null;
            }

            // Routine 1 waits until every other notify routine started meanwhile has ended, so the
            // enter transition plays once, after all of them.
            if (routineNumber == 1)
            {
                while (m_NotifyRoutineCount > 1)
                {
                    yield return null;
                }

                SingletonMonoBehaviour<ScreenFaderBhv>.Instance.PlayTransition(transition.m_enterTransition, false, to.m_showTransitionThrobber);
            }

            while (SingletonMonoBehaviour<ScreenFaderBhv>.Instance.IsBlocking)
            {
                yield return null;
            }

            LogGameMode($"ENTERINNEWMODE CallGameModeEnterComplete");
            CallGameModeEnterComplete(loadedScenes, to, isLoad, notifyInstaller);

            // Enables the input map of m_CurrentMode rather than of the target parameter.
            SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled(m_CurrentMode.m_inputMapName, true);
        }

        /// <summary>
        /// Asks every receiver once. Those that return false are polled each frame until all return
        /// true, and a receiver that answers true is never asked again. Scene receivers are not
        /// tracked here, so each loaded scene is asked. After more than LOG_IS_READY_HOLDUPS_COUNT
        /// frames, every remaining waiter is logged each frame.
        /// </summary>
        IEnumerator NotifyGameModeExitAsyncPreStart(IEnumerable<Scene> loadedScenes, GameModeType from, GameModeType to, bool notifyInstaller)
        {
            int waitedOnCount = 0;
            List<IGameModeExitAsyncPreStart> waitingOnToExit = new List<IGameModeExitAsyncPreStart>();

            bool isExitReady = true;
            if (notifyInstaller)
            {
                CallOnInstaller((IGameModeExitAsyncPreStart gameModeExitIsReady) =>
                {
                    if (!gameModeExitIsReady.GameModeExitAsyncPreStart(from, to))
                    {
                        waitingOnToExit.Add(gameModeExitIsReady);
                        isExitReady = false;
                    }
                });
            }

            CallOnScenes(loadedScenes, (IGameModeExitAsyncPreStart gameModeExitIsReady) => 
            {
                if (!gameModeExitIsReady.GameModeExitAsyncPreStart(from, to))
                {
                    waitingOnToExit.Add(gameModeExitIsReady);
                    isExitReady = false;
                }
            }, false);

            // Removals are collected and applied after the scan, because the list cannot change
            // while it is being enumerated.
            List<IGameModeExitAsyncPreStart> removalList = new List<IGameModeExitAsyncPreStart>();

            while (!isExitReady)
            {
                if (++waitedOnCount > LOG_IS_READY_HOLDUPS_COUNT)
                {
                    foreach (IGameModeExitAsyncPreStart preStart in waitingOnToExit)
                    {
                        Debug.Log(string.Format("Waiting on {0}", preStart.GetType()));
                    }
                }

                yield return null;

                removalList.Clear();
                foreach (IGameModeExitAsyncPreStart preStart in waitingOnToExit)
                {
                    if (preStart.GameModeExitAsyncPreStart(from, to))
                    {
                        removalList.Add(preStart);
                    }
                }

                foreach (IGameModeExitAsyncPreStart removal in removalList)
                {
                    waitingOnToExit.Remove(removal);
                }

                if (waitingOnToExit.Count == 0)
                {
                    isExitReady = true;
                }
            }
        }

        /// <summary>
        /// Calls installer receivers first, then scene receivers, both sorted by CompareExitStart,
        /// then the one-shot callbacks, and finally hides the pause menu.
        /// </summary>
        private void CallGameModeExitStart(IEnumerable<Scene> loadedScenes, GameModeType mode, bool notifyInstaller)
        {
            if (notifyInstaller)
            {
                CallOnInstaller(
                    (IGameModeExitStart gameModeExitStart) => gameModeExitStart.OnGameModeExitStart(mode),
                    GameModeReceiverUtils.CompareExitStart
                );
            }

            CallOnScenes(
                      loadedScenes,
                (IGameModeExitStart gameModeExitStart) => gameModeExitStart.OnGameModeExitStart(mode),
                                                  true,
                                GameModeReceiverUtils.CompareExitStart
            );

            // The list is swapped out before invoking, so a callback that registers another one
            // schedules it for the following exit start, not this one.
            List<Action<GameModeType>> onNextGameModeExitStart = m_OnNextGameModeExitStart;
            m_OnNextGameModeExitStart = new List<Action<GameModeType>>();

            foreach (Action<GameModeType> callback in onNextGameModeExitStart)
            {
                callback.Invoke(mode);
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.HidePauseMenu();
        }

        private void CallGameModeExitComplete(IEnumerable<Scene> loadedScenes, GameModeType mode, bool notifyInstaller)
        {
            if (notifyInstaller)
            {
                CallOnInstaller(
                    (IGameModeExitComplete gamemodeExitComplete) => gamemodeExitComplete.OnGameModeExitComplete(mode),
                    GameModeReceiverUtils.CompareExitComplete
                );
            }

            CallOnScenes(
                         loadedScenes,
                (IGameModeExitComplete gamemodeExitComplete) => gamemodeExitComplete.OnGameModeExitComplete(mode), 
                                                                      true, 
                                               GameModeReceiverUtils.CompareExitComplete
            );

            List<Action<GameModeType>> onNextGameModeExitComplete = m_OnNextGameModeExitComplete;
            m_OnNextGameModeExitComplete = new List<Action<GameModeType>>();

            foreach (Action<GameModeType> callback in onNextGameModeExitComplete)
            {
                callback.Invoke(mode);
            }
        }

        /// <summary>
        /// Same polling as the exit version, but the logging backs off. The first log comes on
        /// frame 6 of waiting, then the threshold doubles and the counter resets, giving logs on
        /// frames 17 and 38 and so on, with the threshold capped at 10000. timesBlocking counts how
        /// many logs have been made.
        /// </summary>
        IEnumerator NotifyGameModeEnterAsyncPreStart(IEnumerable<Scene> loadedScenes, GameModeType from, GameModeType to, bool notifyInstaller, bool isLoad)
        {
            int timesBlocking = 1;
            int waitedOnCount = 0;
            int nextWaitingOnSignal = LOG_IS_READY_HOLDUPS_COUNT;
            bool isEnterReady = true;
            List<IGameModeEnterAsyncPreStart> waitingOnToEnter = new List<IGameModeEnterAsyncPreStart>();

            waitingOnToEnter.Clear();
            isEnterReady = true;
            if (notifyInstaller)
            {
                CallOnInstaller((IGameModeEnterAsyncPreStart gameModeEnterIsReady) =>
                {
                    if (!gameModeEnterIsReady.GameModeEnterAsyncPreStart(from, to, isLoad))
                    {
                        waitingOnToEnter.Add(gameModeEnterIsReady);
                        isEnterReady = false;
                    }
                });
            }
            

            CallOnScenes(
                               loadedScenes,
                                (IGameModeEnterAsyncPreStart gameModeEnterIsReady) => 
                                {
                                     if (!gameModeEnterIsReady.GameModeEnterAsyncPreStart(from, to, isLoad))
                                     {
                                         waitingOnToEnter.Add(gameModeEnterIsReady);
                                         isEnterReady = false;
                                     }
                                }, 
                                 false
            );

            List<IGameModeEnterAsyncPreStart> removalList = new List<IGameModeEnterAsyncPreStart>();

            while (!isEnterReady)
            {
                if (++waitedOnCount > nextWaitingOnSignal)
                {
                    foreach (IGameModeEnterAsyncPreStart preStart in waitingOnToEnter)
                    {
                        Debug.Log(string.Format("Waiting on {0}. Blocking Itr : {1}", preStart.GetType(), timesBlocking));
                    }

                    waitedOnCount = 0;
                    ++timesBlocking;
                    nextWaitingOnSignal *= 2;
                    nextWaitingOnSignal = Mathf.Min(10000, nextWaitingOnSignal);
                }

                yield return null;

                removalList.Clear();
                foreach (IGameModeEnterAsyncPreStart preStart in waitingOnToEnter)
                {
                    if (preStart.GameModeEnterAsyncPreStart(from, to, isLoad))
                    {
                        removalList.Add(preStart);
                    }
                }

                foreach (IGameModeEnterAsyncPreStart removal in removalList)
                {
                    waitingOnToEnter.Remove(removal);
                }

                if (waitingOnToEnter.Count == 0)
                {
                    isEnterReady = true;
                }
            }
        }

        /// <summary>
        /// Calls installer receivers, then scene receivers (tracked, so each scene once per
        /// change), both sorted by CompareEnterStart, then the one-shot enter-start callbacks.
        /// </summary>
        void CallGameModeEnterStart(IEnumerable<Scene> loadedScenes, GameModeType mode, bool isLoad, bool notifyInstaller)
        {
            if (notifyInstaller)
            {
                CallOnInstaller(
                    (IGameModeEnterStart gameModeEnterStart) => gameModeEnterStart.OnGameModeEnterStart(mode, isLoad),
                    GameModeReceiverUtils.CompareEnterStart
                );
            }

            CallOnScenes   (
                                     loadedScenes,
                (IGameModeEnterStart gameModeEnterStart) => gameModeEnterStart.OnGameModeEnterStart(mode, isLoad),
                                                                            true,
                                          GameModeReceiverUtils.CompareEnterStart
            );

            List<Action<GameModeType>> onNextGameModeEnterStart = m_OnNextGameModeEnterStart;
            m_OnNextGameModeEnterStart = new List<Action<GameModeType>>();

            foreach (Action<GameModeType> callback in onNextGameModeEnterStart)
            {
                callback.Invoke(mode);
            }
        }

        /// <summary>
        /// Tracking is per interface type, so a scene marked for enter start is still called here
        /// the first time for enter complete.
        /// </summary>
        void CallGameModeEnterComplete(IEnumerable<Scene> loadedScenes, GameModeType mode, bool isLoad, bool notifyInstaller)
        {
            if (notifyInstaller)
            {
                CallOnInstaller(
                    (IGameModeEnterComplete gamemodeEnterComplete) => gamemodeEnterComplete.OnGameModeEnterComplete(mode, isLoad),
                    GameModeReceiverUtils.CompareEnterComplete
                );
            }

            CallOnScenes   (
                                     loadedScenes,
                (IGameModeEnterComplete gamemodeEnterComplete) => gamemodeEnterComplete.OnGameModeEnterComplete(mode, isLoad),
                                                                                                              true,
                                          GameModeReceiverUtils.CompareEnterComplete
            );

            List<Action<GameModeType>> onNextGameModeEnterComplete = m_OnNextGameModeEnterComplete;
            m_OnNextGameModeEnterComplete = new List<Action<GameModeType>>();

            foreach (Action<GameModeType> callback in onNextGameModeEnterComplete)
            {
                callback.Invoke(mode);
            }
        }

        /// <summary>
        /// Creates the set for a type on first use; sets are only cleared between changes, never
        /// removed.
        /// </summary>
        HashSet<string> GetScenesNotifiedForType(Type interfaceType)
        {
            HashSet<string> hash;
            if (!m_NotifiedSceneByType.TryGetValue(interfaceType, out hash))
            {
                hash = new HashSet<string>();
                m_NotifiedSceneByType.Add(interfaceType, hash);
            }

            return hash;
        }

        /// <summary>
        /// With the preference on, writes to the log file only, even when alwaysLogToDebug is set.
        /// With it off, messages go to the Unity console only when alwaysLogToDebug is true.
        /// </summary>
        private void LogGameMode(string log, bool alwaysLogToDebug = false)
        {
            if (TextBasedEditorPrefsBaseType.LOG_GAME_MODE_CHANGES.GetValue())
            {
                LogToFileUtils.AppendToLog(DEBUG_LOG_FILE_NAME, "GameModeMgr : " + log);
            }
            else if(alwaysLogToDebug)
            {
                Debug.Log(log);
            }
        }
    }
}
