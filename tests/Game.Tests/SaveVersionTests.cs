using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Code.Achievements;
using Assets.Code.Analytics;
using Assets.Code.Audio.Narration;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Embark;
using Assets.Code.Inn;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loading;
using Assets.Code.Loadout;
using Assets.Code.Locale;
using Assets.Code.Management;
using Assets.Code.Math.Randomizer;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Platform;
using Assets.Code.Profile;
using Assets.Code.Resource;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Run.Queries;
using Assets.Code.Run.RunLogEntry;
using Assets.Code.Tutorial;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Game.Tests.Actors;
using Game.Tests.Combat;
using Game.Tests.Presentation;
using Game.Tests.Start;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.StandIn;
using Xunit;
using static UnityPlayer.StartAssets;

namespace Game.Tests.World
{
    /// <summary>
    /// An inn visit of a Steam-launched game saves the run at its SAVE state; the save carries the build's
    /// version number, read from the version file the game ships, and the run log the inn's opening fed.
    /// </summary>
    public sealed class SaveVersionTests : IDisposable
    {
        private readonly TempWorkingFolder m_folder = new TempWorkingFolder();
        private readonly string m_shipped;
        private readonly ActorSystems m_systems;
        private readonly InstalledRules m_rules;
        private readonly TalbeVikSceneManagerBhv m_scenes;
        private readonly GameObject m_run = new GameObject("run systems");
        private readonly LoadSequencer m_starts = new LoadSequencer();

        private readonly SystemsUnderTest m_input = new SystemsUnderTest();

        public SaveVersionTests()
        {
            SteamLocalClient.IsRunning = true;
            SteamLocalClient.StartedBySteam = true;
            SteamLocalClient.DataPath = m_folder.Root;
            // The save folder stays beside the tests' output across tests: each test starts from none.
            if (Directory.Exists(SaveUtils.SAVE_FILES_ROOT_PATH)) Directory.Delete(SaveUtils.SAVE_FILES_ROOT_PATH, true);
            PlatformMgr.Initialize();

            m_shipped = Path.Combine(StartHarness.RepoRoot, "Data", "AddressableResources");
            StandInCatalog.RegisterTextFiles(m_shipped, "Data/");
            // What the scene manager records once the first scene is up: its name (the start's launch scene).
            m_scenes = new GameObject("scenes").AddComponent<TalbeVikSceneManagerBhv>();
            typeof(SingletonMonoBehaviour<TalbeVikSceneManagerBhv>).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, m_scenes);
            typeof(TalbeVikSceneManagerBhv).GetProperty("StartingSceneName").SetValue(m_scenes, "rh_launch");

