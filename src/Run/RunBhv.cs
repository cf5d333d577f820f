/*
 * Owns one game run at a time: it builds a set of run-scoped managers, initialises them in a fixed
 * order (preload, optional save load, postload), forwards game mode transitions to them, and tears
 * them all down when the run ends. Game mode callbacks drive this lifecycle: entering a mode
 * flagged as a run start point starts or resets the run, and entering an end point ends it. Combat
 * scenarios move through a current/next pair. ClearCombatScenario unloads the current one and
 * queues the next, and MonoUpdate swaps the next in once the current reports unloaded. All manager
 * fields are null while no run is started.
 */
using System.Collections.Generic;
using UnityEngine;

using Assets.Code.Affinity;
using Assets.Code.Bark;
using Assets.Code.Boss;
using Assets.Code.Combat;
using Assets.Code.Doom;
using Assets.Code.Game.StageCoach;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Loot;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Player;
using Assets.Code.Run.Events;
using Assets.Code.Stress;
using Assets.Code.Torch;
using Assets.Code.Utils.Serialization;
using Assets.Code.Utils;
using Assets.Code.Options;
using Assets.Code.Campaign;
using LoadingSequencer.Src;
using Assets.Code.ActOut;
using Assets.Systems.Installers;

namespace Assets.Code.Run
{
    /// <summary>
    /// The game mode interfaces are how it hears about transitions; the async pre-start hook
    /// returns false while combat scenarios are still loading, unloading or waiting to swap.
    /// </summary>
    public class RunBhv : SingletonMonoBehaviour<RunBhv>, IGameModeEnterStartPriorityOverride, IGameModeEnterAsyncPreStart, IGameModeEnterStart, IGameModeEnterComplete, IGameModeExitComplete
    {
        /// <summary>
        /// Set only near the end of StartRun and cleared by EndRun; every per-run callback checks
        /// it before touching a manager.
        /// </summary>
        private         bool            m_IsRunStarted              = false;    // If this is true, then vars below that refer to run stuff are valid

        /// <summary>
        /// Start type for the current or next run: StartRun defaults it to MAIN_MENU_NEW when null,
        /// EndRun clears it, and SetNextRunStartType fills it in between.
        /// </summary>
        private RunStartType m_RunStartType;

        private         CombatScenarioData                 m_CurrentCombatScenarioData            = null;   // The scenario that is currently loaded
        /// <summary>
        /// Stays non-null until UpdateCombatScenarioData promotes it, which happens only once the
        /// current scenario is null or reports unloaded.
        /// </summary>
        private         CombatScenarioData                 m_NextCombatScenarioData               = null;   // The scenario that will be loaded next and isn't currently

        // Data objects that persist for the duration of the run

        private         AffinityManager                 m_AffinityManager               = null; 
        private         StressManager                   m_StressManager                 = null;
        private         BarkManager                     m_BarkManager                   = null;
        private         TorchManager                    m_TorchManager                  = null;
        private         ActOutManager                   m_ActOutManager                 = null;
        private         GameManager                     m_GameManager                   = null;
        private         StageCoach                      m_StageCoach                    = null;

        private         PlayerItemInventory             m_PlayerInventory               = null;

        private         RunManager                      m_RunManager                    = null;
        private         RunLogManager                   m_RunLogManager                 = null; 
        private         DoomManager                     m_DoomManager                   = null;

        private         OptionsRun                      m_RunOptions                    = null;

        private         LootManager                     m_LootManager                   = null;

        private         RunValues                       m_RunValues                     = null;

        [RunInMainThread]
        protected override void Initialize ()
        {
            base.Initialize();
        }

        protected override void OnDestroy ()
        {
            base.OnDestroy();
        }

        // IGameModeEnterStartPriorityOverride overrides

        public GameModeReceiverPriority GetGameModeEnterStartPriority ()
        {
            // We need run stuff to initialise on the first game mode enter and this is the appropriate method
            return GameModeReceiverPriority.EARLIEST;
        }

        // IGameModeEnterAsyncPreStart overrides

