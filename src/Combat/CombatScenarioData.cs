/*
 * Holds the setup for one combat encounter. It keeps a sequence of battle configurations and an
 * index into it, an optional extra configuration rolled for the current battle, pre-rolled loot,
 * the arena scene name and the party guids captured at construction. The constructors chain down
 * to the six-argument one, which rolls the extra configuration, adds its loot and applies scene
 * overrides. The id-based chain first builds the sequence by following RollNextBattleConfiguration
 * and pre-rolls loot when there is more than one battle. Fields without DontSerializeToJson
 * round-trip through SaveToJson and FromJson. Load must run before Unload, and the IsLoading,
 * IsLoaded, IsUnloading and IsUnloaded properties are derived from the flags those calls and their
 * scene callbacks set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Loading;
using Assets.Code.Loot;
using Assets.Code.Management;
using Assets.Code.Story;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Assets.Code.Combat
{
    public class CombatScenarioData
    {
        public const string SCENE_NAME_COMBAT = "combat";

        /// <summary>
        /// Set true by the main constructor when any enemy in the current configuration's enemy
        /// list is an end boss.
        /// </summary>
        public readonly bool m_IsEndBoss = false;
        /// <summary>
        /// Never null after the main constructor, which substitutes UNSET; FromJson rejects data
        /// where this is null.
        /// </summary>
        public readonly CombatSource m_LoadedFrom;

        /// <summary>
        /// These story fields are assigned only by the story constructor; other constructors leave
        /// them at their defaults.
        /// </summary>
        public readonly uint m_StoryActorGuid;
        public readonly string m_StoryActorDataId;
        public readonly StoryChoiceDefinition m_StoryChoice;
        public readonly StoryType m_StoryType;

        /// <summary>
        /// The whole battle sequence; m_CurrentBattleConfigurationIndex selects the battle being
        /// fought, and the battle counts are measured against this list.
        /// </summary>
        private List<BattleConfiguration.BattleConfigurationDefinition> m_BattleConfigurations;
        private int m_CurrentBattleConfigurationIndex;
        /// <summary>
        /// Rolled once per construction from the current configuration; null when nothing was
        /// rolled.
        /// </summary>
        private BattleConfiguration.BattleConfigurationDefinition m_AdditionalBattleConfiguration;

        /// <summary>
        /// Created by the parameterless constructor, so the main constructor can append to it
        /// without a null check.
        /// </summary>
        private List<LootPreRoll> m_LootPreRolls;

        private string m_BackgroundSceneName;
        /// <summary>
        /// A copy taken at construction, so later roster changes do not alter it.
        /// </summary>
        private List<uint> m_StartingPartyActorGuids;

        /// <summary>
        /// The fields marked DontSerializeToJson are runtime load and unload state and are not
        /// written by SaveToJson.
        /// </summary>
        [DontSerializeToJson]
        private bool m_IsBackgroundSceneLoading;

        [DontSerializeToJson]
        private bool m_IsBackgroundSceneUnloading;

        [DontSerializeToJson]
        private bool m_IsLoadStarted = false;

        [DontSerializeToJson]
        private bool m_IsUnloadStarted = false;

        /// <summary>
        /// The object passed to Load, handed back to UnloadAdditiveScene so the unload matches the
        /// load request.
        /// </summary>
        [DontSerializeToJson]
        private Object m_LoadSource;

        [DontSerializeToJson]
        private AsyncOperationHandle<SceneInstance> m_CombatIntroHandle;

        /// <summary>
        /// Only creates the loot list; the main constructor chains here first so the list exists
        /// before it is filled.
        /// </summary>
        public CombatScenarioData()
        {
            m_LootPreRolls = new List<LootPreRoll>();
        }

        /// <summary>
        /// Takes the combat source from storyType.m_CombatSource; the story fields are assigned
        /// after the chained constructors finish, so the end-boss scan and loot rolls there do not
        /// see them.
        /// </summary>
        public CombatScenarioData(string battleConfigurationId, string backgroundScene, ActorInstance storyActor, StoryChoiceDefinition storyChoice, StoryType storyType) : 
            this(battleConfigurationId, backgroundScene, storyType.m_CombatSource)
        {
            m_StoryActorGuid = storyActor.ActorGuid;
            m_StoryActorDataId = storyActor.ActorDataId;
            m_StoryChoice = storyChoice;
            m_StoryType = storyType;
        }

        /// <summary>
        /// Builds the sequence from a single configuration id and starts at index 0.
        /// </summary>
        public CombatScenarioData(string battleConfigurationId, string backgroundScene, CombatSource loadedFrom) :
            this(GatherBattleConfigurationSequence(battleConfigurationId, loadedFrom), 0, backgroundScene, loadedFrom)
        {
        }

        /// <summary>
        /// Pre-rolls loot across the sequence (null for a single battle) and reads the current
        /// party guids from the campaign roster.
        /// </summary>
        public CombatScenarioData(List<BattleConfiguration.BattleConfigurationDefinition> battleConfigurations, int currentBattleConfigurationIndex, string backgroundScene, CombatSource loadedFrom) :
            this(battleConfigurations, currentBattleConfigurationIndex, GatherSequenceLootPreRolls(battleConfigurations, loadedFrom),
                backgroundScene, SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY),
                loadedFrom)
        {
        }

        /// <summary>
        /// Reuses the arena name, starting party and source of an existing scenario.
        /// BackgroundSceneName may already have been replaced by Load with the arena that was
        /// actually found.
        /// </summary>
        public CombatScenarioData(IReadOnlyList<BattleConfiguration.BattleConfigurationDefinition> battleConfigurations, int currentBattleConfigurationIndex, IReadOnlyList<LootPreRoll> sequenceLootPreRolls, CombatScenarioData sourceCombatScenarioData) :
            this(battleConfigurations, currentBattleConfigurationIndex, sequenceLootPreRolls, sourceCombatScenarioData.BackgroundSceneName,
                sourceCombatScenarioData.m_StartingPartyActorGuids, sourceCombatScenarioData.m_LoadedFrom)
        {
        }

        /// <summary>
        /// Main constructor. The caller must pass a non-empty configuration list, a valid index and
        /// a non-null party list, because the current configuration is read by direct indexing and
        /// the guids are appended without a check.
        /// </summary>
        public CombatScenarioData(IReadOnlyList<BattleConfiguration.BattleConfigurationDefinition> battleConfigurations, int currentBattleConfigurationIndex, IReadOnlyList<LootPreRoll> sequenceLootPreRolls, 
            string backgroundScene, IReadOnlyList<uint> startingPartyActorGuids, CombatSource loadedFrom) : this()
        {
            // A missing source is replaced with UNSET and logged, so m_LoadedFrom is never null
            // from here on.
            if (loadedFrom == null)
            {
                loadedFrom = CombatSource.UNSET;
                Debug.LogErrorFormat("CombatScenarioData: No combat source set, check TriggerCombatBhv to make sure its defined");
            }

            if(battleConfigurations != null)
            {
                // Copied so later changes to the caller's list do not affect this scenario.
                m_BattleConfigurations = new List<BattleConfiguration.BattleConfigurationDefinition>(battleConfigurations);
            }
            m_CurrentBattleConfigurationIndex = currentBattleConfigurationIndex;
            // Null means no sequence pre-rolls were made, which GatherSequenceLootPreRolls returns
            // for sequences of zero or one battle.
            if (sequenceLootPreRolls != null)
            {
                m_LootPreRolls.AddRange(sequenceLootPreRolls);
            }

            var currentConfigDef = m_BattleConfigurations[m_CurrentBattleConfigurationIndex];
            // Rolled afresh each time a scenario is built, so two scenarios built from the same
            // configuration can differ.
            m_AdditionalBattleConfiguration = currentConfigDef.RollAdditionalBattleConfiguration();
            if (m_AdditionalBattleConfiguration != null)
            {
                // With no sequence pre-rolls, the main configuration has no loot entry yet, so one
                // is added before the extra one. A single battle with an extra roll ends with two
                // entries, main then extra. A pre-rolled sequence gets only the extra entry
                // appended.
                if (sequenceLootPreRolls == null)
                {
                    LootPreRoll mainBattleConfigLootPreRoll = new LootPreRoll(currentConfigDef.m_Id, currentConfigDef.GetLootTables(loadedFrom, true));
                    m_LootPreRolls.Add(mainBattleConfigLootPreRoll);
                }
                LootPreRoll additionalBattleConfigLootPreRoll = new LootPreRoll(m_AdditionalBattleConfiguration.m_Id, m_AdditionalBattleConfiguration.GetLootTables(loadedFrom, true));
                m_LootPreRolls.Add(additionalBattleConfigLootPreRoll);
            }
            

            m_BackgroundSceneName = backgroundScene;
            m_StartingPartyActorGuids = new List<uint>();
            m_StartingPartyActorGuids.AddRange(startingPartyActorGuids);

            // The configuration's background override replaces the given scene, except when the
            // BATTLE_TEST_TEAM_1 editor pref is set and a scene name was supplied. An override of
            // null leaves the given scene in place.
            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_1) || string.IsNullOrEmpty(m_BackgroundSceneName))
            {
                if(currentConfigDef != null && currentConfigDef.m_BackgroundSceneOverride != null)
                {
                    m_BackgroundSceneName = currentConfigDef.m_BackgroundSceneOverride;
                }
            }

            // A non-empty BATTLE_TEST_COMBAT_ARENA editor pref takes priority over both the given
            // scene and the configuration override.
            string debugSceneName = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_COMBAT_ARENA);
            if (!StringUtils.IsNullOrEmpty(debugSceneName))
            {
                m_BackgroundSceneName = debugSceneName;
            }

            // Find any IsEndBoss enemies, and mark the scenario A IsEndBoss scenario
            foreach (string actorDataId in CurrentBattleConfiguration.m_EnemyActors)
            {
                // Unknown ids return null and are skipped. Only the current configuration's
                // enemies are checked, not those of the extra configuration, and the flag stays
                // true once any boss is found.
                ActorDataClass actorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(actorDataId);
                if (actorDataClass != null && actorDataClass.IsEndBoss)
                {
                    m_IsEndBoss = true;
                }
            }

            // Assigned last, after any substitution of UNSET above.
            m_LoadedFrom = loadedFrom;
        }

        /// <summary>
        /// Writes each field except those marked DontSerializeToJson, so load and unload flags and
        /// the intro handle are not saved.
        /// </summary>
        public JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        /// <summary>
        /// Returns null rather than a partial object when the current configuration cannot be
        /// resolved or the source is missing. Both checks always run, so both errors can be logged
        /// for the same data.
        /// </summary>
        public static CombatScenarioData FromJson(JToken data)
        {
            CombatScenarioData combatScenarioData = JsonSerializationUtils.PerFieldFromJson<CombatScenarioData>(data);
            bool isValid = true;
            if (combatScenarioData.CurrentBattleConfiguration == null)
            {
                Debug.LogError("CombatScenarioData: Load from Json failed because of invalid battle configuration");
                isValid = false;
            }
            if (combatScenarioData.m_LoadedFrom == null)
            {
                Debug.LogError("CombatScenarioData: Load from Json failed because of invalid m_LoadedFrom");
                isValid = false;
            }
            if (!isValid)
            {
                combatScenarioData = null;
            }
            return combatScenarioData;
        }

        /// <summary>
        /// The started flag and the source are recorded before any scene work; Unload later passes
        /// the same source back. A running combat scene is kept rather than loaded again.
        /// </summary>
        public void Load(Object source)
        {
            m_IsLoadStarted = true;
            m_LoadSource = source;

            // Reuse the combat scene if it is already loaded
            bool loadCombatScene = !SceneManager.GetSceneByName(SCENE_NAME_COMBAT).isLoaded;
            if (loadCombatScene)
            {
                TalbeVikSceneManagerBhv.LoadSceneWithLoadingScreen(SCENE_NAME_COMBAT);
            }

            // preload the Actor's prefabs and perform their spawning later in ActorAssemblerBhv
            SingletonMonoBehaviour<ActorCreateGameObjectBhv>.Instance.PreloadCombatScenario(this);

            // Set before the arena search; every path below ends in OnBackgroundSceneLoaded,
            // either at once or from the sceneLoaded callback.
            m_IsBackgroundSceneLoading = true;
            // If combat arena is already loaded then start the battle now
            Regex combatArenaSceneMatcher = SceneUtils.GetCombatArenaSceneRegex();
            // Searches the loaded scenes from the highest index down, so when several scenes match
            // the arena pattern, the one with the highest index is adopted.
            for (int i = SceneManager.sceneCount - 1; i > -1; --i)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (combatArenaSceneMatcher.IsMatch(scene.name))
                {
                    // Replaces the configured name so that Unload and SetBgAsActiveScene target
                    // the arena that is actually loaded.
                    m_BackgroundSceneName = scene.name;
                    OnBackgroundSceneLoaded(scene);
                    return;
                }
            }

            // Otherwise, defer combat start until the arena scene is eventually loaded
            if (TalbeVikSceneManagerBhv.LoadSceneAdditively(m_BackgroundSceneName, source))
            {
                // The handler unsubscribes itself once the arena scene has loaded; other scenes
                // loading first are passed over.
                SceneManager.sceneLoaded += SceneLoadedFunc;

                // A local function so that the same delegate instance can later be removed from
                // sceneLoaded.
                void SceneLoadedFunc(UnityEngine.SceneManagement.Scene scene, LoadSceneMode loadSceneMode)
                {
                    if (scene.name == m_BackgroundSceneName)
                    {
                        OnBackgroundSceneLoaded(scene);

                        SceneManager.sceneLoaded -= SceneLoadedFunc;
                    }
                }
            }
            else
            {
                // When LoadSceneAdditively returns false, loading is treated as finished at once.
                // OnBackgroundSceneLoaded ignores its argument, so this holds even if no scene
                // with that name is found.
                Scene combatArenaScene = SceneManager.GetSceneByName(m_BackgroundSceneName);
                OnBackgroundSceneLoaded(combatArenaScene);
            }
        }

        /// <summary>
        /// With an empty scene name, or an arena scene that is not loaded, IsUnloaded becomes true
        /// at once.
        /// </summary>
        public void Unload()
        {
            // Marked first so that IsLoaded turns false as soon as Unload is called.
            m_IsUnloadStarted = true;

            // Undoes the actor preload registered by Load.
            SingletonMonoBehaviour<ActorCreateGameObjectBhv>.Instance.RemovePreloadCombatScenario(this);

            if (!string.IsNullOrEmpty(m_BackgroundSceneName))
            {
                // The handler is subscribed only when the unload actually started; otherwise
                // m_IsBackgroundSceneUnloading stays false.
                if (TalbeVikSceneManagerBhv.UnloadAdditiveScene(m_BackgroundSceneName, m_LoadSource))
                {
                    m_IsBackgroundSceneUnloading = true;
                    SceneManager.sceneUnloaded += SceneUnloadedFunc;
                }
            }

            // Clears the unloading flag only for the arena scene and then unsubscribes; unloads of
            // other scenes are ignored.
            void SceneUnloadedFunc(UnityEngine.SceneManagement.Scene scene)
            {
                if (scene.name == m_BackgroundSceneName)
                {
                    m_IsBackgroundSceneUnloading = false;

                    SceneManager.sceneUnloaded -= SceneUnloadedFunc;
                }
            }
        }

        /// <summary>
        /// A default handle is not valid, so this does nothing when SetCombatIntroHandle was never
        /// called.
        /// </summary>
        public void OnCombatStart()
        {
            if (m_CombatIntroHandle.IsValid())
            {
                Addressables.Release(m_CombatIntroHandle);
            }
        }

        /// <summary>
        /// Only clears the loading flag; the scene argument is not used.
        /// </summary>
        private void OnBackgroundSceneLoaded(UnityEngine.SceneManagement.Scene scene)
        {
            m_IsBackgroundSceneLoading = false;
        }

        /// <summary>
        /// Loads the intro additively with activation deferred and priority 100, then starts the
        /// coroutine that activates it later.
        /// </summary>
        public void SetCombatIntroHandle(string sceneName)
        {
            m_CombatIntroHandle = Addressables.LoadSceneAsync(sceneName, LoadSceneMode.Additive, false, 100);
            MonoBehaviourRunner.RunRoutine(ActivateCombatIntroScene(sceneName));
        }

        /// <summary>
        /// Coroutine helper function for when Addressable Asset is done.
        /// </summary>
        private IEnumerator ActivateCombatIntroScene(string sceneName)
        {
            // Waits one frame before polling the new handle.
            yield return null;

            // Polls until progress reaches 0.9, checking every frame for an operation exception so
            // that a failed load ends the routine instead of looping forever.
            while (m_CombatIntroHandle.PercentComplete < 0.9f)
            {
                if (CheckAndLogSceneLoadException(m_CombatIntroHandle, sceneName))
                {
                    yield break;
                }
                yield return null;
            }

            // Activation is held back until the game mode becomes REALTIME_CINEMATIC.
            while (GameModeMgr.CurrentMode != GameModeType.REALTIME_CINEMATIC)
            {
                yield return null;
            }

            if (CheckAndLogSceneLoadException(m_CombatIntroHandle, sceneName))
            {
                yield break;
            }

            // The wait ends as soon as the handle is done or its scene reports loaded.
            while (!m_CombatIntroHandle.IsDone && !m_CombatIntroHandle.Result.Scene.isLoaded)
            {
                yield return null;
            }

            if (m_CombatIntroHandle.Status != AsyncOperationStatus.Succeeded)
            {
                Debug.LogError("[SCENE] " + m_CombatIntroHandle.OperationException.Message);
                yield break;
            }
            // Activation runs only after a successful status; otherwise the exception message is
            // logged and the routine stops.
            AsyncOperation activation = m_CombatIntroHandle.Result.ActivateAsync();

            while (!activation.isDone)
            {
                yield return null;
            }
            // The intro scene becomes the active scene only after its activation has completed.
            SceneManager.SetActiveScene(m_CombatIntroHandle.Result.Scene);
        }

        // Debugging exception logging for Addressable Scene Spawning
        private bool CheckAndLogSceneLoadException(AsyncOperationHandle<SceneInstance> handle, string sceneName)
        {
            
            // Logs only the scene name, not the exception itself, and returns true so the caller
            // can stop the coroutine.
            if (handle.OperationException != null)
            {
                Debug.LogError("Exception when loading Addressable Combat Intro Scene:" + sceneName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the sequence that starts at the given id. When the source's
        /// m_CheckForTestBattleConfiguration is set and the BATTLE_TEST_BATTLE_CONFIGURATION pref
        /// is non-empty, that pref replaces the id. An unknown id logs an error and yields an empty
        /// list.
        /// </summary>
        private static List<BattleConfiguration.BattleConfigurationDefinition> GatherBattleConfigurationSequence(string initialBattleConfigurationId, CombatSource loadedFrom)
        {
            List<BattleConfiguration.BattleConfigurationDefinition> battleConfigurationSequence = new List<BattleConfiguration.BattleConfigurationDefinition>();

            string testBattleConfigurationId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_BATTLE_CONFIGURATION);
            if (loadedFrom.m_CheckForTestBattleConfiguration && testBattleConfigurationId != null && testBattleConfigurationId.Length > 0)
            {
                initialBattleConfigurationId = testBattleConfigurationId;
            }

            var currentConfigDef = SingletonMonoBehaviour<Library<string, BattleConfiguration.BattleConfigurationDefinition>>.Instance.GetLibraryElement(initialBattleConfigurationId);
            if (currentConfigDef != null)
            {
                AddBattleConfigurationToSequence(battleConfigurationSequence, currentConfigDef);
            }
            else
            {
                Debug.LogError("CombatScenarioData: Invalid initial battle configuration id " + initialBattleConfigurationId);
            }

            return battleConfigurationSequence;
        }

        /// <summary>
        /// Returns null for sequences of zero or one battle. Otherwise it returns one pre-roll per
        /// configuration that has rewards; for example, three configurations where the middle one
        /// rolls no rewards give two entries.
        /// </summary>
        private static List<LootPreRoll> GatherSequenceLootPreRolls(IReadOnlyList<BattleConfiguration.BattleConfigurationDefinition> battleConfigurationSequence, CombatSource loadedFrom)
        {
            List<LootPreRoll> sequenceLootPreRolls = null;
            if (battleConfigurationSequence.Count > 1)
            {
                sequenceLootPreRolls = new List<LootPreRoll>();

                foreach (BattleConfiguration.BattleConfigurationDefinition configDef in battleConfigurationSequence)
                {
                    var lootPreRollDef = new LootPreRoll(configDef.m_Id, configDef.GetLootTables(loadedFrom, true));
                    if (lootPreRollDef.LootRewards.Count > 0)
                    {
                        sequenceLootPreRolls.Add(lootPreRollDef);
                    }
                }
            }

            return sequenceLootPreRolls;
        }

        /// <summary>
        /// Appends the configuration and then recurses on each RollNextBattleConfiguration result
        /// until a roll returns null, so the sequence length depends on those rolls.
        /// </summary>
        public static void AddBattleConfigurationToSequence(List<BattleConfiguration.BattleConfigurationDefinition> battleConfigurationSequence, BattleConfiguration.BattleConfigurationDefinition battleConfigurationToAdd)
        {
            battleConfigurationSequence.Add(battleConfigurationToAdd);

            var nextConfig = battleConfigurationToAdd.RollNextBattleConfiguration();
            if (nextConfig != null)
            {
                AddBattleConfigurationToSequence(battleConfigurationSequence, nextConfig);
            }
        }

        /// <summary>
        /// The battle configuration that is currently being fought
        /// </summary>
        public BattleConfiguration.BattleConfigurationDefinition CurrentBattleConfiguration
        {
            get
            {
                // Returns null instead of throwing when the list is null or the index is out of
                // range; FromJson relies on this to detect invalid data.
                BattleConfiguration.BattleConfigurationDefinition currentBattleConfiguration = null;
                if (m_BattleConfigurations != null &&
                    m_CurrentBattleConfigurationIndex >= 0 && m_CurrentBattleConfigurationIndex < m_BattleConfigurations.Count)
                {
                    currentBattleConfiguration = m_BattleConfigurations[m_CurrentBattleConfigurationIndex];
                }

                return currentBattleConfiguration;
            }
        }

        /// <summary>
        /// All of the battle configurations in the sequence.  The CurrentBattleConfiguration is being
        /// fought, while the ones that follow have not happened yet.
        /// </summary>
        public IReadOnlyList<BattleConfiguration.BattleConfigurationDefinition> BattleConfigurations
        {
            get
            {
                return m_BattleConfigurations;
            }
        }

        /// <summary>
        /// The index into BattleConfigurations of the CurrentBattleConfiguration
        /// </summary>
        public int CurrentBattleConfigurationIndex
        {
            get
            {
                return m_CurrentBattleConfigurationIndex;
            }
        }

        /// <summary>
        /// Null when the main constructor rolled no extra configuration.
        /// </summary>
        public BattleConfiguration.BattleConfigurationDefinition AdditionalBattleConfiguration
        {
            get
            {
                return m_AdditionalBattleConfiguration;
            }
        }

        /// <summary>
        /// Get all the loot pre rolls and winnings in the sequence
        /// </summary>
        public IReadOnlyList<LootPreRoll> LootPreRolls
        {
            get
            {
                return m_LootPreRolls;
            }
        }

        /// <summary>
        /// The number of battles left in the sequence, including the current battle configuration
        /// </summary>
        public int RemainingNumberOfBattles
        {
            get
            {
                // For example, three battles with the current index at 1 leave 2 battles, the
                // current one included.
                return m_BattleConfigurations.Count - m_CurrentBattleConfigurationIndex;
            }
        }

        /// <summary>
        /// The total number of battles in the battle configurations sequence
        /// </summary>
        public int TotalNumberOfBattles
        {
            get
            {
                return m_BattleConfigurations.Count;
            }
        }

        public string BackgroundSceneName
        {
            get
            {
                return m_BackgroundSceneName;
            }
        }

        public IReadOnlyList<uint> StartingPartyActorGuids
        {
            get
            {
                return m_StartingPartyActorGuids;
            }
        }

        public bool IsUnloading
        {
            get
            {
                // True only between an Unload that started a scene unload and the matching
                // sceneUnloaded callback.
                return m_IsUnloadStarted && m_IsBackgroundSceneUnloading;
            }
        }

        public bool IsUnloaded
        {
            get
            {
                // True once Unload has been called and no background unload is still pending.
                return m_IsUnloadStarted && !IsUnloading;
            }
        }

        public bool IsLoadStarted
        {
            get
            {
                return m_IsLoadStarted;
            }
        }

        public bool IsLoading
        {
            get
            {
                // True from Load until OnBackgroundSceneLoaded clears the background flag.
                return m_IsLoadStarted && m_IsBackgroundSceneLoading;
            }
        }

        public bool IsLoaded
        {
            get
            {
                // True after loading has finished and before Unload is called.
                return m_IsLoadStarted && !IsLoading && !m_IsUnloadStarted;
            }
        }

        public bool IsLoadingCombatIntro
        {
            get
            {
                // True only when an intro handle exists, has finished and its scene reports
                // loaded; false when no intro was started.
                if (m_CombatIntroHandle.IsValid() && m_CombatIntroHandle.IsDone)
                {
                    return m_CombatIntroHandle.Result.Scene.isLoaded;
                }
                return false;
            }
        }

        public void SetBgAsActiveScene()
        {
            // Looks the scene up by its current name, which Load may have replaced with the arena
            // scene it found.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(m_BackgroundSceneName));
        }
    }
}
