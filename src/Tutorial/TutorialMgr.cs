/*
 * Collects triggered tutorial types, filters them against the current profile's finished list, and
 * presents them as full-screen pop-ups or pooled toasts. Triggers arrive as
 * EventTutorialTypeTriggered, pass the checks in HandleTutorialType and join m_queuedTypes. Every
 * LateUpdate, ProcessQueue takes at most one type once GetCanProcess allows it, marks it finished
 * and hands it to ProcessTutorialType. A toast stays in m_activeToasts and counts in
 * m_toastsSpawned until its PlayableDirector stops; the stop callback then returns it to the pool.
 * Game mode changes move live toasts to the new UI's container or flush everything, and profile
 * changes save and reload the finished list.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Assets.Code.Tutorial.Events;
using LoadingSequencer.Src;
using RedExternal;
using System;
using UnityEngine.Playables;
using Assets.Code.Options;
using Assets.Code.Locale.Events;
using System.Collections.Generic;
using System.IO;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Library;
using Assets.Code.Map;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Tutorial
{
    public class TutorialMgr : SingletonMonoBehaviour<TutorialMgr>, IGameModeEnterStart, IGameModeExitComplete
    {
        public const string SAVE_PREFIX = "tutorial_";
        public const string SAVE_SUFFIX = ".json";

        /// <summary>
        /// Limit on live toasts, checked only in GetCanProcess(true). With the value 3 and three
        /// toasts showing, a fourth queued toast waits until a director stops, but a queued pop-up
        /// still goes through.
        /// </summary>
        [SerializeField]
        private int m_maxToastsAtOnce = 3;
        [Header("Toasts")]
        [SerializeField]
        private GameObjectPoolBhv m_tutorialToastPool;
        [SerializeField]
        private Transform m_backupToastContainer;

        /// <summary>
        /// Queue kept in FIFO order, with no duplicates (HandleTutorialType rejects them); a queued
        /// pop-up is taken ahead of every toast.
        /// </summary>
        private List<TutorialType> m_queuedTypes;
        /// <summary>
        /// Raised by one when a toast spawns and lowered by one in that toast's director stop
        /// callback; this is the count compared with m_maxToastsAtOnce.
        /// </summary>
        private int m_toastsSpawned;
        private List<TutorialToastUIBhv> m_activeToasts;
        /// <summary>
        /// Set when DismissAllToasts is performed and cleared by the next OpenToast release, so
        /// that release does not open the newest toast.
        /// </summary>
        private bool m_dismissingTutorials = false;
        /// <summary>
        /// One instance kept for the object's lifetime; profile switches and loads clear it and
        /// refill it rather than replace it.
        /// </summary>
        private TutorialSaveInstance m_saveInst;

        [SystemStart(null)]
        [RunInMainThread]
        protected override void Initialize()
        {
            // The lists and the save instance are created before AddListeners runs, so an early
            // event or input never sees a null field.
            base.Initialize();
            m_queuedTypes = new List<TutorialType>();
            m_activeToasts = new List<TutorialToastUIBhv>();
            m_saveInst = new TutorialSaveInstance();
            m_tutorialToastPool.Init();

            AddListeners();
        }

        protected override void DoShutdown()
        {
            RemoveListeners();
            base.DoShutdown();
        }

        public TutorialSaveInstance SaveInstance => m_saveInst;

        private void AddListeners()
        {
            EventManager.AddListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged, false, -1000);
            EventManager.AddListener<EventTutorialTypeTriggered>(HandleEventTutorialTypeTriggered, false, -1000);
            EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);

            InputSystemBhv.AddListener("OpenToast", HandleOpenTutorial);
            InputSystemBhv.AddListener("DismissAllToasts", HandleDismissAllTutorials);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged);
            EventManager.RemoveListener<EventTutorialTypeTriggered>(HandleEventTutorialTypeTriggered);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);

            InputSystemBhv.RemoveListener("OpenToast", HandleOpenTutorial);
            InputSystemBhv.RemoveListener("DismissAllToasts", HandleDismissAllTutorials);
        }

        /// <summary>
        /// Triggers HERO_PATHS when entering HERO_SELECT straight from DRIVING, then moves or
        /// flushes the toasts to suit the entering mode.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            var exitingGameMode = GameModeMgr.Instance.GetPreviousMode();

            if ((enteringGameMode == GameModeType.HERO_SELECT)
                && (exitingGameMode == GameModeType.DRIVING)) {

                Roster roster = CampaignBhv.Instance.Roster;
                bool validActorFound = false;
                // Scans the whole actor library, keeps only actors in the roster, and stops at the
                // first one with a data path not viewed by default.
                for (int i = 0; i < SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetNumberOfLibraryElements(); i++) {
                    ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElementAtIndex(i);
                    if (roster.GetIsActorInRoster(actor.ActorGuid)) {
                        List<ActorDataPath> actorDataPaths = ActorPathCalculation.GetActorDataPaths(actor.ActorDataClass);
                        if (actorDataPaths.Exists(path => path.m_ViewedByDefault == false)) {
                            validActorFound = true;
                            break;
                        }
                    }
                }

                if (validActorFound) {
                    EventTutorialTypeTriggered.Trigger(TutorialType.HERO_PATHS);
                }
            }

            // DRIVING and COMBAT use their own UI's toast container, MAIN_MENU drops every toast
            // and queued type, and every other mode falls back to m_backupToastContainer.
            if (enteringGameMode == GameModeType.DRIVING) {
                ReparentActiveToasts(GameUIBhv.Instance.GetToastContainer());
            }
            else if (enteringGameMode == GameModeType.COMBAT) {
                ReparentActiveToasts(CombatUiBhv.Instance.GetToastContainer());
            }
            else if (enteringGameMode == GameModeType.MAIN_MENU) {
                // Queued types are recorded as finished before the queue is cleared, so they will
                // not trigger again later.
                SetUnpresentedToastsFinished();
                m_queuedTypes.Clear();
                ClearActiveToasts();
            }
            else {
                ReparentActiveToasts(m_backupToastContainer);
            }

            // Debug: queue every toast tutorial to see the effects of the tutorials persisting across modes.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TEST_QUEUE_TUTORIAL_TOASTS)) {
                foreach (TutorialType type in CustomEnum<TutorialType>.GetInstances()) {
                    if (type.m_presentationType == TutorialPresentationType.Toast) {
                        m_queuedTypes.Add(type);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the tutorial state after leaving ALTAR_OF_HOPE, and flushes queued and live toasts
        /// when the next mode is MAIN_MENU or CINEMATIC.
        /// </summary>
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.ALTAR_OF_HOPE) {
                SaveUtils.SaveTutorialManager();
            }
            var enteringGameMode = GameModeMgr.Instance.GetNextMode();
            if (enteringGameMode == GameModeType.MAIN_MENU || enteringGameMode == GameModeType.CINEMATIC) {
                if (m_queuedTypes != null) {
                    SetUnpresentedToastsFinished();
                    m_queuedTypes.Clear();
                    ClearActiveToasts();
                }
            }
        }

        private void HandleDismissAllTutorials(string actionname, InputActionDelegateValues values)
        {
            // Acts only on the performed phase; each active toast is told to dismiss.
            if (values.m_performed) {
                m_dismissingTutorials = true;
                foreach (TutorialToastUIBhv toast in m_activeToasts) {
                    toast.Dismiss();
                }
            }
        }

        private void HandleOpenTutorial(string actionname, InputActionDelegateValues values)
        {
            // Only opens up the most recent toast spawned.
            if (values.m_canceled) {
                if (m_dismissingTutorials) {
                    m_dismissingTutorials = false;
                    return;
                }

                if (m_activeToasts.Count > 0) {
                    m_activeToasts[m_activeToasts.Count - 1].OpenTutorial();
                }
            }
        }

        private void HandleEventCurrentProfileChanged(EventCurrentProfileChanged evt)
        {
            // The queue is flushed into the old profile's finished list before that list is saved
            // and cleared.
            SetUnpresentedToastsFinished();
            m_queuedTypes.Clear();
            ClearActiveToasts();

            if (evt.IsPreviousProfileValid) {
                // Save off state of tutorial mgr to previous profile.
                uint previousGuid = evt.m_PreviousProfileGuid;
                // The file is written only when the previous GUID still resolves to a profile, so
                // a profile the lookup can't find gets no tutorial file.
                if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetProfileByGUID(previousGuid) != null) {
                    SaveToJson(SaveUtils.PROFILES_SAVE_ROOT_PATH, previousGuid);
                }
            }

            // Clear out state of tutorial mgr regardless of whether the previous profile existed or not.
            m_saveInst.Clear();

            // Load state of tutorial mgr for current profile.
            SaveUtils.LoadTutorialsForProfile(SingletonMonoBehaviour<ProfileBhv>.Instance.GetProfileByGUID(evt.m_CurrentProfileGuid));

            // Debug! Automatically complete all tutorial types.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TEST_ALL_TUTORIALS)) {
                List<TutorialType> finishedTypes = m_saveInst.FinishedTutorials;
                // The list is refilled only when its size differs from the number of tutorial
                // types. With all types already listed, it stays as loaded.
                if (finishedTypes.Count != CustomEnum<TutorialType>.GetInstanceCount()) {
                    finishedTypes.Clear();
                    for (int i = 0; i < CustomEnum<TutorialType>.GetInstanceCount(); i++) {
                        var instance = CustomEnum<TutorialType>.Cast(i);
                        finishedTypes.Add(instance);
                    }
                }
            }
        }

        private void HandleEventTutorialTypeTriggered(EventTutorialTypeTriggered evt)
        {
            HandleTutorialType(evt.m_type);
        }

        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            foreach (TutorialToastUIBhv toast in m_activeToasts) {
                toast.ResetText();
            }
        }

        /// <summary>
        /// Applies its gates in order: global disable, non-triggerable type, missing profile system
        /// or profile, editor option override, already finished. Only a type that passes all of
        /// them is either marked finished at once (player option off) or queued.
        /// </summary>
        private void HandleTutorialType(TutorialType tutorialType)
        {
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_TUTORIALS)) {
                return;
            }

            if (!tutorialType.CanBeTriggered) {
                Debug.LogError($"Tutorial type \"{tutorialType}\" should never get triggered directly.", gameObject);
                return;
            }

            if (!ProfileBhv.HasInstance()) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.GAME_TAG, $"Couldn't get {nameof(ProfileBhv)} for tutorial trigger \"{tutorialType}\".", gameObject);
                return;
            }

            if (ProfileBhv.Instance.GetCurrentProfile() == null) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.GAME_TAG, $"No active profile for checking if tutorial trigger \"{tutorialType}\" was previously seen.", gameObject);
                return;
            }

            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS)
                && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OPTIONS_TUTORIALS_ENABLED)) {

                RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG, $"Ignoring tutorial type \"{tutorialType}\" because tutorials are disabled in the editor prefs.", gameObject);
                return;
            }

            List<TutorialType> finishedTypes = m_saveInst.FinishedTutorials;
            if (finishedTypes.Contains(tutorialType)) {
                RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG, $"Ignoring previously-processed tutorial type \"{tutorialType}\".", gameObject);
                return;
            }

            // If the player has disabled tutorials, process the type immediately and do not enqueue.
            if (!OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.TUTORIALS_ENABLED))
            {
                // Pad in all minor tutorials as seen since we're suppressing the need to view them later.
                if (tutorialType.IsMajor) {
                    // With the player's tutorials turned off, nothing is shown. A major type marks
                    // the non-triggerable minors of its category as finished; a minor type marks
                    // its parent. The type itself is then added without a duplicate check, which
                    // is safe because finished types already returned earlier.
                    foreach (TutorialType minorTutorial in TutorialType.GetMinorTypes(tutorialType.m_category)) {
                        if (!minorTutorial.CanBeTriggered && !finishedTypes.Contains(minorTutorial)) {
                            finishedTypes.Add(minorTutorial);
                        }
                    }
                }
                else {
                    TutorialType majorTutorial = tutorialType.m_parent;
                    if (!finishedTypes.Contains(majorTutorial)) {
                        finishedTypes.Add(majorTutorial);
                    }
                }

                // Process the final installment.
                finishedTypes.Add(tutorialType);

                // Abort enqueuing.
                return;
            }

            // A type already waiting is not queued twice; the warning is the only effect.
            if (m_queuedTypes.Contains(tutorialType)) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.GAME_TAG, $"Tutorial type \"{tutorialType}\" already queued.", gameObject);
                return;
            }

            m_queuedTypes.Add(tutorialType);
        }

        /// <summary>
        /// Profile GUID 42 gives "tutorial_42.json".
        /// </summary>
        public static string GetSaveFilename(uint profileGuid)
        {
            return $"{SAVE_PREFIX}{profileGuid}{SAVE_SUFFIX}";
        }

        /// <summary>
        /// Reads "&lt;loadFolder&gt;/tutorial_&lt;guid&gt;.json". If the file is missing or does
        /// not parse to a JObject, the method logs and returns with m_saveInst unchanged.
        /// </summary>
        public void LoadFromJson(string loadFolder, uint profileGuid)
        {
            string saveFilename = GetSaveFilename(profileGuid);
            string savePath = $"{loadFolder}/{saveFilename}";

            if (!File.Exists(savePath)) {
                RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG, $"No tutorial save file \"{savePath}\" exists.", gameObject);
                return;
            }

            string jsonString = FileUtils.ReadAllText(savePath, true);
            JObject worldBhvData = JsonSerializationUtils.TryParse(jsonString, false);
            if (worldBhvData == null) {
                Debug.LogError($"Couldn't obtain valid JObject from tutorial save file \"{savePath}\".", gameObject);
                return;
            }

            TutorialSaveInstance data = TutorialSaveInstance.FromJson(worldBhvData);
            // CopyTo appends, so the clear is needed to keep old entries from mixing with the
            // loaded ones.
            m_saveInst.Clear();
            data.CopyTo(m_saveInst);
        }

        public void SaveToJson(string saveFolder, uint profileGuid)
        {
            string saveFilename = GetSaveFilename(profileGuid);
            string savePath = $"{saveFolder}/{saveFilename}";
            // ToJson sorts the live lists and removes duplicate finished entries in place before
            // they are serialized.
            JObject saveData = m_saveInst.ToJson() as JObject;
            FileUtils.SaveTextToFile(savePath, saveData.ToString());
        }

        /// <summary>
        /// Returns false while the archive or a biome title is showing, no run has started, the
        /// game is over, narration panels are driving, the mode is changing, or the screen fader is
        /// not clear. With checkTutorialState set, a queued pop-up returns true before the toast
        /// limit is checked. Toasts pass false, so an already spawned toast is never held back by
        /// the limit.
        /// </summary>
        private bool GetCanProcess(bool checkTutorialState)
        {
            if (CommonUiBhv.Instance.IsTutorialArchiveDisplaying) {
                return false;
            }

            if (CommonUiBhv.Instance.IsBiomeTitleDisplaying) {
                return false;
            }

            if (!RunBhv.Instance.IsRunStarted) {
                return false;
            }

            if (RunBhv.Instance.GameManager.IsGameOver()) {
                return false;
            }

            if (MapMgrBhv.HasInstance() && MapMgrBhv.Instance.IsDrivingThroughNarrationPanels()) {
                return false;
            }

            if (GameModeMgr.Instance.IsChangingState()) {
                return false;
            }	
            
            if (!ScreenFaderBhv.Instance.IsClear) {
                return false;
            }

            if (checkTutorialState) {
                // Is there a popup tutorial to process?
                if (m_queuedTypes.Exists(type => type.m_presentationType == TutorialPresentationType.PopUp)) {
                    return true;
                }

                if (m_toastsSpawned >= m_maxToastsAtOnce) {
                    return false;
                }
            }
            return true;
        }

        private void ReparentToast(TutorialToastUIBhv toast, Transform parent)
        {
            // worldPositionStays false keeps the toast's local layout values under the new
            // container.
            toast.transform.SetParent(parent, false);
        }

        private void ReparentActiveToasts(Transform parent)
        {
            foreach (TutorialToastUIBhv toast in m_activeToasts) {
                ReparentToast(toast, parent);
            }
        }

        /// <summary>
        /// Calls OpenTutorial on the first active toast of the given type only; later matches are
        /// left alone, and nothing happens if none match.
        /// </summary>
        public void CloseTutorialToast(TutorialType type)
        {
            for (int i = 0; i < m_activeToasts.Count; i++) {
                TutorialToastUIBhv toast = m_activeToasts[i];
                if (toast.GetTutorialType() == type) {
                    toast.OpenTutorial();
                    break;
                }
            }
        }

        /// <summary>
        /// Marks the related major or minor types as finished, then presents the type: a pop-up
        /// drops the live toasts and shows the screen, and a toast is spawned from the pool with
        /// its callbacks.
        /// </summary>
        private void ProcessTutorialType(TutorialType tutorialType)
        {
            List<TutorialType> finishedTypes = m_saveInst.FinishedTutorials;

            // Pad in all (other) minor tutorials as seen since we're suppressing the need to view them later.
            if (tutorialType.IsMajor) {
                foreach (TutorialType minorType in TutorialType.GetMinorTypes(tutorialType.m_category)) {
                    if (!minorType.CanBeTriggered && !finishedTypes.Contains(minorType)) {
                        finishedTypes.Add(minorType);
                    }
                }
            }
            else {
                TutorialType majorTutoralType = tutorialType.m_parent;
                if (!finishedTypes.Contains(majorTutoralType)) {
                    finishedTypes.Add(majorTutoralType);
                }
            }

            switch (tutorialType.m_presentationType) {
                case TutorialPresentationType.PopUp: {
                    // Live toasts are ended before the tutorial screen is shown.
                    ClearActiveToasts();
                    SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowTutorialScreen(tutorialType);
                    break;
                }
                case TutorialPresentationType.Toast: {
                    // Counted before spawning, so the next GetCanProcess(true) call already sees
                    // this toast.
                    m_toastsSpawned++;
                    GameObject go = m_tutorialToastPool.Spawn();
                    TutorialToastUIBhv toastBhv = go.GetComponent<TutorialToastUIBhv>();
                    m_activeToasts.Add(toastBhv);

                    // Gate that the toast checks before it opens the tutorial screen; it skips the
                    // toast limit.
                    Func<bool> preqCmd = () =>
                    {
                        return GetCanProcess(false);
                    };
                    Action showCmd = () =>
                    {
                        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowTutorialScreen(tutorialType);
                    };
                    Action<PlayableDirector> onStopCmd = null;
                    // Declared as null first so the lambda can refer to itself and unsubscribe
                    // from director.stopped. Without that, a recycled director would call it again
                    // on a later stop, and the counter would drop twice.
                    onStopCmd = (director) =>
                    {
                        m_toastsSpawned--;
                        director.stopped -= onStopCmd;
                        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(director, null);
                        m_activeToasts.Remove(toastBhv);
                        m_tutorialToastPool.Recycle(director.gameObject);

                        CheckActiveToastsToEnableButtonPrompt();
                    };

                    // The new toast is already in m_activeToasts, so it is reparented along with
                    // the others. Only the fallback branch plays the toast itself; in the other
                    // two branches the UI's ShowTutorialToast receives it.
                    if (GameModeMgr.CurrentMode == GameModeType.DRIVING && GameUIBhv.Instance.AreRibbonsActive) {
                        ReparentActiveToasts(GameUIBhv.Instance.GetToastContainer());
                        toastBhv.Init(tutorialType, preqCmd, showCmd, onStopCmd);
                        GameUIBhv.Instance.ShowTutorialToast(toastBhv);
                    }
                    else if (GameModeMgr.CurrentMode == GameModeType.COMBAT) {
                        ReparentActiveToasts(CombatUiBhv.Instance.GetToastContainer());
                        toastBhv.Init(tutorialType, preqCmd, showCmd, onStopCmd);
                        CombatUiBhv.Instance.ShowTutorialToast(toastBhv);
                    }
                    else {
                        ReparentActiveToasts(m_backupToastContainer);
                        toastBhv.Init(tutorialType, preqCmd, showCmd, onStopCmd);
                        toastBhv.transform.SetParent(m_backupToastContainer, false);
                        toastBhv.PlayToast();
                    }

                    break;
                }
                default: {
                    Debug.LogError($"{nameof(ProcessTutorialType)}() unhandled {nameof(TutorialPresentationType)} \"{tutorialType.m_presentationType}\".", gameObject);
                    break;
                }
            }
        }

        public void CheckActiveToastsToEnableButtonPrompt()
        {
            foreach (TutorialToastUIBhv toast in m_activeToasts) {
                toast.CheckToEnableButtonPrompt();
            }
        }

        public void RecycleTutorialToast(GameObject go)
        {
            m_tutorialToastPool.Recycle(go);
        }

        /// <summary>
        /// Presents at most one tutorial per call. It returns early when tutorials are disabled, no
        /// profile is active, the queue is empty, or GetCanProcess(true) fails.
        /// </summary>
        private void ProcessQueue()
        {
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_TUTORIALS)) {
                return;
            }

            // We do not want tutorials to pop up during splash screens, etc..
            if (!ProfileBhv.HasInstance()) {
                return;
            }
            else if (ProfileBhv.Instance.GetCurrentProfile() == null) {
                return;
            }

            // Only ignore tutorial logic when overriding options AND when the editor pref enabling tutorials is not toggled on.
            if (!OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.TUTORIALS_ENABLED) || 
                TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS)
                    && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OPTIONS_TUTORIALS_ENABLED)) {
                // && binds tighter than ||, so this returns when the player option is off, or when
                // the override pref is on and the editor tutorials pref is off.
                return;
            }

            // Is there nothing to do?
            if (m_queuedTypes.IsEmpty()) {
                return;
            }

            // Are we in a state in which a tutorial should not be processed at this time?
            if (!GetCanProcess(true)) {
                return;
            }

            TutorialType type = null;
            List<TutorialType> finishedTypes = m_saveInst.FinishedTutorials;

            // Should a popup tutorial get prioritized in the queue?
            int popUpIndex = m_queuedTypes.FindIndex(queued => queued.m_presentationType == TutorialPresentationType.PopUp);
            // A queued pop-up wins, and the whole queue, pop-up included, is marked finished and
            // emptied. For [toastA, popupB, toastC], only popupB is shown, and toastA and toastC
            // are never presented. The loop runs backwards so RemoveAt does not shift entries not
            // yet visited.
            if (popUpIndex >= 0) {
                type = m_queuedTypes[popUpIndex];

                // Every other queued tutorial type is rendered moot by the popup tutorial type.
                for (int i = m_queuedTypes.Count - 1; i >= 0; i--) {
                    TutorialType queuedType = m_queuedTypes[i];

                    if (!finishedTypes.Contains(queuedType)) {
                        finishedTypes.Add(queuedType);
                    }

                    m_queuedTypes.RemoveAt(i);
                }

                // Just in case our game crashes.
                SaveUtils.SaveTutorialManager();
            }
            else{
                // Without a pop-up, the oldest queued type is taken.
                type = m_queuedTypes.PopFront();
            }

            // Record that we have processed this tutorial.
            finishedTypes.AddIfDoesntContain(type);
            // The type is marked finished before it is presented, so a later trigger of the same
            // type is ignored even while it is still showing.
            ProcessTutorialType(type);
        }

        private void LateUpdate()
        {
            ProcessQueue();
        }

        public void HideActiveToasts()
        {
            foreach (TutorialToastUIBhv toast in m_activeToasts) {
                toast.GetComponent<TutorialToastUIBhv>().Hide();
            }
        }

        public void RevealActiveToasts()
        {
            foreach (TutorialToastUIBhv toast in m_activeToasts) {
                toast.GetComponent<TutorialToastUIBhv>().Reveal();
            }
        }

        public bool HasActiveToasts()
        {
            return m_activeToasts.Count > 0;
        }

        /// <summary>
        /// Calls Resume on each live toast but removes nothing itself; entries leave m_activeToasts
        /// only through the director stop callback. Iterating from the end keeps the loop valid if
        /// that callback fires during Resume.
        /// </summary>
        private void ClearActiveToasts()
        {
            for (int i = m_activeToasts.Count - 1; i >= 0; i--) {
                m_activeToasts[i].GetComponent<TutorialToastUIBhv>().Resume();
            }
        }

        /// <summary>
        /// Null checks let this run from mode or profile handlers even before Initialize has
        /// created the fields.
        /// </summary>
        private void SetUnpresentedToastsFinished()
        {
            if (m_saveInst != null) {
                // Record that we have processed this tutorial.
                List<TutorialType> finishedTypes = m_saveInst.FinishedTutorials;
                if (m_queuedTypes != null) {
                    foreach (TutorialType queuedType in m_queuedTypes) {
                        finishedTypes.AddIfDoesntContain(queuedType);
                    }
                }
            }
        }
    }
}