        public bool GameModeEnterAsyncPreStart (GameModeType prevGameMode, GameModeType nextGameMode, bool isLoad)
        {
            // Starts true and is ANDed with each blocking condition, so any single unfinished step
            // makes the method return false.
            bool returnCanEnter = true;

            // Start/End run

            if (nextGameMode.m_isStartPointOfRun)
            {
                // Runs are only started or reset while a campaign is active; a start point reached
                // without one leaves the run untouched.
                if (CampaignBhv.Instance.IsCampaignStarted)
                {
                    if (m_IsRunStarted)
                    {
                        // Re-entering a start point with a run already going only restarts it if
                        // the game is over; ResetRun then builds a fresh run with
                        // IN_CAMPAIGN_GAME_OVER as its start type.
                        if (m_GameManager.IsGameOver())
                        {
                            ResetRun(RunStartType.IN_CAMPAIGN_GAME_OVER);
                        }
                    }
                    else
                    {
                        StartRun(nextGameMode);
                    }

                    // Wait until the combat scenarios have finished loading and unloading
                    if (m_IsRunStarted)
                    {
                        // Entry is held back while the current scenario is mid-load or mid-unload,
                        // and while a next scenario is still queued, because the swap to it
                        // happens later in MonoUpdate.
                        if (m_CurrentCombatScenarioData != null)
                        {
                            returnCanEnter &= !m_CurrentCombatScenarioData.IsLoading;
                            returnCanEnter &= !m_CurrentCombatScenarioData.IsUnloading;
                        }

                        returnCanEnter &= m_NextCombatScenarioData == null;
                    }
                }
            }
            else if (nextGameMode.m_isEndPointOfRun)
            {
                if (m_IsRunStarted)
                {
                    // Ending here uses GAME_MODE_END_POINT, whose profile flag is false, unlike
                    // RESET.
                    EndRun(RunEndType.GAME_MODE_END_POINT);
                }
            }

            // A realtime cinematic entered while the combat intro is loading overrides every block
            // above, so it can play during the load; the run manager can still refuse entry below.
            if (nextGameMode == GameModeType.REALTIME_CINEMATIC &&
                m_CurrentCombatScenarioData != null &&
                m_CurrentCombatScenarioData.IsLoadingCombatIntro)
            {
                returnCanEnter = true;
            }

            // Entering the next game mode
            // Run is started
            if (m_IsRunStarted) {
                // The run manager has the last say and can block entry on its own; it is skipped
                // when no run exists, for example right after an end point ended it.
                returnCanEnter &= m_RunManager.OnGameModeEnterPreStart(nextGameMode, isLoad);
            }

            return returnCanEnter;
        }

        // IGameModeEnterStart overrides

        public void OnGameModeEnterStart (GameModeType enteringGameMode, bool isLoad)
        {
            // Realtime cinematics skip every manager's enter-start hook, so managers see no mode
            // change for them.
            if (enteringGameMode == GameModeType.REALTIME_CINEMATIC) {
                return;
            }

            // Run is started
            if (m_IsRunStarted)
            {
                // Managers are notified in this fixed order, with the scenario background made
                // active before the stage coach hook runs.
                m_RunManager.OnGameModeEnterStart(enteringGameMode, isLoad);
                m_AffinityManager.OnGameModeEnterStart(enteringGameMode, isLoad);
                m_ActOutManager.OnGameModeEnterStart(enteringGameMode, isLoad);
                m_RunLogManager.OnGameModeEnterStart(enteringGameMode, isLoad);

                if (m_CurrentCombatScenarioData != null)
                {
                    m_CurrentCombatScenarioData.SetBgAsActiveScene();
                }

                m_StageCoach.OnGameModeEnterStart(enteringGameMode, isLoad);

                if (enteringGameMode == GameModeType.COMBAT)
                {
                    // The current scenario is dereferenced without a null check, so one must
                    // already be set when COMBAT is entered.
                    m_CurrentCombatScenarioData.OnCombatStart();
                }

                // Run values are notified last, after every other manager has handled the new
                // mode.
                m_RunValues.OnGameModeEnterStart(enteringGameMode, isLoad);
            }
        }

        public void OnGameModeEnterComplete (GameModeType enteringGameMode, bool isLoad)
        {
            // Run is started
            if (m_IsRunStarted)
            {
                // The current scenario is passed through as-is and may be null outside combat.
                m_RunManager.OnGameModeEnterComplete(enteringGameMode, isLoad, m_CurrentCombatScenarioData);
            }
        }

        // IGameModeExitComplete overrides

