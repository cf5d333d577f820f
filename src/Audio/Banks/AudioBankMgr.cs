/*
 * Sorts the bank names AudioBankUtils reports into categories at startup and loads metadata for
 * all of them. It loads sample data up front only for master banks and for banks that match no
 * category. Run, boss, hero and biome banks then have their sample data loaded or unloaded as
 * game-mode transitions and gameplay events arrive: run start, boss selection, party changes, game
 * over, and entering the inn or main menu. The six BankData lists filled in Initialize are the
 * shared state that every later step reads, by index or by name. Shutdown clears those lists,
 * releases event instances, unloads the loaded banks that are still valid and flushes FMOD before
 * returning.
 */
using Assets.Code.Actor;
using Assets.Code.Boss;
using Assets.Code.Boss.Events;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Library;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.Utils;
using FMOD.Studio;
using FMODUnity;
using LoadingSequencer.Src;
using System.Collections.Generic;
using UnityEngine;
using Debug = RedExternal.RedDebug;

namespace Assets.Code.Audio.Banks
{
    /// <summary>
    /// As IGameModeEnterAsyncPreStart it can hold a mode transition back by returning false. As
    /// IGameModeEnterStart and IGameModeExitComplete it frees hero, biome and event resources
    /// around mode changes.
    /// </summary>
    public class AudioBankMgr : SingletonMonoBehaviour<AudioBankMgr>, IGameModeEnterAsyncPreStart,
        IGameModeEnterStart, IGameModeExitComplete
    {
        /// <summary>
        /// Each BankData lands in exactly one of these six lists, chosen by the first matching
        /// category test in populateBankDataLists; banks matching no test go to
        /// m_alwaysLoadedBanks.
        /// </summary>
        private List<BankData> m_masterBanks;
        private List<BankData> m_alwaysLoadedBanks;
        /// <summary>
        /// Run banks get sample data when a run starts; boss, hero and biome banks are switched to
        /// follow the selected boss, the party members and the active biome.
        /// </summary>
        private List<BankData> m_runBanks;
        private List<BankData> m_runBossBanks;
        private List<BankData> m_heroBanks;
        private List<BankData> m_biomeBanks;

        [SystemStart(null)]
        protected override void Initialize()
        {
            // Wraps each name in a BankData tagged with its DLC name and files it by category. The
            // tests run in a fixed order, so a name passing both IsRunBank and IsRunBossBank ends
            // up only in m_runBanks.
            void populateBankDataLists(string[] bankNames)
            {
                for (var i = 0; i < bankNames.Length; i++)
                {
                    var fullBankName = bankNames[i];

                    var dlcName = AudioBankUtils.GetDlcNameFromBankName(fullBankName);
                    var bankData = new BankData(fullBankName, dlcName);

                    // Determine what type of banks we may be looking at, and organize our (populated) BankDatas per
                    // subtype. Later during bank metadata/sample loading, we can break this up further if/as needed.
                    var nameNoDlcSubfolder = bankData.m_nameNoDlcSubfolder;

                    if (AudioBankUtils.IsMasterBank(nameNoDlcSubfolder))
                    {
                        m_masterBanks.Add(bankData);
                    }
                    else if (AudioBankUtils.IsRunBank(nameNoDlcSubfolder))
                    {
                        m_runBanks.Add(bankData);
                    }
                    else if (AudioBankUtils.IsRunBossBank(nameNoDlcSubfolder))
                    {
                        m_runBossBanks.Add(bankData);
                    }
                    else if (AudioBankUtils.IsHeroBank(nameNoDlcSubfolder))
                    {
                        m_heroBanks.Add(bankData);
                    }
                    else if (AudioBankUtils.IsBiomeBank(nameNoDlcSubfolder))
                    {
                        m_biomeBanks.Add(bankData);
                    }
                    else
                    {
                        // By default (if we don't know what to expect of a bank), we need to assume it should be
                        // always loaded.
                        m_alwaysLoadedBanks.Add(bankData);
                    }
                }
            }

            // Loads metadata for every bank in the list and, when loadSampleData is true, sample
            // data as well. A metadata failure skips the sample step for that bank. Failures are
            // only logged, so one bad bank doesn't stop the others. bankDatasName is used only in
            // the success log.
            void loadBankDatas(IReadOnlyList<BankData> bankDatas, string bankDatasName, bool loadSampleData)
            {
                for (var i = 0; i < bankDatas.Count; i++)
                {
                    var bankData = bankDatas[i];
                    var bankDataName = bankData.m_name;

                    if (!bankData.LoadMetadata())
                    {
                        Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't load \"{bankDataName}\" BankData metadata.");
                        continue;
                    }

                    if (loadSampleData && !bankData.LoadSampleData())
                    {
                        Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't load \"{bankDataName}\" BankData sample data.");
                        continue;
                    }

                    Debug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Loaded \"{bankDataName}\" BankData in {bankDatasName} " +
                              $"({(loadSampleData ? "with" : "without")} sample data).");
                }
            }

            base.Initialize();

            // The lists are created before the early return below, so DoShutdown can clear them
            // even when no banks were found; populateBankDataLists and the event handlers both
            // rely on them existing.
            m_masterBanks = new List<BankData>();
            m_alwaysLoadedBanks = new List<BankData>();
            m_runBanks = new List<BankData>();
            m_runBossBanks = new List<BankData>();
            m_heroBanks = new List<BankData>();
            m_biomeBanks = new List<BankData>();

            AddListeners();

            var baseGameBankNames = AudioBankUtils.GetBaseGameBankNames();
            var dlcBankNames = AudioBankUtils.GetDlcBankNames();

            // Without base-game bank names nothing is categorized or loaded. Listeners stay
            // registered and all six lists stay empty, so later hero and biome requests find no
            // banks and report failure.
            if (ArrayUtils.IsNullOrEmpty(baseGameBankNames))
            {
                UnityEngine.Debug.LogError("Couldn't find any FMOD banks at all.");
                return;
            }

            populateBankDataLists(baseGameBankNames);
            // DLC banks go through the same categorization after the base-game ones, so in each
            // list their indices follow the base-game entries.
            populateBankDataLists(dlcBankNames);

            // Master/"always loaded" bank datas are always loaded, period.
            // They never get unloaded during the course of this game's lifetime, so we default-load their
            // sample data, too.
            loadBankDatas(m_masterBanks, nameof(m_masterBanks), true);
            loadBankDatas(m_alwaysLoadedBanks, nameof(m_alwaysLoadedBanks), true);

            // All of non-always-loaded bank datas only load their metadata on startup. Bank sample data gets loaded
            // asynchronously as it's needed.
            loadBankDatas(m_runBanks, nameof(m_runBanks), false);
            loadBankDatas(m_runBossBanks, nameof(m_runBossBanks), false);
            loadBankDatas(m_heroBanks, nameof(m_heroBanks), false);
            loadBankDatas(m_biomeBanks, nameof(m_biomeBanks), false);
        }

