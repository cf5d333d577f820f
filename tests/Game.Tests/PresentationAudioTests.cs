/*
 * Holds the shared test fixtures and the audio tests. SystemsUnderTest starts each component
 * through its own load sequencer and, in Dispose, stops them in reverse order. LogCapture keeps
 * non-Log messages. TempWorkingFolder gives each test an empty current directory.
 * PresentationAudioTests combines the three with the Steam platform layer: it writes bank text
 * files under that directory, saves full volumes, starts the options, bank and audio systems in
 * that order, and checks sample loading, volume changes, music switching and a tab click. Dispose
 * removes the saved volume keys and the FMOD runtime object as well as the fixtures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Assets.Code.Audio;
using Assets.Code.Audio.Banks;
using Assets.Code.Audio.Music;
using Assets.Code.Game;
using Assets.Code.Options;
using Assets.Code.UI;
using Assets.Code.UI.Options;
using FMOD.Studio;
using FMODUnity;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static UnityPlayer.StartAssets;

namespace Game.Tests.Presentation
{
    /// <summary>
    /// Starts systems the way an installer does: their [SystemStart] operations run through a load sequencer,
    /// and [SystemStop] through the same sequencer when the test ends.
    /// </summary>
    internal sealed class SystemsUnderTest : IDisposable
    {
        /// <summary>
        /// Each entry pairs a system's sequencer with its object, in start order. Dispose walks the
        /// list backwards, so the last system started is the first stopped.
        /// </summary>
        private readonly List<(LoadSequencer, GameObject)> m_started = new List<(LoadSequencer, GameObject)>();

        /// <param name="configure">Sets what the system's prefab would hold, before its start.</param>
        public T Start<T>(Action<T> configure = null) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            var system = go.AddComponent<T>();
            // configure runs before the sequencer registers the component's operations, so the
            // fields it sets are already in place when SystemStart runs.
            configure?.Invoke(system);
            var sequencer = new LoadSequencer();
            sequencer.RegisterOperations(system);
            bool started = false;
            // started stays false unless the finish callback fires with success, so a failed or
            // missing callback fails the assertion below.
            sequencer.RegisterFinishLoadCallback(success => started = success);
            // The entry is recorded before the start runs, so a system whose start fails still
            // gets its SystemStop and is destroyed in Dispose.
            m_started.Add((sequencer, go));
            Run(sequencer, "SystemStart");
            Assert.True(started, typeof(T).Name + " failed to start");
            return system;
        }

        private static void Run(LoadSequencer sequencer, string group)
        {
            sequencer.RunGroups(group);
            // Polls on the test thread for up to ten seconds, starting operations as their
            // blockers clear, with Sleep(1) between passes. A sequencer that stalls makes the loop
            // end at the deadline and then fails the assertion below, instead of hanging the test.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (sequencer.State != LoadSequencer.LoaderState.Finished && DateTime.UtcNow < deadline)
            {
                sequencer.StartAnyUnblockedOperations();
                Thread.Sleep(1);
            }
            Assert.Equal(LoadSequencer.LoaderState.Finished, sequencer.State);
        }

        public void Dispose()
        {
            // Reverse order: a system stops before the systems started ahead of it. Its GameObject
            // is destroyed only after its SystemStop group has finished.
            for (int i = m_started.Count - 1; i >= 0; i--)
            {
                Run(m_started[i].Item1, "SystemStop");
                UnityEngine.Object.DestroyImmediate(m_started[i].Item2);
            }
        }
    }

    /// <summary>Records the warnings and errors the game logs while a test runs.</summary>
    internal sealed class LogCapture : IDisposable
    {
        public readonly List<string> Lines = new List<string>();
        public LogCapture() { Application.logMessageReceived += OnLog; }
        /// <summary>
        /// Plain Log messages are dropped; warnings, errors, asserts and exceptions are kept. The
        /// lock makes adding a line and Contains mutually exclusive.
        /// </summary>
        private void OnLog(string text, string stack, LogType type) { if (type != LogType.Log) lock (Lines) Lines.Add(text); }
        /// <summary>
        /// Substring match, so a caller can look for the fixed start of a message without its full
        /// text.
        /// </summary>
        public bool Contains(string part) { lock (Lines) return Lines.Exists(l => l.Contains(part)); }
        public void Dispose() { Application.logMessageReceived -= OnLog; }
    }

    /// <summary>Runs a test in an empty working folder under the temp path: the engine's data and persistent folders live there.</summary>
    internal sealed class TempWorkingFolder : IDisposable
    {
        /// <summary>
        /// Captured by the field initializer before the constructor changes the directory, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string m_oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// A new GUID in "N" format (32 hex digits, no dashes) gives every instance its own folder
        /// under the temp path.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "tpres-" + Guid.NewGuid().ToString("N"));

        public TempWorkingFolder()
        {
            Directory.CreateDirectory(Root);
            Environment.CurrentDirectory = Root;
        }

        public void Dispose()
        {
            // The old directory is restored before the recursive delete, so the folder being
            // removed is no longer the process's current directory.
            Environment.CurrentDirectory = m_oldDirectory;
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The audio systems as the game installer wires them (options, banks, AudioMgr, music), on banks written as
    /// the FMOD stand-in reads them under a temporary streaming-assets folder.
    /// </summary>
    public sealed class PresentationAudioTests : IDisposable
    {
        private readonly SteamBehindLicenceCheck m_platform;
        private readonly TempWorkingFolder m_folder = new TempWorkingFolder();
        private readonly SystemsUnderTest m_systems = new SystemsUnderTest();
        private readonly LogCapture m_log = new LogCapture();

        /// <summary>
        /// These four preferences are set to full by StartAudio and deleted in Dispose, so no
        /// volume carries over into the next test.
        /// </summary>
        private static readonly OptionsValue[] VolumeOptions =
            { OptionsValue.MASTER_VOLUME, OptionsValue.MUSIC_VOLUME, OptionsValue.SFX_VOLUME, OptionsValue.VO_VOLUME };

        public PresentationAudioTests()
        {
            m_platform = new SteamBehindLicenceCheck();
            // The bank folder is built under the temp root, the folder TempWorkingFolder made
            // current. Each bank is a text file with one declared path per line.
            var banks = Path.Combine(m_folder.Root, "Data", "StreamingAssets", "Banks");
            Directory.CreateDirectory(banks);
            // master declares the bus, the Master, Music, SFX and VO VCAs used by the volume
            // tests, the tab click event and two snapshots.
            File.WriteAllText(Path.Combine(banks, "master.bank"),
                "bus:/\nvca:/Master\nvca:/Music\nvca:/SFX\nvca:/VO\nevent:/ui/tab_click length=300\nsnapshot:/game_mode_transition\nsnapshot:/mute_paused_buses\n");
            File.WriteAllText(Path.Combine(banks, "music.bank"),
                "event:/music/inn loop length=60000\nevent:/music/menu loop length=60000\n");
            // biome_swamp is the bank the startup test expects to be loaded without its sample
            // data.
            File.WriteAllText(Path.Combine(banks, "biome_swamp.bank"), "event:/biome/swamp_wind loop length=5000\n");
        }

        public void Dispose()
        {
            // Systems stop while the log capture is still subscribed, so warnings logged during
            // SystemStop are still recorded. The FMOD runtime object is found by name because it
            // is not one of the started systems. The platform and the folder come down last, in
            // reverse of their creation.
            m_systems.Dispose();
            m_log.Dispose();
            var fmod = GameObject.Find("FMOD.UnityIntegration.RuntimeManager");
            if (fmod != null) UnityEngine.Object.DestroyImmediate(fmod);
            foreach (var option in VolumeOptions) PlayerPrefs.DeleteKey(option.GetName());
            m_platform.Dispose();
            m_folder.Dispose();
        }

        /// <summary>Volumes start saved at full; the options save through the game's platform layer.</summary>
        private AudioMgr StartAudio()
        {
            // The volume preferences are written before OptionsDeviceBhv starts. Options, banks
            // and AudioMgr then start one after another, each through its own sequencer.
            foreach (var option in VolumeOptions) PlayerPrefs.SetFloat(option.GetName(), 1f);
            m_systems.Start<OptionsDeviceBhv>();
            m_systems.Start<AudioBankMgr>();
            return m_systems.Start<AudioMgr>();
        }

        private static LOADING_STATE SampleState(string bankName)
        {
            // The handle is checked as valid before its sample state is read, so a bank that is
            // not loaded fails with its name.
            Bank bank = RuntimeManager.GetLoadedBank_TalbeVik(bankName);
            Assert.True(bank.isValid(), bankName + " is not loaded");
            bank.getSampleLoadingState(out LOADING_STATE state);
            return state;
        }

        [Fact]
        public void StartupLoadsEveryBankButSampleDataOnlyForAlwaysLoadedBanks()
        {
            StartAudio();
            // One frame is run before any sample loading state is read.
            Player.RunFrame(0.02f);

            // master and music read LOADED and biome_swamp reads UNLOADED. SampleState asserts
            // that every bank is loaded, so only the sample data differs.
            Assert.Equal(LOADING_STATE.LOADED, SampleState("master"));
            Assert.Equal(LOADING_STATE.LOADED, SampleState("music"));
            Assert.Equal(LOADING_STATE.UNLOADED, SampleState("biome_swamp"));
        }

        // In range the VCA takes the volume; out of range it is refused, keeps the saved full volume and the change is reported as not made.
        [Theory]
        [InlineData(0.4f, true)]
        [InlineData(1.4f, false)]
        public void AMusicVolumeOptionChangeReachesItsVcaOnlyWhenInRange(float percent, bool accepted)
        {
            StartAudio();

            // The new value goes only through the options save, never straight to AudioMgr.
            OptionsDeviceBhv.Instance.SaveFloatPref(OptionsValue.MUSIC_VOLUME, percent);

            // For 0.4, accepted is true, so no "Couldn't set Music volume to 0.4" warning may
            // appear and the VCA must read 0.4. For 1.4, that warning must appear and the VCA must
            // still read 1, the full volume StartAudio saved.
            Assert.Equal(!accepted, m_log.Contains($"Couldn't set Music volume to {percent}"));
            // The Music VCA is found through the game's own path and GUID helpers, so a mismatch
            // between them and the bank fails the getVCAByID assertion.
            FMOD.GUID music = AudioVolumeUtils.GetVcaGuid(AudioVolumeUtils.GetVcaPath(AudioVolumeType.Music));
            Assert.Equal(FMOD.RESULT.OK, RuntimeManager.StudioSystem.getVCAByID(music, out VCA vca));
            vca.getVolume(out float volume);
            Assert.Equal(accepted ? percent : 1f, volume);
        }

        [Fact]
        public void MusicFollowsTheGameModeAndSwitchesTracks()
        {
            StartAudio();
            MusicMgrBhv music = m_systems.Start<MusicMgrBhv>();
            EventReference inn = AudioEventUtils.MakeEventReference("event:/music/inn");
            EventReference menu = AudioEventUtils.MakeEventReference("event:/music/menu");
            // The track references go into private fields by reflection before any game mode is
            // entered.
            Set(music, "m_innEventRef", inn);
            Set(music, "m_mainMenuEventRef", menu);

            // Entering the inn mode is expected to start the inn event by the next frame.
            music.OnGameModeEnterStart(GameModeType.INN, false);
            Player.RunFrame(0.02f);
            Assert.True(inn.IsEventPlaying());

            // Two frames run before the switch is checked. By then the inn event must have
            // stopped, the menu event must be playing, and the manager must report its current
            // event as playing.
            music.PlayMainMenuMusic();
            Player.RunFrame(0.02f);
            Player.RunFrame(0.02f);
            Assert.False(inn.IsEventPlaying());
            Assert.True(menu.IsEventPlaying());
            Assert.True(music.IsCurrentEventPlaying());
        }

        [Fact]
        public void ClickingATabButtonShowsOnlyItsPageAndPlaysTheTabClick()
        {
            StartAudio();
            EventReference tabClick = AudioEventUtils.MakeEventReference("event:/ui/tab_click");
            m_systems.Start<AudioPathsBhv>(paths =>
            {
                // m_inputPaths is private and its type is not named here. It is created by
                // reflection, with a nonpublic constructor allowed, and given the tab click
                // reference before AudioPathsBhv starts.
                FieldInfo inputPathsField = typeof(AudioPathsBhv).GetField("m_inputPaths", BindingFlags.Instance | BindingFlags.NonPublic);
                object inputPaths = Activator.CreateInstance(inputPathsField.FieldType, true);
                Set(inputPaths, "m_tabClickEventRef", tabClick);
                inputPathsField.SetValue(paths, inputPaths);
            });
            // An EventSystem has to exist so that EventSystem.current is set when the
            // PointerEventData below is built.
            var eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            var group = new GameObject("Tabs");
            // The private m_tabs list is created from its field type. Its element type is read
            // from the list's generic argument on each pass of the loop.
            var tabs = (IList)Activator.CreateInstance(typeof(TabGroupBhv).GetField("m_tabs", BindingFlags.Instance | BindingFlags.NonPublic).FieldType);
            var buttons = new List<GameObject>();
            var pages = new List<GameObject>();
            try
            {
                // Two tabs, each a Button with its own page. Everything is parented under the
                // group, so destroying the group in finally removes them all.
                for (int i = 0; i < 2; i++)
                {
                    var button = new GameObject("Tab" + i, typeof(RectTransform), typeof(Button));
                    var page = new GameObject("Page" + i);
                    button.transform.SetParent(group.transform);
                    page.transform.SetParent(group.transform);
                    object tab = Activator.CreateInstance(tabs.GetType().GetGenericArguments()[0], true);
                    Set(tab, "button", button.GetComponent<Button>());
                    Set(tab, "page", page);
                    tabs.Add(tab);
                    buttons.Add(button);
                    pages.Add(page);
                }
                // TabGroupBhv is added only after the tabs are built, and its list is set before
                // the first frame. After that frame, only the first page is shown.
                var tabGroup = group.AddComponent<TabGroupBhv>();
                Set(tabGroup, "m_tabs", tabs);
                Player.RunFrame(0.02f);
                Assert.True(pages[0].activeSelf);
                Assert.False(pages[1].activeSelf);

                // A left click is sent directly to the second button. One frame later, only the
                // second page may be active and the tab click event must be playing.
                var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
                ExecuteEvents.Execute(buttons[1], click, ExecuteEvents.pointerClickHandler);
                Player.RunFrame(0.02f);

                Assert.False(pages[0].activeSelf);
                Assert.True(pages[1].activeSelf);
                Assert.True(tabClick.IsEventPlaying());
            }
            finally
            {
                // Destroying the group removes the buttons and pages under it. The EventSystem is
                // a separate object and is destroyed on its own.
                UnityEngine.Object.DestroyImmediate(group);
                UnityEngine.Object.DestroyImmediate(eventSystem);
            }
        }
    }
}