        public void OnGameModeExitComplete (GameModeType exitingGameMode)
        {
            // Run is started
            if (m_IsRunStarted)
            {
                // Pending bark and stress triggers are dropped on every mode exit so none carry
                // into the next mode, and the player inventory slots are refreshed afterwards.
                m_BarkManager.ClearBarkTriggerQueue();
                m_StressManager.ClearStressTriggerQueue();
                m_RunValues.OnGameModeExitComplete(exitingGameMode);
                m_RunManager.OnGameModeExitComplete(exitingGameMode);
                m_ActOutManager.OnGameModeExitComplete(exitingGameMode);

                m_PlayerInventory.RefreshSlots(true);
            }
        }

        /// <summary>
        /// Reports false when no run exists, because the run manager is null then.
        /// </summary>
        public         bool         IsReadyForInn ()
        {
            if (m_RunManager == null)
            {
                return false;
            }

            return m_RunManager.IsReadyForInn();
        }

        /// <summary>
        /// Creates a fresh instance of every run-scoped manager; it is called only from StartRun,
        /// before Init loads any state into them.
        /// </summary>
        private void CreateManagers()
        {
            m_RunValues                         = new RunValues();
            m_TorchManager                      = new TorchManager();

            m_AffinityManager                   = new AffinityManager();
            m_StressManager                     = new StressManager();
            m_BarkManager                       = new BarkManager();

            m_ActOutManager                     = new ActOutManager();

            m_GameManager                       = new GameManager();

            m_StageCoach                        = new StageCoach();

            m_RunManager                        = new RunManager();
            m_RunLogManager                     = new RunLogManager();
            m_DoomManager                       = new DoomManager();
            m_RunOptions                        = new OptionsRun();

            m_LootManager                       = new LootManager();

            m_PlayerInventory                   = new PlayerItemInventory();
        }

        /// <summary>
        /// Destroys each manager and nulls its field, so the accessors return null once the run is
        /// over; EndRun calls this only after reading the values it needs for EventRunEnded.
        /// </summary>
        private void DestroyManagers()
        {
            // Needs to be first because it will take the values from the other systems we are about to destory
            m_RunValues.Destroy();
            m_RunValues                         = null;

            m_AffinityManager.Destroy();
            m_AffinityManager                   = null;

            m_StressManager.Destroy();
            m_StressManager                     = null;

            m_BarkManager.Destory();
            m_BarkManager                       = null;

            m_TorchManager.Destroy();
            m_TorchManager                      = null;

            m_ActOutManager.Destroy();
            m_ActOutManager                     = null;

            m_GameManager.Destroy();
            m_GameManager                       = null;

            m_StageCoach                        = null;

            m_RunManager.Destroy();
            m_RunManager                        = null;

            m_RunLogManager.Destroy();
            m_RunLogManager                     = null;

            m_DoomManager.Destroy();
            m_DoomManager                       = null;

            m_RunOptions.Destroy();
            m_RunOptions                        = null;

            m_LootManager.Destroy();
            m_LootManager                       = null;

            m_PlayerInventory.Destroy();
            m_PlayerInventory                   = null;
        }

        // Start/end functions