        [RunInMainThread]
        protected override void DoShutdown()
        {
            base.DoShutdown();

            m_masterBanks.Clear();
            m_alwaysLoadedBanks.Clear();
            m_runBanks.Clear();
            m_runBossBanks.Clear();
            m_heroBanks.Clear();
            m_biomeBanks.Clear();

            // Listeners are removed before any bank is unloaded, so the three event handlers no
            // longer run against banks being torn down.
            RemoveListeners();

            // Stops playing events before banks are unloaded. The HasInstance check skips this
            // when no AudioMgr exists, and a failed stop is only logged.
            if (SingletonMonoBehaviour<AudioMgr>.HasInstance(false) && !SingletonMonoBehaviour<AudioMgr>.Instance.StopAllEventsImmediate())
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Couldn't stop all audio events during AudioBankMgr shutdown.", gameObject);
            }

            // Works from AudioBankUtils.GetLoadedBanks rather than the BankData lists, which are
            // already empty at this point.
            var loadedBanks = AudioBankUtils.GetLoadedBanks();

            if (!ArrayUtils.IsNullOrEmpty(loadedBanks))
            {
                foreach (var loadedBank in loadedBanks)
                {
                    // Release any "Prepared" events held in memory by this Bank:
                    AudioBankUtils.ReleaseEventInstances(loadedBank, true);

                    // Event instances are released before this validity check, so a bank that is
                    // no longer valid still gets that call; only valid banks are then unloaded by
                    // name.
                    if (!loadedBank.isValid())
                        continue;

                    var loadedBankName = AudioBankUtils.GetBankName(loadedBank);

                    // An exception from unloading one bank is logged and the loop moves on to the
                    // next bank.
                    try
                    {
                        RuntimeManager.UnloadBank(loadedBankName);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't unload bank \"{loadedBankName}\" during shutdown ({e}).", gameObject);
                    }
                }
            }