            InputSystemStart.StartInput(m_input);
            m_systems = new ActorSystems(typeof(InnBhv).Assembly.GetTypes().Where(ActorSystems.IsLibrary).Select(t => t.FullName).ToArray());
            m_rules = new InstalledRules(RulesType.GetInstances().Select(type => type.m_CreateRulesLambda(type == RulesType.INVENTORY ? "m_goldId,gold\nm_defaultSize,8" : "")).ToArray());
            // The libraries load what their text databases find: no data files in this working folder.
            var libraryStarts = new LoadSequencer();
            foreach (ILibrary library in m_systems.Get<LibraryInn>().GetComponents<ILibrary>())
            {
                for (Type type = library.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.FieldType == typeof(ResourceDatabaseText)))
                {
                    var database = ScriptableObject.CreateInstance<ResourceDatabaseText>();
                    database.m_FileTypeFilters = new List<string>();
                    field.SetValue(library, database);
                }
                libraryStarts.RegisterOperations(library);
            }
            ActorSystems.Run(libraryStarts, "SystemStart");
            // The run's systems, started as the installer starts them, with what their prefabs hold.
            m_starts.RegisterOperations(MapGenerationOverridesMgr.Create());
            foreach (Type system in new[] { typeof(MonoBehaviourRunner), typeof(AnalyticsBhv), typeof(AchievementsMgr), typeof(NarrationMgr), typeof(TutorialMgr),
                typeof(PlayerCollectionMgr), typeof(PlayerLoadoutMgr), typeof(ProfileBhv), typeof(EmbarkBhv), typeof(CampaignBhv), typeof(RunBhv), typeof(InnBhv) })
            {
                m_starts.RegisterOperations(m_run.AddComponent(system));
            }
            Set(m_run.GetComponent<AchievementsMgr>(), "m_releaseAnniversaryDate", new ReleaseAnniversaryDate());
            GameObject toasts = Player.CreatePrefab("toasts", go => go.AddComponent<GameObjectPoolBhv>().prefab = Player.CreatePrefab("toast", t => { t.SetActive(false); t.AddComponent<TutorialToastUIBhv>(); }));
            Set(m_run.GetComponent<TutorialMgr>(), "m_tutorialToastPool", UnityEngine.Object.Instantiate(toasts, m_run.transform).GetComponent<GameObjectPoolBhv>());
            ActorSystems.Run(m_starts, "SystemStart");
            m_systems.Get<LibraryItem>().AddLibraryElement(new ItemDefinition("gold", "m_type,currency\nm_maxQty,1000"));
            // An inn to visit: with no biome active, the inn comes from the default inn table.
            m_systems.Get<LibraryInn>().AddLibraryElement(new InnDefinition("inn", "m_NumberOfBiomeChoices,3"));
            m_systems.Get<LibraryInnTables>().AddLibraryElement(new Table<InnDefinitionOption, string>("default", "m_chances,1\nm_ids,inn\nm_types,inn"));
        }

        public void Dispose()
        {
            // The game's update finishes the inn's save, so the next test's save is not queued behind it.
            FieldInfo saving = typeof(SaveUtils).GetField("s_saveGameTask", BindingFlags.Static | BindingFlags.NonPublic);
            RunFramesUntil(() => saving.GetValue(null) == null);
            RunBhv.Instance.GameModeEnterAsyncPreStart(GameModeType.INN, GameModeType.MAIN_MENU, false);
            CampaignBhv.Instance.GameModeEnterAsyncPreStart(GameModeType.INN, GameModeType.MAIN_MENU, false);
            ActorSystems.Run(m_starts, "SystemStop");
            UnityEngine.Object.DestroyImmediate(m_run);
            m_systems.Dispose();
            m_input.Dispose();
            m_rules.Dispose();
            GameModeMgr.Instance.TeardownSingleton();
            m_scenes.TeardownSingleton();
            UnityEngine.Object.DestroyImmediate(m_scenes.gameObject);
            if (PlatformMgr.Instance != null) UnityEngine.Object.DestroyImmediate(PlatformMgr.Instance.gameObject);
            typeof(PlatformMgr).GetField("m_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            SteamLocalClient.IsRunning = false;
            SteamLocalClient.StartedBySteam = false;
            SteamLocalClient.DataPath = null;
            StandInCatalog.Clear();
            m_folder.Dispose();
        }

        // The game keeps its saves under the engine's persistent data folder, here in the test's working folder.
        private static string[] RunFiles() => Directory.Exists(SaveUtils.SAVE_PARENT_DIR)
            ? Directory.GetFiles(SaveUtils.SAVE_PARENT_DIR, Path.GetFileName(RunSaveFile.RUN.m_FilePath), SearchOption.AllDirectories) : new string[0];

        // The save's completion runs on a worker task: frames go on, with the clock as the bound, until it is heard.
        private static void RunFramesUntil(Func<bool> done)
        {
            for (DateTime deadline = DateTime.UtcNow.AddSeconds(10); !done() && DateTime.UtcNow < deadline; Thread.Sleep(1)) Player.RunFrame(0.02f);
        }

        // An inn visit in a run of a started campaign, in the inn mode, to its SAVE state: the run's party is empty when the inn
        // opens, so the run log ends the run as a party wipe; the inn's save writes the run with the shipped version number and
        // that entry, which reads back as the same entry.
        [Fact]
        public void TheInnSavesTheRunWithTheShippedVersionNumberAndTheRunLogsPartyWipeEnd()
        {
            Set(GameModeMgr.Create(), "m_CurrentMode", GameModeType.INN);
            CampaignBhv.Instance.GameModeEnterAsyncPreStart(GameModeType.MAIN_MENU, GameModeType.EMBARK, false);
            RunBhv.Instance.GameModeEnterAsyncPreStart(GameModeType.MAIN_MENU, GameModeType.EMBARK, false);

            InnBhv.Instance.GameModeEnterAsyncPreStart(GameModeType.DRIVING, GameModeType.INN, false);
            Player.RunFrame(0.02f);
            Assert.Equal(InnState.PRELOAD, InnBhv.Instance.GetInnState());
            InnBhv.Instance.NextState(); // the inn's screen, once loaded
            RunFramesUntil(() => InnBhv.Instance.GetInnState() == InnState.WAIT_TO_CLOSE_RESULTS);
            Assert.Equal(InnState.WAIT_TO_CLOSE_RESULTS, InnBhv.Instance.GetInnState());
            InnBhv.Instance.NextState();
            RunFramesUntil(() => InnBhv.Instance.GetInnState() == InnState.WAIT_ON_PLAYER);
            Assert.Equal(InnState.WAIT_ON_PLAYER, InnBhv.Instance.GetInnState());

            string run = Assert.Single(RunFiles());
            Assert.True(File.Exists(Path.GetDirectoryName(run) + RunSaveFile.INN.m_FilePath));
            JObject saved = JObject.Parse(File.ReadAllText(run));
            int shipped = int.Parse(File.ReadAllText(Path.Combine(m_shipped, "Version", "changeset_text.txt")));
            Assert.Equal(shipped, (int)saved[RunSaveFile.VERSION.GetName()]["BuildVersion"]);
            RunLogEntryBase end = Assert.Single(QueryRunLogChapter.Trigger(null, true).DisplayedLogEntries);
            Assert.Equal(RunLogEntryType.END_RUN, end.m_RunLogEntryType);
            Assert.Equal("inn_end_run_travelogue_entry_party_wipe", (string)end.ToJson()["m_entryLocId"]);
            JToken savedEnd = saved[RunSaveFile.RUN_LOG_MANAGER.GetName()].SelectToken("m_Chapters[0].m_Phases[0].entries[0]");
            Assert.True(JToken.DeepEquals(end.ToJson(), RunLogEntryBase.FromJson(savedEnd).ToJson()));
        }

        // A party loadout made on the first profile, not yet saved, is still there after a switch to a new profile and back.
        [Fact]
        public void AnUnsavedPartyLoadoutSurvivesASwitchToANewProfileAndBack()
        {
            GameModeMgr.Create();
            uint first = ProfileBhv.Instance.GetCurrentProfileGuid();
            PlayerLoadoutMgr.Instance.AddPartyLoadout(new List<uint>());
            ProfileBhv.Instance.CreateProfile("second");
            ProfileBhv.Instance.SetCurrentProfile(first);
            Assert.Single(PlayerLoadoutMgr.Instance.GetPartyLoadouts());
        }

        // A start that finds no profile file marked current (the current one's file is gone) selects the remaining profile,
        // which keeps its saved collection.
        [Fact]
        public void AStartWithNoProfileMarkedCurrentKeepsTheSelectedProfilesCollection() => StartWithNoProfileMarkedCurrent(
            () => PlayerCollectionMgr.Instance.SaveInstance.OnItemCollected("gold"),
            () => Assert.True(PlayerCollectionMgr.Instance.SaveInstance.HasCollectedItem("gold")));

        // ... and its finished tutorials.
        [Fact]
        public void AStartWithNoProfileMarkedCurrentKeepsTheSelectedProfilesFinishedTutorials() => StartWithNoProfileMarkedCurrent(
            () => TutorialMgr.Instance.SaveInstance.FinishedTutorials.Add(TutorialType.PARTY_INTRO),
            () => Assert.Contains(TutorialType.PARTY_INTRO, TutorialMgr.Instance.SaveInstance.FinishedTutorials));

        // ... and its narration history.
        [Fact]
        public void AStartWithNoProfileMarkedCurrentKeepsTheSelectedProfilesNarrationHistory() => StartWithNoProfileMarkedCurrent(
            () => NarrationMgr.Instance.SaveInstance.PlayedNarrations.Add(new NarrationLogEntry("intro")),
            () => Assert.Single(NarrationMgr.Instance.SaveInstance.PlayedNarrations));

        // The first profile gets what `made` puts in; after a second profile, whose file is then lost, the profiles start
        // again, select the first and `check` looks at its state.
        private void StartWithNoProfileMarkedCurrent(Action made, Action check)
        {
            GameModeMgr.Create();
            uint first = ProfileBhv.Instance.GetCurrentProfileGuid();
            made();
            ProfileBhv.Instance.CreateProfile("second");
            File.Delete(SaveUtils.PROFILES_SAVE_ROOT_PATH + "/" + ProfileBhv.GetProfileSaveFileName(ProfileBhv.Instance.GetCurrentProfileGuid()));
            var stop = new LoadSequencer();
            stop.RegisterOperations(ProfileBhv.Instance);
            ActorSystems.Run(stop, "SystemStop");
            var start = new LoadSequencer();
            start.RegisterOperations(m_run.AddComponent<ProfileBhv>());
            ActorSystems.Run(start, "SystemStart");
            try
            {
                Assert.Equal(first, ProfileBhv.Instance.GetCurrentProfileGuid());
                check();
            }
            finally
            {
                ActorSystems.Run(start, "SystemStop");
            }
        }

        // The journal shows the run log's end entry as the English text of its key.
        [Fact]
        public void TheRunLogsEndEntryShowsTheTextOfItsKey()
        {
            GameModeMgr.Create();
            string source = Path.Combine(LocalizationUtil.ENGLISH_SOURCE_PATH, "tsave_end_run.txt");
            Directory.CreateDirectory(LocalizationUtil.ENGLISH_SOURCE_PATH);
            File.WriteAllText(source, "inn_end_run_travelogue_entry_party_wipe=The party has fallen.");
            try
            {
                Assert.True(Localization.Instance.SetLanguage(LanguageDefinition.CreateISO(SystemLanguage.English)));
                DataContextBhv journalLine = m_run.AddComponent<DataContextBhv>();
                Set(journalLine, "m_Values", new List<DataContextValue>());
                new EndRunLogEntry("inn_end_run_travelogue_entry_party_wipe").PopulateDataContext(journalLine);
                Assert.Equal("The party has fallen.", journalLine.GetStringValue(RunLogEntryBase.DATA_KEY_BODY_TEXT));
            }
            finally
            {
                File.Delete(source);
                // Its language would outlive the input system that its lookups ask for.
                Localization.Instance.TeardownSingleton();
            }
        }
    }
}