        private void StartRun (GameModeType startGameModeType)
        {
            // Starts a run for the given first game mode: it creates the managers, loads saved
            // state when the start type asks for it, marks the run started and raises
            // EventRunStarted. Main menu abandon and cash out start types immediately set game
            // over and reset into a fresh IN_CAMPAIGN_GAME_OVER run.
            bool didLoadFromSaveCampaign = false;
            bool didLoadFromSaveRun = false;

            if (m_IsRunStarted) {
                Debug.LogError("Run: Started more then once");
            }
            else
            {
                // With no start type set explicitly, the run is treated as a new run from the main
                // menu.
                m_RunStartType ??= RunStartType.MAIN_MENU_NEW;

                CreateManagers();

                // A campaign-only load counts as a campaign load but never tries the run save;
                // only CAMPAIGN_AND_RUN makes Init attempt it, and didLoadFromSaveRun reports
                // whether that load succeeded.
                didLoadFromSaveCampaign = (m_RunStartType.m_LoadType == RunStartType.LoadType.CAMPAIGN_ONLY || m_RunStartType.m_LoadType == RunStartType.LoadType.CAMPAIGN_AND_RUN);
                didLoadFromSaveRun = Init(m_RunStartType.m_LoadType == RunStartType.LoadType.CAMPAIGN_AND_RUN);

                // Set before the event fires, so listeners see IsRunStarted true and live
                // managers.
                m_IsRunStarted = true;

                EventRunStarted.Trigger(m_RunStartType, startGameModeType, didLoadFromSaveCampaign, didLoadFromSaveRun);

                GameOverReason gameOverReason = null;

                // Example: MAIN_MENU_CASH_OUT yields GameOverReason.CASH_OUT, game over is set on
                // the new game manager, and ResetRun ends this run and starts another with DRIVING
                // as its first mode. Any other start type leaves gameOverReason null, and the run
                // continues.
                if (m_RunStartType == RunStartType.MAIN_MENU_ABANDON)
                {
                    gameOverReason = GameOverReason.ABANDON;
                }
                else if (m_RunStartType == RunStartType.MAIN_MENU_CASH_OUT)
                {
                    gameOverReason = GameOverReason.CASH_OUT;
                }

                if (gameOverReason != null)
                {
                    GameManager.SetGameOver(gameOverReason);
                    ResetRun(RunStartType.IN_CAMPAIGN_GAME_OVER);
                }
            }

            // A run starting directly in COMBAT either restores its scenario from the run save or,
            // in the combat debug setup, queues a rolled debug scenario as the next one for
            // MonoUpdate to load.
            if (startGameModeType == GameModeType.COMBAT)
            {
                if (didLoadFromSaveRun)
                {
                    SaveUtils.LoadCombatScenarioData();
                }
                else if (CombatSystemsInstaller.IsDebug)
                {
                    m_NextCombatScenarioData = CombatSystemsInstaller.RollDebugCombatScenarioData();
                }
            }
        }

        /// <summary>
        /// Ends the current run with RESET, then sets the start type and starts again. The type
        /// must be set after EndRun because EndRun clears it. The new run always begins with
        /// DRIVING as its first game mode.
        /// </summary>
        public void ResetRun (RunStartType runStartType)
        {
            EndRun(RunEndType.RESET);
            SetNextRunStartType(runStartType);
            StartRun(GameModeType.DRIVING);
        }

        // The caller must try to save the campaign if the runEndType causes it to end and the campaign will continue
        private void EndRun (RunEndType runEndType)
        {
            // Without a started run this only logs and returns, so nothing is destroyed or raised
            // twice.
            if (!m_IsRunStarted) {
                Debug.LogError("Run: Ended more then once");
                return;
            }

            // Grab ref to things we're going to lose before we destroy stuff
            BossDefinition boss = m_RunManager.Boss;
            ScoreInstance gameScoreInstance = m_GameManager.GetGameScore();
            int gameTypicalCount = m_RunManager.BiomeTypicalCount;

            // Order of ops
            // run details -> cleanup -> state update -> trigger event

            DestroyManagers();
            // Clearing the start type means the next StartRun falls back to MAIN_MENU_NEW unless
            // SetNextRunStartType is called first.
            m_RunStartType = null;
            m_IsRunStarted = false;

            // WARNING: Any listener to this event cannot have a dependancy on
            // anything in the game at the moment, it has already been
            // destroyed!
            EventRunEnded.Trigger(runEndType, boss, gameScoreInstance, gameTypicalCount);
        }

        /// <summary>
        /// Each frame while a run exists, the game manager updates and the combat scenario pair is
        /// advanced.
        /// </summary>
        protected override void MonoUpdate ()
        {
            base.MonoUpdate();

            if (m_IsRunStarted)
            {
                m_GameManager.Update();
                UpdateCombatScenarioData();
            }
        }

        // Hotseated methods

        public RunStartType GetNextRunStartType ()
        {
            // Reads the same field as RunStartType, so until EndRun clears it this returns the
            // current run's type.
            return m_RunStartType;
        }

        public void SetNextRunStartType (RunStartType runStartType)
        {
            m_RunStartType = runStartType;
        }

        /// <summary>
        /// Replaces the current scenario reference without unloading the old one. Pass false to
        /// defer loading to LoadCombatScenario; Load receives this object's GameObject.
        /// </summary>
        public void SetCombatScenario (CombatScenarioData combatScenarioData, bool loadCombatScenario = true)
        {
            m_CurrentCombatScenarioData = combatScenarioData;

            if (loadCombatScenario)
            {
                m_CurrentCombatScenarioData.Load(this.gameObject);
            }
        }

