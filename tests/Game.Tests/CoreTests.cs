/*
 * Runs core pieces of the game inside the test process: the start's licence check, the
 * GameInstaller that starts and stops systems in the order a dependency map gives, data-name
 * lookup, CSV and localization file reading, library loading, profile and option saving, and two
 * reflection utilities. InstallerFixture is the shared path for installer tests: its constructor
 * builds the [StaticInitializer] values and counts main-installer callbacks, Install fills the
 * fields a prefab would hold and calls Install, RunFrames advances the engine so pending start
 * operations finish, and Dispose destroys what is left and resets Globals. Static state such as
 * BankSystem.Log, PlayerPrefs keys and data folders is cleared or restored by each test class's
 * constructor and Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using Assets.Code.DLC;
using Assets.Code.Events;
using Assets.Code.Affinity;
using Assets.Code.Locale;
using Assets.Code.Management;
using Assets.Code.Options;
using Assets.Code.Platform;
using Assets.Code.Profile;
using Assets.Code.Resource;
using Assets.Code.Run;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Game.Tests.Presentation;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;
using static UnityPlayer.StartAssets;

namespace Game.Tests.Core
{
    // The licence check: PlatformMgr.Initialize (BeforeSceneLoad) asks Steam whether the game must be relaunched
    // through it. Quitting ends the player for good, so each case runs in a fresh copy of the game and engine.
    public class LicenceCheckTests
    {
        /// <summary>
        /// Resolves each requested assembly from the test's base directory, so the game, Steamworks
        /// and the engine load again with their own statics; a quit requested in that copy never
        /// touches the copy the test host runs on. A name with no matching file returns null and
        /// falls back to the default context, so those assemblies stay shared.
        /// </summary>
        internal sealed class FreshGame : AssemblyLoadContext
        {
            /// <summary>
            /// Collectible so that Unload in the finally block can release the copy after each
            /// case.
            /// </summary>
            public FreshGame() : base(isCollectible: true) { }

            protected override Assembly Load(AssemblyName name)
            {
                // For the name "Steamworks" this looks for Steamworks.dll beside the test
                // assembly.
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        [Theory]
        [InlineData(false, true)]  // a copy Steam did not start: Steam relaunches it, so this one quits
        [InlineData(true, false)]  // started by Steam: no relaunch, no quit (Steam's init still fails here)
        public void PlatformStartQuitsExactlyWhenSteamAsksForARelaunch(bool startedBySteam, bool quits)
        {
            // Every type below is reached by reflection through this context; the directly
            // referenced types belong to the host's copy, which the fresh PlatformMgr never reads.
            var game = new FreshGame();
            try
            {
                Type steam = game.LoadFromAssemblyName(new AssemblyName("Steamworks")).GetType("Steamworks.SteamLocalClient");
                // Set before Initialize runs, since Initialize reads it on the way to deciding
                // whether to quit.
                steam.GetProperty("StartedBySteam").SetValue(null, startedBySteam);

                Type platform = game.LoadFromAssemblyName(new AssemblyName("Assembly-CSharp")).GetType("Assets.Code.Platform.PlatformMgr");
                platform.GetMethod("Initialize").Invoke(null, null);

                // Read from the same context as PlatformMgr, so QuitRequested reflects only this
                // case's start.
                Type player = game.LoadFromAssemblyName(new AssemblyName("UnityEngine")).GetType("UnityEngine.StandIn.Player");
                Assert.Equal(quits, (bool)player.GetProperty("QuitRequested").GetValue(null));
                // The exit code is 0 whether or not a quit was requested.
                Assert.Equal(0, (int)player.GetProperty("ExitCode").GetValue(null));
                // Either way the platform layer is not left half-started.
                Assert.Null(platform.GetProperty("Instance").GetValue(null));
            }
            finally
            {
                // In finally, so a failed assertion still releases the loaded copy.
                game.Unload();
            }
        }
    }

    // Two systems as the game writes them: operations marked [SystemStart]/[SystemStop], one of them finishing on a
    // later frame. The bank must be loaded before music starts, and music must stop before the bank unloads.
    public class BankSystem : MonoBehaviour
    {
        /// <summary>
        /// Static and shared with MusicSystem, so one list records the order across both systems;
        /// InstallerTests clears it before and after each test.
        /// </summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>
        /// Holds the pending operation between LoadBanks and the next Update; null means nothing is
        /// waiting.
        /// </summary>
        private OperationExecutionState m_loading;

        /// <summary>
        /// Returns an operation with one pending task, so the installer counts the bank as still
        /// starting until the task is removed; systems that depend on it wait.
        /// </summary>
        [SystemStart]
        private OperationExecutionState LoadBanks()
        {
            Log.Add("bank start");
            m_loading = new OperationExecutionState();
            m_loading.AddPendingTask("banks");
            return m_loading;
        }

        /// <summary>
        /// Finishes the load on the first frame after LoadBanks; clearing m_loading makes it run
        /// once. After RunFrames(3) the log reads bank start, bank loaded, music start.
        /// </summary>
        private void Update()
        {
            if (m_loading == null) return;
            Log.Add("bank loaded");
            m_loading.RemovePendingTask("banks");
            m_loading = null;
        }

        [SystemStop]
        private void UnloadBanks() => Log.Add("bank stop");
    }

    /// <summary>
    /// Its start returns nothing, so it counts as finished as soon as it is called.
    /// </summary>
    public class MusicSystem : MonoBehaviour
    {
        [SystemStart]
        private void StartMusic() => BankSystem.Log.Add("music start");

        [SystemStop]
        private void StopMusic() => BankSystem.Log.Add("music stop");
    }

    /// <summary>
    /// Its start throws, which the installer must turn into a failed install.
    /// </summary>
    public class BrokenSystem : MonoBehaviour
    {
        [SystemStart]
        private void LoadData() => throw new InvalidOperationException("data missing");
    }

    // GameInstaller itself, with a small set of systems in place of the whole game's.
    public class MusicInstaller : GameInstaller
    {
        /// <summary>
        /// Music is registered before the bank, yet the test shows the bank starting first, so the
        /// dependency map and not this order decides the start order.
        /// </summary>
        public override void SetupSystemResolvers()
        {
            SetupMonoBehaviourSystemResolver<MusicSystem>();
            SetupMonoBehaviourSystemResolver<BankSystem>();
        }
    }

    public class BrokenInstaller : GameInstaller
    {
        /// <summary>
        /// The map makes BrokenSystem depend on the bank, so the bank starts and finishes before
        /// the throwing start is reached.
        /// </summary>
        public override void SetupSystemResolvers()
        {
            SetupMonoBehaviourSystemResolver<BankSystem>();
            SetupMonoBehaviourSystemResolver<BrokenSystem>();
        }
    }

    public class OptionsInstaller : GameInstaller
    {
        public override void SetupSystemResolvers()
        {
            // The options system needs the event manager; the map passed by the test lists it as
            // OptionsDeviceBhv's dependency.
            m_systems.RegisterSingleton<EventManager>();
            SetupMonoBehaviourSystemResolver<MonoBehaviourRunner>();
            SetupMonoBehaviourSystemResolver<OptionsDeviceBhv>();
        }
    }

    // Builds an installer object as the game's prefab holds it, and takes everything down again.
    public sealed class InstallerFixture : IDisposable
    {
        /// <summary>
        /// Kept inactive by the constructor; the tests show it switched on only once an install
        /// reaches Loaded.
        /// </summary>
        public readonly GameObject Camera = new GameObject("InstallerCamera");
        /// <summary>
        /// Tests that uninstall destroy this and set it to null, so Dispose does not destroy it
        /// again.
        /// </summary>
        public GameObject InstallerObject;
        /// <summary>
        /// When set, Install parents it under the installer object before Install runs, the way the
        /// prefab holds a configured system.
        /// </summary>
        public GameObject HeldSystem; // a system the prefab holds under the installer, with its serialized fields set
        /// <summary>
        /// Raised by the callback registered for IMainInstaller: 1 after a successful install, 0
        /// after a failed one.
        /// </summary>
        public int MainInstallerCallbacks;

        public InstallerFixture()
        {
            // The start's AfterAssembliesLoaded pass builds the game's [StaticInitializer] values (data folders,
            // data names) before anything is installed.
            RuntimeHelpers.RunClassConstructor(typeof(StaticInitializerAttribute).TypeHandle);
            Camera.SetActive(false);
            // Registered before any Install, so the count includes the first install's callback.
            Globals.RegisterPostInstallerCallback<IMainInstaller>(() => MainInstallerCallbacks++);
        }

        // What the engine does with the prefab's serialized fields; the dependency map is the file the game ships.
        public T Install<T>(string dependencyJson) where T : GameInstaller
        {
            InstallerObject = new GameObject(typeof(T).Name);
            T installer = InstallerObject.AddComponent<T>();
            // Parented before Install is called, so it is already under the installer when the
            // systems are resolved.
            if (HeldSystem != null) HeldSystem.transform.SetParent(InstallerObject.transform);
            // These fill the prefab's serialized fields ahead of Install, which reads them.
            Set(installer, "m_cameraObject", Camera);
            Set(installer, "m_dependencyMap", new TextAsset(dependencyJson));
            installer.Install();
            return installer;
        }

        public static void RunFrames(int count)
        {
            // Each call advances one frame with a fixed 1/60 second step, so count is a number of
            // frames, not a time.
            for (int i = 0; i < count; i++) Player.RunFrame(1f / 60f);
        }

        public void Dispose()
        {
            // The null check covers tests that already destroyed the installer to uninstall it.
            if (InstallerObject != null) Object.DestroyImmediate(InstallerObject);
            Object.DestroyImmediate(Camera);
            // Runs after the objects are destroyed, so nothing left from this test is in Globals
            // when the next fixture is built.
            Globals.ResetGlobals();
        }
    }

    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates the class anew for each test, so each test gets its own fixture and
        /// camera.
        /// </summary>
        private readonly InstallerFixture m_fixture = new InstallerFixture();

        public InstallerTests() => BankSystem.Log.Clear();

        public void Dispose()
        {
            m_fixture.Dispose();
            BankSystem.Log.Clear();
        }

        [Fact]
        public void InstallStartsSystemsInDependencyOrderAndUninstallStopsThemInReverse()
        {
            // Each key lists the systems it depends on: here MusicSystem waits for BankSystem.
            MusicInstaller installer = m_fixture.Install<MusicInstaller>("{ \"MusicSystem\": [\"BankSystem\"] }");

            Assert.Same(installer, Globals.MainInstaller);
            // Right after Install only the bank has started; its pending task keeps the installer
            // in Loading and music waiting.
            Assert.Equal(InstallerState.Loading, installer.State);
            Assert.Equal(new[] { "bank start" }, BankSystem.Log);

            // On the first frame the bank's Update removes the pending task; music then starts and
            // the install completes.
            InstallerFixture.RunFrames(3);

            Assert.Equal(new[] { "bank start", "bank loaded", "music start" }, BankSystem.Log);
            Assert.Equal(InstallerState.Loaded, installer.State);
            Assert.Equal(1f, installer.InstallPercentage);
            Assert.Equal(1, m_fixture.MainInstallerCallbacks);
            Assert.True(m_fixture.Camera.activeSelf);
            Assert.NotNull(installer.Systems.Get<MusicSystem>(createIfMissing: false));

            BankSystem.Log.Clear();
            // Destroying the installer object is what uninstalls: systems stop in reverse start
            // order, music before bank, and the main installer is cleared.
            Object.DestroyImmediate(m_fixture.InstallerObject);
            m_fixture.InstallerObject = null;

            Assert.Equal(new[] { "music stop", "bank stop" }, BankSystem.Log);
            Assert.Null(Globals.MainInstaller);
        }

        [Fact]
        public void ASystemStartThatThrowsFailsTheInstallWithoutStartingTheGame()
        {
            // The bank starts, then BrokenSystem's start throws on the frames that follow.
            BrokenInstaller installer = m_fixture.Install<BrokenInstaller>("{ \"BrokenSystem\": [\"BankSystem\"] }");
            InstallerFixture.RunFrames(3);

            // A failed install fires no main-installer callback and leaves the camera off.
            Assert.Equal(InstallerState.Failed, installer.State);
            Assert.Equal(0, m_fixture.MainInstallerCallbacks);
            Assert.False(m_fixture.Camera.activeSelf);
        }
    }

    // CustomEnum: the names data files use to refer to the game's fixed values.
    public class CustomEnumTests
    {
        // The data names exist once the start's AfterAssembliesLoaded pass has built the [StaticInitializer] values.
        public CustomEnumTests() => RuntimeHelpers.RunClassConstructor(typeof(StaticInitializerAttribute).TypeHandle);

        [Fact]
        public void NameLookupFindsTheSpellingDataFilesUseAndNotAnUnknownName()
        {
            OptionsValue masterVolume = OptionsValue.MASTER_VOLUME; // the values exist once their class is first used
            // The lookup takes the spelling data files use and returns the same instance as the
            // field, not a copy.
            Assert.True(CustomEnum<OptionsValue>.TryToCast("MasterVolume", out OptionsValue found));
            Assert.Same(masterVolume, found);
            // An unknown name gives false and a null out value.
            Assert.False(CustomEnum<OptionsValue>.TryToCast("master_volumes", out OptionsValue none));
            Assert.Null(none);
        }
    }

    // CsvUtils: definitions read "key,value" lines into their fields.
    public class CsvParsingTests
    {
        // The start's AfterAssembliesLoaded pass that builds the game's [StaticInitializer] values (data names
        // such as RunValueType's) before any data file is read.
        public CsvParsingTests() => RuntimeHelpers.RunClassConstructor(typeof(StaticInitializerAttribute).TypeHandle);

        [Fact]
        public void DefinitionFieldsAreFilledFromTheirCsvLines()
        {
            // Each line is field name, comma, value, converted to the field's type: torch becomes
            // RunValueType.TORCH, 2.5 a float, true a bool, and torch_cost stays text.
            var definition = new RunValueTransactionDefinition("buy_torch",
                "m_RunValueType,torch\n" +
                "m_TransactionAmount,2.5\n" +
                "m_isDiscounted,true\n" +
                "m_TransactionCostId,torch_cost\n");

            Assert.Same(RunValueType.TORCH, definition.m_RunValueType);
            Assert.Equal(2.5f, definition.m_TransactionAmount);
            Assert.True(definition.m_isDiscounted);
            Assert.Equal("torch_cost", definition.m_TransactionCostId);
        }

        [Fact]
        public void BadLinesAreReportedAndSkippedWhileTheRestIsRead()
        {
            var errors = new List<string>();
            // Catches only Error messages; removed in finally so it cannot collect logs from later
            // tests.
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
            Application.logMessageReceived += onLog;
            try
            {
                // An unknown field, a name with no value, an empty line and a value after an empty
                // cell, all in one definition.
                var definition = new RunValueTransactionDefinition("buy_doom",
                    "m_NoSuchField,1\n" +
                    "m_TransactionCostId\n" +
                    "\n" +
                    "m_RunValueType,doom\n" +
                    "m_TransactionAmount,,3\n");

                Assert.Same(RunValueType.DOOM, definition.m_RunValueType);
                // The empty cell does not stop the read: the field still gets 3.
                Assert.Equal(3f, definition.m_TransactionAmount);
                Assert.Null(definition.m_TransactionCostId);
                // Only the unknown field is reported; the line with no value and the empty line
                // are skipped without an error, and m_TransactionCostId stays null.
                Assert.Single(errors);
                Assert.Contains("m_NoSuchField", errors[0]);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }
    }

    public class AffinityDataInstaller : GameInstaller
    {
        public override void SetupSystemResolvers()
        {
            m_systems.RegisterSingleton<EventManager>();
            m_systems.RegisterSingleton<ResourceGroupCsvDatabase>();
            // The library is resolved from the installer's hierarchy and, per the test's map,
            // waits for the CSV database.
            SetupMonoBehaviourSystemResolver<LibraryAffinityLeaningLevel>();
        }
    }

    // A library fills itself at SystemStart from the data files in the Excel folder: one file per element
    // (name.Type.csv) or grouped elements (*.Group.csv, element_start,name,Type ... element_end).
    public class LibraryDataTests : IDisposable
    {
        private readonly InstallerFixture m_fixture = new InstallerFixture();
        /// <summary>
        /// Field initializers run before the constructor creates the folder, so this records
        /// whether the test made it, and Dispose deletes the folder only then.
        /// </summary>
        private readonly bool m_createdFolder = !Directory.Exists("Excel");
        private readonly string[] m_files = { Path.Combine("Excel", "tcore_hateful.AffinityLeaningLevel.csv"), Path.Combine("Excel", "tcore.Group.csv") };
        private readonly ResourceDatabaseText m_database = ScriptableObject.CreateInstance<ResourceDatabaseText>();

        public LibraryDataTests()
        {
            Directory.CreateDirectory("Excel");
            // A single-element file: the element's name comes from the file name, and the tag
            // chances line holds name and chance pairs, giving rival 0.5 and enemy 0.25.
            File.WriteAllText(m_files[0], "m_LeaningMin,-10\nm_LeaningMax,-5\nm_RelationshipTagChances,rival,0.5,enemy,0.25\n");
            // A group file with two elements; the second is of another type, and the filter below
            // keeps it out.
            File.WriteAllText(m_files[1],
                "element_start,tcore_admiring,AffinityLeaningLevel\nm_LeaningMin,5\nm_LeaningMax,10\nelement_end\n" +
                "element_start,tcore_other,SomethingElse\nm_LeaningMin,1\nelement_end\n");
            // Only files whose type part is AffinityLeaningLevel and whose extension is csv are
            // read.
            m_database.m_FileTypeFilters = new List<string> { "AffinityLeaningLevel" };
            m_database.m_FileExtension = "csv";
        }

        public void Dispose()
        {
            m_fixture.Dispose();
            Object.DestroyImmediate(m_database);
            foreach (string file in m_files) File.Delete(file);
            if (m_createdFolder) Directory.Delete("Excel", recursive: true);
        }

        [Fact]
        public void LibraryLoadsItsElementsFromSingleAndGroupedDataFiles()
        {
            // The installer prefab holds the library with its serialized resource database.
            var libraryObject = new GameObject("LibraryAffinityLeaningLevel");
            var library = libraryObject.AddComponent<LibraryAffinityLeaningLevel>();
            Set(library, "m_ResourceDatabase", m_database);
            // Set as HeldSystem so Install places the library under the installer, as the prefab
            // does.
            m_fixture.HeldSystem = libraryObject;

            GameInstaller installer = m_fixture.Install<AffinityDataInstaller>("{ \"LibraryAffinityLeaningLevel\": [\"ResourceGroupCsvDatabase\"] }");
            // One frame is enough for the library to load and the install to reach Loaded.
            InstallerFixture.RunFrames(1);

            Assert.Equal(InstallerState.Loaded, installer.State);
            // The installer uses the held component rather than creating a new one.
            Assert.Same(library, installer.Systems.Get<LibraryAffinityLeaningLevel>());
            // Sorted, since load order is not asserted; tcore_other is absent because of the type
            // filter.
            Assert.Equal(new[] { "tcore_admiring", "tcore_hateful" }, library.GetLibraryElementKeys().OrderBy(k => k));

            AffinityLeaningLevelDefinition hateful = library.GetLibraryElement("tcore_hateful");
            Assert.Equal(-10, hateful.m_LeaningMin);
            Assert.Equal(-5, hateful.m_LeaningMax);
            Assert.Equal(0.25f, hateful.RelationshipTagChances["enemy"]);
            Assert.Equal(10, library.GetLibraryElement("tcore_admiring").m_LeaningMax);
        }
    }

    // A profile is saved as JSON text and read back when the game starts.
    public class ProfileSaveTests : IDisposable
    {
        /// <summary>
        /// A subclass only to reach the static instance and clear it, so the next test's Init
        /// starts with no manager.
        /// </summary>
        private sealed class DlcReset : DLCManager { public static void Clear() => s_Instance = null; }

        private readonly GameObject m_dlcObject = new GameObject("DLCManager");

        public ProfileSaveTests()
        {
            // PlatformMgr.Initialize creates the DLC manager before anything else; profiles read owned DLC from it.
            m_dlcObject.AddComponent<DLCManager>().Init();
        }

        public void Dispose()
        {
            Object.DestroyImmediate(m_dlcObject);
            // Runs after the object is destroyed so no later test finds this manager through the
            // static.
            DlcReset.Clear();
        }

        [Fact]
        public void ProfileSurvivesASaveAndLoadThroughJsonText()
        {
            var profile = new ProfileInstance(42u);
            profile.ChangeName("Tessa");
            profile.ViewWeaponKit("kit_axe");
            profile.ViewHeroPalette("palette_red");
            profile.OnIntroCinematicViewed();

            // Through a string and back, so only what the JSON text holds survives.
            string saved = profile.ToJson().ToString();
            ProfileInstance loaded = ProfileInstance.FromJson(JToken.Parse(saved));

            Assert.Equal(42u, loaded.ProfileGuid);
            Assert.Equal("Tessa", loaded.GetName());
            Assert.True(loaded.ViewedWeaponKit("kit_axe"));
            Assert.True(loaded.ViewedHeroPalette("palette_red"));
            // Asserted true although this test never views it.
            Assert.True(loaded.ViewedActorPath("wanderer"));
            Assert.True(loaded.ViewedIntroCinematic);
            Assert.False(loaded.ViewedOutroCinematic);
        }

        private sealed class SavedNode { public int m_id; public List<SavedNode> m_children = new List<SavedNode>(); }

        // A list whose elements hold a list of the same type is written element by element, each in its own place.
        [Fact]
        public void ANestedListOfTheSameTypeKeepsTheOuterElements()
        {
            // Node 1 holds children 2 and 4; node 3 has none.
            var nodes = new List<SavedNode> { new SavedNode { m_id = 1 }, new SavedNode { m_id = 3 } };
            nodes[0].m_children.Add(new SavedNode { m_id = 2 });
            nodes[0].m_children.Add(new SavedNode { m_id = 4 });

            JToken saved = Assets.Code.Utils.Serialization.JsonSerializationUtils.ToJson(nodes);

            // The top level must still read 1 then 3: writing node 1's children must not take the
            // outer elements' places.
            Assert.Equal(new[] { 1, 3 }, saved.Select(node => (int)node["m_id"]));
        }
    }

    // Device options live in PlayerPrefs: the start writes their defaults, OptionsDeviceBhv reads and saves them.
    public class DeviceOptionsTests : IDisposable
    {
        /// <summary>
        /// Every option saved per device; computed once, when the class is first used.
        /// </summary>
        private static readonly OptionsValue[] s_deviceOptions =
            CustomEnum<OptionsValue>.GetInstances().Where(o => o.m_saveType == OptionsValue.OptionSaveType.DEVICE).ToArray();

        /// <summary>
        /// Each key's earlier value, or null when it was absent, so Dispose can put PlayerPrefs
        /// back as it found them.
        /// </summary>
        private readonly Dictionary<string, float?> m_before = new Dictionary<string, float?>();
        private readonly InstallerFixture m_fixture = new InstallerFixture();

        public DeviceOptionsTests()
        {
            foreach (OptionsValue option in s_deviceOptions)
            {
                string key = option.GetName();
                m_before[key] = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetFloat(key) : (float?)null;
                // Deleted so the test starts from the values the start writes, not from an earlier
                // run's.
                PlayerPrefs.DeleteKey(key);
            }
        }

        public void Dispose()
        {
            m_fixture.Dispose();
            foreach (var pair in m_before)
            {
                if (pair.Value.HasValue) PlayerPrefs.SetFloat(pair.Key, pair.Value.Value);
                else PlayerPrefs.DeleteKey(pair.Key);
            }
            // Writes the restored values out, not only into memory.
            PlayerPrefs.Save();
        }

        // Options are saved through the platform layer, which exists only once the game got past the licence check.
        [Fact]
        public void SavedOptionIsStoredAndReachesItsListeners()
        {
            using var platform = new SteamBehindLicenceCheck();
            var options = m_fixture.Install<OptionsInstaller>("{ \"OptionsDeviceBhv\": [\"EventManager\"] }").Systems.Get<OptionsDeviceBhv>();
            var heard = new List<float>();
            // Registered before the save, so the listener is expected to hear exactly one change.
            options.AddFloatChangedListener(OptionsValue.SFX_VOLUME, heard.Add);

            options.SaveFloatPref(OptionsValue.SFX_VOLUME, 0.5f);

            Assert.Equal(0.5f, options.GetFloatPref(OptionsValue.SFX_VOLUME));
            // The PlayerPrefs key is the option's name.
            Assert.Equal(0.5f, PlayerPrefs.GetFloat(OptionsValue.SFX_VOLUME.GetName()));
            Assert.Equal(new[] { 0.5f }, heard);
        }
    }

    // English text comes from the source files under StreamingAssets/Localization/Sources.
    public class LocalizationTests : IDisposable
    {
        private readonly string m_file = Path.Combine(LocalizationUtil.ENGLISH_SOURCE_PATH, "tcore_test_strings.txt");
        /// <summary>
        /// Same pattern as the data tests: only a folder this test created is deleted.
        /// </summary>
        private readonly bool m_createdFolder = !Directory.Exists(LocalizationUtil.ENGLISH_SOURCE_PATH);

        public LocalizationTests()
        {
            Directory.CreateDirectory(LocalizationUtil.ENGLISH_SOURCE_PATH);
            // Holds a comment, a key=value line, a value with its own =, a line without a
            // separator, a repeated key and a key with a +ru suffix.
            File.WriteAllLines(m_file, new[]
            {
                "# menu",
                "tcore_menu_play=Play",
                "tcore_greeting=Hello ${name}, 1+1=2",
                "this line has no separator",
                "tcore_menu_play=Start",
                "tcore_coins+ru=монеты",
            });
        }

        public void Dispose()
        {
            // Only when a test created the singleton.
            Localization.Instance?.TeardownSingleton();
            File.Delete(m_file);
            if (m_createdFolder) Directory.Delete(LocalizationUtil.ENGLISH_SOURCE_PATH, recursive: true);
        }

        [Fact]
        public void EnglishLookupReadsTheSourceFilesAndSubstitutes()
        {
            Localization localization = Localization.Create();
            Assert.True(localization.SetLanguage(LanguageDefinition.CreateISO(SystemLanguage.English)));

            ILocalizationData english = LanguageDefinition.CreateISO(SystemLanguage.English).LoadTranslation();
            // A repeated key keeps both values in file order, and a missing key gives null.
            Assert.Equal(new[] { "Play", "Start" }, english.GetLocalizedStrings("tcore_menu_play"));
            Assert.Null(english.GetLocalizedStrings("tcore_missing"));

            string greeting = english.GetLocalizedStrings("tcore_greeting").Single();
            // The line is split at the first =, so 1+1=2 survives, and ${name} is replaced by the
            // given value.
            Assert.Equal("Hello Tessa, 1+1=2", localization.GetSubstitutedText(greeting, "${name}", "Tessa"));
        }

        [Fact]
        public void AKeyTokenAfterAnUnsubstitutedDollarTokenIsLookedUpAndTheDollarTokenStays()
        {
            using var platform = new SteamBehindLicenceCheck();
            using var systems = new SystemsUnderTest();
            InputSystemStart.StartInput(systems); // a key's lookup asks for the active input device
            Localization localization = Localization.Create();
            Assert.True(localization.SetLanguage(LanguageDefinition.CreateISO(SystemLanguage.English)));

            // #{tcore_greeting} is replaced by the key's text, while ${who} and the greeting's
            // ${name} stay because no value is given for them.
            Assert.Equal("${who} says Hello ${name}, 1+1=2", localization.GetSubstitutedText("${who} says #{tcore_greeting}"));
        }

        [Fact]
        public void ARussianQuantityEndingIn2To4TakesTheFewVariantButTeensDoNot()
        {
            using var platform = new SteamBehindLicenceCheck();
            using var systems = new SystemsUnderTest();
            InputSystemStart.StartInput(systems); // a key's lookup asks for the active input device
            Localization localization = Localization.Create();
            Assert.True(localization.SetLanguage(LanguageDefinition.CreateISO(SystemLanguage.English)));

            // 22 ends in 2 and is not a teen, so the +ru key written above is chosen.
            Assert.Equal("tcore_coins+ru", LocalizationUtil.GetRussianPluralizationVariant("tcore_coins", 22));
            // 12 is a teen, so the base key is kept.
            Assert.Equal("tcore_coins", LocalizationUtil.GetRussianPluralizationVariant("tcore_coins", 12));
        }

        [Fact]
        public void ThePoFilesLastEntryIsKeptWithoutABlankLineAfterIt()
        {
            // A unique name in the temp folder, so parallel or repeated runs do not share a file.
            string path = Path.Combine(Path.GetTempPath(), "tcore_" + Guid.NewGuid().ToString("N") + ".po");
            // No blank line follows the last entry.
            File.WriteAllLines(path, new[]
            {
                "msgctxt \"tcore_menu_play\"", "msgid \"Play\"", "msgstr \"Jouer\"", "",
                "msgctxt \"tcore_menu_quit\"", "msgid \"Quit\"", "msgstr \"Quitter\"",
            });
            try
            {
                PoFile po = PoFile.Load(path);
                Assert.Equal(new[] { "Jouer", "Quitter" }, po.Data.Select(data => data.msgstr));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ThePotFilesEntryWithoutAContextIsDroppedAndTheNextEntriesKeepTheirIds()
        {
            string path = Path.Combine(Path.GetTempPath(), "tcore_" + Guid.NewGuid().ToString("N") + ".pot");
            // The first entry has no msgctxt, so it has no key to be stored under.
            File.WriteAllLines(path, new[]
            {
                "#. no context", "msgid \"Orphan\"", "msgstr \"\"", "",
                "msgctxt \"tcore_menu_play\"", "msgid \"Play\"", "msgstr \"\"", "",
                "msgctxt \"tcore_menu_quit\"", "msgid \"Quit\"", "msgstr \"\"",
            });
            try
            {
                PotFile pot = PotFile.Load(path);
                Assert.Equal(new[] { "tcore_menu_play=Play", "tcore_menu_quit=Quit" }, pot.Data.Select(data => data.msgctxt + "=" + data.msgid));
                // The dropped entry's comment is not carried over to the first kept entry.
                Assert.Empty(pot.Data[0].comments);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// A field pointing at a collider on the same object, to see where the copy points it.
    /// </summary>
    public class ColliderHolder : MonoBehaviour
    {
        public BoxCollider m_Box;
    }

    // ComponentUtils and ReflectionUtils: copying components between hierarchies, fields by path.
    public class UtilsTests
    {
        [Fact]
        public void ACopiedComponentFieldPointsAtTheTargetsComponent()
        {
            // Two hierarchies with the same child name, so the copy can match Body to Body.
            var fromBody = new GameObject("Body");
            fromBody.transform.SetParent(new GameObject("From").transform);
            var toBody = new GameObject("Body");
            toBody.transform.SetParent(new GameObject("To").transform);
            fromBody.AddComponent<ColliderHolder>().m_Box = fromBody.AddComponent<BoxCollider>();
            BoxCollider toBox = toBody.AddComponent<BoxCollider>();

            ComponentUtils.CopyComponents(fromBody.transform, toBody.transform);

            // The copied field points at the target's own BoxCollider, not the source's.
            Assert.Same(toBox, toBody.GetComponent<ColliderHolder>().m_Box);
            // Destroying each root removes its child as well.
            Object.DestroyImmediate(fromBody.transform.root.gameObject);
            Object.DestroyImmediate(toBody.transform.root.gameObject);
        }

        private sealed class PathHolder { public List<int> m_values = new List<int> { 1, 2, 3 }; }

        [Fact]
        public void APathEndingInAListIndexGetsAndSetsTheElement()
        {
            var holder = new PathHolder();
            // The path form a serialized property uses for list elements: index 1 is set to 20 and
            // index 2 is read back as 3.
            holder.SetMemberByName("m_values.Array.data[1]", 20);
            Assert.Equal(new[] { 1, 20, 3 }, holder.m_values);
            Assert.Equal(3, holder.GetMemberByName("m_values.Array.data[2]"));
        }
    }
}