            // flushCommands blocks until FMOD Studio has executed the queued commands, such as the
            // unloads above, and flushSampleLoading blocks until pending sample loading and
            // unloading completes; a non-OK result is only logged.
            var flushCommandsResult = RuntimeManager.StudioSystem.flushCommands();

            if (flushCommandsResult != FMOD.RESULT.OK)
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't flush FMOD commands during shutdown ({flushCommandsResult}).", gameObject);
            }

            var flushSampleLoadingResult = RuntimeManager.StudioSystem.flushSampleLoading();

            if (flushSampleLoadingResult != FMOD.RESULT.OK)
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't flush FMOD sample loading during shutdown ({flushSampleLoadingResult}).", gameObject);
            }
        }

        /// <summary>
        /// Registered once in Initialize and removed in DoShutdown through RemoveListeners, using
        /// the same handler methods.
        /// </summary>
        private void AddListeners()
        {
            EventManager.AddListener<EventGameOver>(HandleEventGameOver, false, -1000);
            EventManager.AddListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged, false, -1000);
            EventManager.AddListener<EventSelectBoss>(HandleEventSelectBoss, false, -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventGameOver>(HandleEventGameOver);
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);
            EventManager.RemoveListener<EventSelectBoss>(HandleEventSelectBoss);
        }

        #region IGameModeEnterStart Methods

        /// <summary>
        /// Entering the inn unloads biome sample data, and entering the main menu unloads hero
        /// sample data as well. Other modes change nothing here, and isLoad is not used.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.INN)
            {
                UnloadBiomes();
            }
            else if (enteringGameMode == GameModeType.MAIN_MENU)
            {
                UnloadHeroes();
                UnloadBiomes();
            }
        }

        #endregion

        #region IGameModeExitComplete Methods

        /// <summary>
        /// Walks every loaded bank, its event descriptions and their instances, and asks AudioMgr
        /// to release each instance that IsInstanceAvailableForPlaying accepts. Banks or
        /// descriptions with nothing to walk are skipped, and exitingGameMode only appears in the
        /// warning.
        /// </summary>
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            var loadedBanks = AudioBankUtils.GetLoadedBanks();

            if (!ArrayUtils.IsNullOrEmpty(loadedBanks))
            {
                foreach (var loadedBank in loadedBanks)
                {
                    var eventDescriptions = AudioBankUtils.GetBankEventDescriptions(loadedBank);

                    if (ArrayUtils.IsNullOrEmpty(eventDescriptions))
                        continue;

                    foreach (var eventDescription in eventDescriptions)
                    {
                        var eventInstances = AudioEventUtils.GetEventInstances(eventDescription);

                        if (ArrayUtils.IsNullOrEmpty(eventInstances))
                            continue;

                        foreach (var eventInstance in eventInstances)
                        {
                            if (!AudioEventUtils.IsInstanceAvailableForPlaying(eventInstance))
                                continue;

                            if (!SingletonMonoBehaviour<AudioMgr>.Instance.Release(eventInstance, true))
                            {
                                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                                    $"Couldn't release {nameof(EventInstance)} on {exitingGameMode} game mode exit.", gameObject);
                            }
                        }
                    }
                }
            }           
        }
        #endregion

        #region IGameModeEnterAsyncPreStart Methods

        /// <summary>
        /// Returning false holds the transition and logs why; true lets the incoming mode start.
        /// There are two reasons to wait: at a run start point, RunBhv has not started the run yet,
        /// and on any transition, some bank sample data is still loading.
        /// </summary>
        public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
        {
            if (nextGameMode.m_isStartPointOfRun)
            {
                // When starting a run, the "run" Bank is our default that should always be (and have sample data)
                // loaded:
                foreach (var runBankData in m_runBanks)
                {
                    // LoadSampleData is requested only for run banks whose CanSampleDataBeUnloaded
                    // is false. A failure is only logged and does not hold the transition.
                    if (!runBankData.CanSampleDataBeUnloaded && !runBankData.LoadSampleData())
                    {
                        Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't load sample data for run bank \"{runBankData.m_name}\".", gameObject);
                    }
                }

                // Now find the specific boss Bank to load, as we know the selected boss:
                if (!SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
                {
                    Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Waiting on {nameof(RunBhv)} to start a run for \"{nextGameMode}\" game mode " +
                        $"so we can query the run boss and loaded biome.", gameObject);
                    // Returns before the boss and biome steps, which need the run's boss and
                    // loaded biome; the run-bank requests above have already been made.
                    return false;
                }

                var runBossDef = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss;
                // SetRunBossActive also runs from EventSelectBoss; here it is applied to the boss
                // of the starting run, and its result is ignored.
                SetRunBossActive(runBossDef);

                // Also, every Run must always have a Biome, so load that Bank, too:
                var loadedBiome = MapMgrBhv.LoadedBiome;

                // An invalid LoadedBiome skips the biome step without a warning. A failed
                // SetBiomeActive is logged but doesn't hold the transition.
                if (loadedBiome.IsValid() && !SetBiomeActive(loadedBiome))
                {
                    Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't set biome bank for \"{loadedBiome}\" active in \"{nextGameMode}\" async pre-start.", gameObject);
                }
            }

            // Checked on every transition, run start or not, so the transition is held while any
            // bank sample data is still loading.
            if (AudioBankUtils.IsLoadingAnySampleData())
            {
                Debug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Waiting on bank sample loading before \"{previousGameMode}\"->\"{nextGameMode}\" transition.", gameObject);
                return false;
            }

            return true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Unloads every unloadable hero bank at game over, separately from the main-menu entry
        /// that also unloads them.
        /// </summary>
        private void HandleEventGameOver(EventGameOver evt)
        {
            UnloadHeroes();
        }

        /// <summary>
        /// A move into PARTY loads the hero's banks even if the actor was already in the party,
        /// since that test comes first. A move out of PARTY unloads them, and other status changes
        /// are ignored.
        /// </summary>
        private void HandleEventRosterEntryStatusChanged(EventRosterEntryStatusChanged evt)
        {
            if (evt.m_ToRosterStatus == RosterStatusType.PARTY)
            {
                if (!SetHeroActive(evt.m_ActorGuid, true))
                {
                    Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Wasn't able to set hero bank for actor GUID {evt.m_ActorGuid} active.", gameObject);
                }
            }
            else if (evt.m_FromRosterStatus == RosterStatusType.PARTY)
            {
                if (!SetHeroActive(evt.m_ActorGuid, false))
                {
                    Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Wasn't able to set hero bank for actor GUID {evt.m_ActorGuid} inactive.", gameObject);
                }
            }
        }

        /// <summary>
        /// Swaps boss banks as soon as a boss is selected; GameModeEnterAsyncPreStart repeats this
        /// for the run's boss at run start.
        /// </summary>
        private void HandleEventSelectBoss(EventSelectBoss evt)
        {
            SetRunBossActive(evt.m_BossDefinition);
        }

        #endregion

        #region Bank Fetching/Setting

        /// <summary>
        /// Returns positions in m_heroBanks, not BankData objects. One class can match several
        /// banks, and no match gives an empty array, which SetHeroActive treats as failure.
        /// </summary>
        private int[] GetHeroBankIndices(string actorDataId)
        {
            var indexList = new List<int>();

            for (var i = 0; i < m_heroBanks.Count; i++)
            {
                if (AudioBankUtils.IsHeroBankForClass(m_heroBanks[i].m_nameNoDlcSubfolderOrSuffix, actorDataId))
                    indexList.Add(i);
            }

            return indexList.ToArray();
        }

        /// <summary>
        /// Works like GetHeroBankIndices, but over m_biomeBanks and matching by BiomeType. Callers
        /// index m_biomeBanks with the results straight away.
        /// </summary>
        private int[] GetBiomeBankIndices(BiomeType biomeType)
        {
            var indexList = new List<int>();

            for (var i = 0; i < m_biomeBanks.Count; i++)
            {
                if (AudioBankUtils.IsBiomeBankForType(m_biomeBanks[i].m_nameNoDlcSubfolderOrSuffix, biomeType))
                    indexList.Add(i);
            }

            return indexList.ToArray();
        }

        /// <summary>
        /// Makes two passes over m_runBossBanks. The first starts async unloads of unloadable banks
        /// whose boss id differs from bossDef.m_Id; the second loads sample data for matching banks
        /// whose CanSampleDataBeUnloaded is false. Load failures are only logged, and any non-null
        /// bossDef returns true. Example: with names boss_a and boss_b and an m_Id of b, boss_a is
        /// unloaded if it can be, and boss_b is loaded.
        /// </summary>
        private bool SetRunBossActive(BossDefinition bossDef)
        {
            if (bossDef == null)
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Can't set run boss bank active with invalid BossDefinition.", gameObject);
                return false;
            }

            var bossName = bossDef.m_Id;

            // First unload any loaded boss bank sample data that doesn't match the active boss:
            foreach (var runBossBankData in m_runBossBanks)
            {
                if (!runBossBankData.CanSampleDataBeUnloaded)
                    continue;

                var bankNameNoSuffix = GetBossIdFromBankName(runBossBankData.m_nameNoDlcSubfolderOrSuffix);

                if (bankNameNoSuffix == bossName)
                    continue;

                // The unload runs as a coroutine on this component and is not awaited, so the load
                // pass below starts while it is still in progress.
                StartCoroutine(runBossBankData.UnloadSampleDataAsync());
            }

            // Now try to load the active boss bank sample data:
            foreach (var runBossBankData in m_runBossBanks)
            {
                if (runBossBankData.CanSampleDataBeUnloaded)
                    continue;

                var bankNameNoSuffix = GetBossIdFromBankName(runBossBankData.m_nameNoDlcSubfolderOrSuffix);

                if (bankNameNoSuffix != bossName)
                    continue;

                if (!runBossBankData.LoadSampleData())
                {
                    Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't load sample data for run boss bank \"{runBossBankData.m_name}\".");
                }
            }

            return true;
        }

        /// <summary>
        /// Validates the GUID, looks up the ActorInstance, finds its hero banks by ActorDataId,
        /// then loads or unloads every one. Returns false on an invalid GUID, a missing actor, no
        /// matching banks or any load failure; unloads are started but never reported as failures.
        /// </summary>
        private bool SetHeroActive(uint actorGuid, bool active)
        {
            if (!ActorUtils.IsValid(actorGuid))
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Can't activate/deactivate actor bank for invalid GUID {actorGuid}.", gameObject);
                return false;
            }

            var actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);

            if (actorInstance == null)
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't get {nameof(ActorInstance)} from GUID {actorGuid} for bank.", gameObject);
                return false;
            }

            var actorDataId = actorInstance.ActorDataId;
            var actorBankIndices = GetHeroBankIndices(actorDataId);

            if (ArrayUtils.IsNullOrEmpty(actorBankIndices))
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"No actor bank indices found for \"{actorDataId}\".", gameObject);
                return false;
            }

            var bankNames = new List<string>();
            var result = true;

            foreach (var bankIndex in actorBankIndices)
            {
                var heroBankData = m_heroBanks[bankIndex];

                // A failed load marks the whole call false but the loop continues, so the class's
                // other banks are still loaded; the failed bank is left out of bankNames.
                if (active)
                {
                    if (!heroBankData.LoadSampleData())
                    {
                        Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't load actor bank sample data for \"{heroBankData.m_name}\".", gameObject);

                        result = false;
                        continue;
                    }
                }
                else
                {
                    // Heroes get destroyed very soon after unloading, so don't actually wait for the sample data to
                    // unload; just release the resources immediately:
                    StartCoroutine(heroBankData.UnloadSampleDataAsync());
                }

                bankNames.Add(heroBankData.m_name);
            }

            // The success log, with the bank count and names, is written only when no load failed.
            if (result)
            {
                Debug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Successfully set {bankNames.Count} actor bank(s) for \"{actorDataId}\" " +
                    $"{(active ? "active" : "inactive")}: {string.Join(", ", bankNames)}.", gameObject);
            }

            return result;
        }

        /// <summary>
        /// Unloads the banks of every valid BiomeType in a different biome group than biomeType,
        /// then loads all banks for biomeType. Biomes sharing the active group, other than
        /// biomeType itself, are neither unloaded nor loaded. Example: with A and B in one group
        /// and C in another, activating A unloads C's unloadable banks, leaves B's as they are and
        /// loads A's. Returns false when biomeType is invalid, has no banks, or any of its banks
        /// fails to load.
        /// </summary>
        private bool SetBiomeActive(BiomeType biomeType)
        {
            if (!biomeType.IsValid())
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Can't set invalid {nameof(BiomeType)} bank active.", gameObject);
                return false;
            }

            // The group tag of this definition decides which biomes are unloaded below.
            var activeBiomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeType.GetName());

            // Deactivate other biome banks:
            foreach (var possibleBiomeType in CustomEnum<BiomeType>.GetInstances())
            {
                if (!possibleBiomeType.IsValid())
                    continue;

                var inactiveBiomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(possibleBiomeType.GetName());

                // This also skips biomeType itself, since it shares its own group tag.
                if (inactiveBiomeDef.m_BiomeGroupTag == activeBiomeDef.m_BiomeGroupTag)
                    continue;

                var biomeBankIndices = GetBiomeBankIndices(possibleBiomeType);

                // A biome type without banks is logged and skipped; it doesn't fail the
                // activation.
                if (ArrayUtils.IsNullOrEmpty(biomeBankIndices))
                {
                    Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't get biome bank indices of \"{possibleBiomeType}\" for deactivation.", gameObject);
                    continue;
                }

                foreach (var biomeBankIndex in biomeBankIndices)
                {
                    var biomeBankData = m_biomeBanks[biomeBankIndex];

                    if (!biomeBankData.CanSampleDataBeUnloaded)
                        continue;

                    Debug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Setting biome bank \"{biomeBankData.m_name}\" inactive asynchronously.", gameObject);

                    // Started without waiting, so the loads below can begin while these unloads
                    // run.
                    StartCoroutine(biomeBankData.UnloadSampleDataAsync());
                }
            }

            // Activate the new biome banks:
            var activeBiomeBankIndices = GetBiomeBankIndices(biomeType);

            if (ArrayUtils.IsNullOrEmpty(activeBiomeBankIndices))
            {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't get biome bank indices of \"{biomeType}\" for activation.", gameObject);
                return false;
            }

            var result = true;

            // Every bank is attempted even after a failure, and result records whether all of them
            // loaded.
            foreach (var activeBiomeBankIndex in activeBiomeBankIndices)
            {
                var biomeBankData = m_biomeBanks[activeBiomeBankIndex];

                if (biomeBankData.LoadSampleData())
                    continue;

                Debug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't load \"{biomeBankData.m_name}\" biome bank sample data for \"{biomeType}\".", gameObject);
                result = false;
            }

            if (result)
            {
                Debug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Successfully set biome bank(s) for \"{biomeType}\" active.", gameObject);
            }

            return result;
        }

        /// <summary>
        /// Starts async unloads for every hero bank that reports it can be unloaded, regardless of
        /// which heroes are in the party.
        /// </summary>
        private void UnloadHeroes()
        {
            foreach (var heroBank in m_heroBanks)
            {
                if (!heroBank.CanSampleDataBeUnloaded)
                    continue;

                // Heroes get destroyed very soon after unloading, so don't actually wait for the sample data to
                // unload; just release the resources immediately:
                StartCoroutine(heroBank.UnloadSampleDataAsync());
            }
        }

        /// <summary>
        /// Works like UnloadHeroes, but for biome banks; it runs when entering the inn or the main
        /// menu.
        /// </summary>
        private void UnloadBiomes()
        {
            foreach (var biomeBank in m_biomeBanks)
            {
                if (!biomeBank.CanSampleDataBeUnloaded)
                    continue;

                StartCoroutine(biomeBank.UnloadSampleDataAsync());
            }
        }

        /// <summary>
        /// Drops the first five characters, the length of the boss_ prefix, without checking that
        /// the prefix is there. boss_abc gives abc, and a name shorter than five characters makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        internal static string GetBossIdFromBankName(string bankName)
        {
            return bankName.Substring("boss_".Length);
        }

        #endregion
    }
}