        /// <summary>
        /// Starts unloading the current scenario but keeps it as current until it reports unloaded;
        /// a null argument keeps whatever next scenario was already queued.
        /// </summary>
        public void ClearCombatScenario (CombatScenarioData nextCombatScenarioData)
        {
            if (m_CurrentCombatScenarioData != null) {
                m_CurrentCombatScenarioData.Unload();
            }

            if (nextCombatScenarioData != null)
            {
                m_NextCombatScenarioData = nextCombatScenarioData;
            }
        }

        /// <summary>
        /// Loads the current scenario if one is set, as needed for scenarios stored with
        /// loadCombatScenario false; otherwise it only logs.
        /// </summary>
        public void LoadCombatScenario ()
        {
            if (m_CurrentCombatScenarioData != null)
            {
                m_CurrentCombatScenarioData.Load(this.gameObject);
            }
            else
            {
                Debug.Log("No combat scenario to load");
            }
        }

        /// <summary>
        /// Swap step driven by MonoUpdate. Example: after ClearCombatScenario(B) while A is
        /// unloading, calls do nothing until A.IsUnloaded. Then, in one call, A is dropped, B
        /// becomes current and starts loading, and the next slot empties, which releases the
        /// pre-start wait.
        /// </summary>
        public void UpdateCombatScenarioData ()
        {
            // If the current combat scenario is unloaded we need to set it to null
            if (m_CurrentCombatScenarioData != null && m_CurrentCombatScenarioData.IsUnloaded)
            {
                m_CurrentCombatScenarioData = null;
            }

            if (m_CurrentCombatScenarioData == null && m_NextCombatScenarioData != null)
            {
                SetCombatScenario(m_NextCombatScenarioData);
                m_NextCombatScenarioData = null;
            }
        }

        /// <summary>
        /// With no override id, the boss's torch level group is the default, and any stage coach
        /// FLAME slot item carrying its own group replaces it. Slots are scanned in order, so the
        /// last match wins: boss group X, slot 0 group Y and slot 2 group Z give Z. A non-empty
        /// override id is looked up in the library instead, ignoring both boss and items.
        /// </summary>
        public TorchLevelGroupDefinition GetActiveTorchLevelGroup(string overrideTorchLevelGroupId)
        {
            TorchLevelGroupDefinition returnTorchLevelGroup = null;

            if (StringUtils.IsNullOrEmpty(overrideTorchLevelGroupId))
            {
                if (SingletonMonoBehaviour<RunBhv>.Instance.m_RunManager.Boss != null)
                {
                    returnTorchLevelGroup = m_RunManager.Boss.TorchLevelGroup;
                }

                DataItemInventory itemInventory = m_StageCoach.GetSlotInventory(ItemSlotType.FLAME);

                for (int i = 0; i < itemInventory.GetNumberOfTotalSlots(); ++i)
                {
                    IReadOnlyItemInstance itemInstance = itemInventory.GetItem(i);

                    if (itemInstance != null)
                    {
                        ItemDefinition itemDefinition = itemInstance.GetItemDefinition();

                        if (itemDefinition != null && itemDefinition.TorchLevelGroup != null)
                        {
                            returnTorchLevelGroup = itemDefinition.TorchLevelGroup;
                        }
                    }
                }
            }
            else
            {
                returnTorchLevelGroup = SingletonMonoBehaviour<Library.Library<string, TorchLevelGroupDefinition>>.Instance.GetLibraryElement(overrideTorchLevelGroupId);
            }

            return returnTorchLevelGroup;
        }

        /// <summary>
        /// The item's base max quantity plus the run's ITEM_MAX_QTY stat for its sub stat keys,
        /// with the stat truncated to int and the total floored at 1. Example: base 3 with stat -5
        /// gives -2, clamped to 1; base 2 with stat 1.5 gives 3. Without a run manager only the
        /// base counts.
        /// </summary>
        public int GetItemCalculatedMaxQty (ItemDefinition itemDef)
        {
            int returnCalculatedMaxQty = 0;

            returnCalculatedMaxQty += itemDef.m_maxQty;

            if (RunManager != null)
            {
                returnCalculatedMaxQty += (int)RunManager.GetStatValue(RunStatType.ITEM_MAX_QTY, itemDef.MaxQtySubStatKeys);
            }

            returnCalculatedMaxQty = Math.MathUtils.Max(returnCalculatedMaxQty, 1);

            return returnCalculatedMaxQty;
        }

        /// <summary>
        /// Looks up the biome definition named by the boss's end biome type and returns its
        /// required stage coach slot type; the result is null when there is no boss or the boss has
        /// no end biome.
        /// </summary>
        public ItemSlotType GetEndBiomeRequiredStageCoachItemSlotType()
        {
            ItemSlotType returnItemSlotType = null;

            if (RunManager.Boss != null && RunManager.Boss.m_EndBiomeType != null)
            {
                returnItemSlotType = SingletonMonoBehaviour<Library.Library<string, BiomeDefinition>>.Instance.GetLibraryElement(RunManager.Boss.m_EndBiomeType.GetName()).m_RequiredStageCoachItemSlotType;
            }

            return returnItemSlotType;
        }

        // NOTE - This should also get the count of locked slot but there is no way to know how many of a particular type of locked slot there is without using the inventory data because they are just an idx in a placement
        public int GetItemSlotCount(ItemSlotType itemSlotType)
        {
            // The stage coach slot inventory for the type adds at most one however many slots are
            // filled, then each valid player item for that slot adds one. Example: two filled
            // FLAME coach slots plus one FLAME player item give 2.
            int returnItemSlotCount = 0;

            if (StageCoach.GetSlotInventory(itemSlotType).GetNumberOfFilledSlots() > 0)
            {
                returnItemSlotCount += 1;
            }

            IEnumerable<IReadOnlyItemInstance> validItemList = PlayerInventory.GetValidItems();

            foreach (var item in validItemList)
            {
                if (item.GetItemDefinition().m_slot == itemSlotType)
                {
                    returnItemSlotCount += 1;
                }
            }

            return returnItemSlotCount;
        }

        /// <summary>
        /// Three-phase setup: defaults first, then an optional run save that may overwrite them,
        /// then postload steps that read the final values. Returns whether the run save loaded, and
        /// false when no load was attempted.
        /// </summary>
        private bool Init (bool tryToLoadSave)
        {
            bool tryToLoadSaveResult = false;

            // Preload - Initialises managers with default values
            InitPreLoad();

            // Load save data (potentially overrides preload values)
            if (tryToLoadSave)
            {
                tryToLoadSaveResult = LoadSaveIfPossible();
            }

            // Postload - Use overridden values
            InitPostLoad();

            return tryToLoadSaveResult;
        }

        private void InitPreLoad ()
        {
            if (m_RunManager != null)
            {
                m_RunManager.InitPreLoad();
            }

            if (m_RunValues != null)
            {
                m_RunValues.InitPreLoad();
            }

            if (m_RunLogManager != null)
            {
                m_RunLogManager.InitPreLoad();
            }

            if (m_TorchManager != null)
            {
                m_TorchManager.InitPreLoad();
            }

            if (m_AffinityManager != null)
            {
                m_AffinityManager.InitPreLoad();
            }

            if (m_StressManager != null)
            {
                m_StressManager.InitPreLoad();
            }

            if (m_BarkManager != null)
            {
                m_BarkManager.InitPreLoad();
            }

            if (m_ActOutManager != null)
            {
                m_ActOutManager.InitPreLoad();
            }

            if (m_StageCoach != null)
            {
                m_StageCoach.InitPreLoad();
            }

            if (m_DoomManager != null)
            {
                m_DoomManager.InitPreLoad();
            }

            if (m_RunOptions != null)
            {
                m_RunOptions.InitPreLoad();
            }

            if (m_LootManager != null)
            {
                m_LootManager.InitPreLoad();
            }

            if (m_PlayerInventory != null)
            {
                m_PlayerInventory.InitPreLoad();
            }

            // The game manager is reset after all the other preloads, through its accessor.
            GameManager.Reset();
        }

        /// <summary>
        /// The run manager postloads first because the torch, stage coach, doom and run values data
        /// containers are attached as children of its RunData as each one finishes; run values come
        /// last, after every other manager.
        /// </summary>
        private void InitPostLoad ()
        {
            if (m_RunManager != null)
            {
                m_RunManager.InitPostLoad();
            }

            if (m_RunLogManager != null)
            {
                m_RunLogManager.InitPostLoad();
            }

            if (m_TorchManager != null)
            {
                m_TorchManager.InitPostLoad();
                m_RunManager.RunData.AddChild(m_TorchManager.TorchRunData);
            }

            if (m_StageCoach != null)
            {
                m_StageCoach.InitPostLoad();
                m_RunManager.RunData.AddChild(m_StageCoach.GetRunDataRef());
            }

            if (m_AffinityManager != null)
            {
                m_AffinityManager.InitPostLoad();
            }

            if (m_StressManager != null)
            {
                m_StressManager.InitPostLoad();
            }

            if (m_BarkManager != null)
            {
                m_BarkManager.InitPostLoad();
            }

            if (m_ActOutManager != null)
            {
                m_ActOutManager.InitPostLoad();
            }

            if (m_DoomManager != null)
            {
                m_DoomManager.InitPostLoad();
                m_RunManager.RunData.AddChild(m_DoomManager.DataContainer);
            }

            if (m_RunOptions != null)
            {
                m_RunOptions.InitPostLoad();
            }

            if (m_LootManager != null)
            {
                m_LootManager.InitPostLoad();
            }

            if (m_PlayerInventory != null)
            {
                m_PlayerInventory.InitPostLoad();
            }

            if (m_RunValues != null)
            {
                m_RunValues.InitPostLoad();
                m_RunManager.RunData.AddChild(m_RunValues.RunDataContainer);
            }
        }

        private bool LoadSaveIfPossible ()
        {
            // This result is what StartRun reports as didLoadFromSaveRun.
            return SaveUtils.TryLoadRun(false);
        }

        /// <summary>
        /// Static, so it can be read without a reference. Returns INVALID when no RunBhv exists,
        /// when no run is started, or when no biome has been recorded yet.
        /// </summary>
        public static BiomeType ActiveBiome
        {
            get
            {
                BiomeType returnBiomeType = BiomeType.INVALID;

                if (SingletonMonoBehaviour<RunBhv>.HasInstance(false))
                {
                    RunBhv runBhv = SingletonMonoBehaviour<RunBhv>.Instance;
                    // The run manager is null when no run is started, and INVALID is returned
                    // then.
                    BiomeType mostRecentBiome = runBhv.m_RunManager != null ? runBhv.m_RunManager.GetMostRecentBiome() : null;

                    if (mostRecentBiome != null)
                    {
                        returnBiomeType = mostRecentBiome;
                    }
                }

                return returnBiomeType;
            }
        }

        public CombatScenarioData CombatScenarioData
        {
            get
            {
                CombatScenarioData returnCombatScenarioData = null;

                // Returns the current scenario only once its load has started, so a scenario set
                // with loadCombatScenario false reads as null until LoadCombatScenario runs.
                if (m_CurrentCombatScenarioData != null && m_CurrentCombatScenarioData.IsLoadStarted)
                {
                    returnCombatScenarioData = m_CurrentCombatScenarioData;
                }

                return returnCombatScenarioData;
            }
        }

        public bool IsRunStarted
        {
            get
            {
                return m_IsRunStarted;
            }
        }

        public RunStartType RunStartType
        {
            get
            {
                return m_RunStartType;
            }
        }

        /// <summary>
        /// This and the following accessors return the live managers of the current run, and all of
        /// them are null whenever no run is started.
        /// </summary>
        public AffinityManager AffinityManager
        {
            get {
                return m_AffinityManager;
            }
        }

        public TorchManager TorchManager
        {
            get
            {
                return m_TorchManager;
            }
        }

        public ActOutManager ActOutManager
        {
            get
            {
                return m_ActOutManager;
            }
        }

        public PlayerItemInventory PlayerInventory
        {
            get
            {
                return m_PlayerInventory;
            }
        }

        public GameManager GameManager
        {
            get
            {
                return m_GameManager;
            }
        }

        public StageCoach StageCoach
        {
            get
            {
                return m_StageCoach;
            }
        }

        public RunManager RunManager
        {
            get
            {
                return m_RunManager;
            }
        }

        public RunLogManager RunLogManager
        {
            get
            {
                return m_RunLogManager;
            }
        }

        public StressManager StressManager
        {
            get
            {
                return m_StressManager;
            }
        }
        public BarkManager BarkManager
        {
            get
            {
                return m_BarkManager;
            }
        }

        public DoomManager DoomManager
        {
            get
            {
                return m_DoomManager;
            }
        }

        public OptionsRun RunOptions
        {
            get
            {
                return m_RunOptions;
            }
        }

        public LootManager LootManager
        {
            get
            {
                return m_LootManager;
            }
        }

        public RunValues RunValues
        {
            get
            {
                return m_RunValues;
            }
        }
    }
}
