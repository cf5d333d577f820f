/*
 * Tests the game's input layer: a Unity input source over an action asset built in code,
 * InputSystemBhv started as the installer starts it, a replay recorder's header line, and a
 * recorded axis. Key presses are queued as keyboard state events and flushed with
 * InputSystem.Update, so they reach the listeners before the next assertion. Each test class
 * builds what it needs in its constructor and undoes it in Dispose, including the device-handling
 * option, which is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Math;
using Assets.Code.Options;
using Assets.Code.Platform;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static UnityPlayer.StartAssets;

namespace Game.Tests.Presentation
{
    /// <summary>
    /// Shared by the presentation tests here, including the screen stack tests, so each starts
    /// InputSystemBhv with the same prompt map and PlayerInput.
    /// </summary>
    internal static class InputSystemStart
    {
        /// <summary>
        /// InputSystemBhv started as the installer does in a player not started with -batchmode, with what the start's prefab
        /// holds (an empty prompt map, a PlayerInput over the start's input actions).
        /// </summary>
        public static InputSystemBhv StartInput(SystemsUnderTest systems) => systems.Start<InputSystemBhv>(input => FillInputSystem(input, input.gameObject));
    }

    /// <summary>
    /// The game's Unity input source over a PlayerInput: keyboard state events reach the game's action listeners
    /// as its maps and the device-handling option allow.
    /// </summary>
    public sealed class PresentationInputTests : IDisposable
    {
        private readonly SteamBehindLicenceCheck m_platform;
        private readonly GameObject m_player = new GameObject("PlayerInput");
        private readonly InputActionAsset m_asset = ScriptableObject.CreateInstance<InputActionAsset>();
        private readonly Keyboard m_keyboard = Keyboard.current;
        /// <summary>
        /// Read when the test instance is built, before any test changes it; Dispose writes it back
        /// because OptionsGame.Instance is shared by every test.
        /// </summary>
        private readonly InputDeviceHandlingType m_oldHandling = OptionsGame.Instance.InputDeviceHandlingType;
        /// <summary>
        /// Names of performed actions in the order heard; callbacks whose values are not performed
        /// are skipped, so a press and its release add one entry.
        /// </summary>
        private readonly List<string> m_heard = new List<string>();
        private readonly InputSource_Unity m_source;

        public PresentationInputTests()
        {
            m_platform = new SteamBehindLicenceCheck();
            // Two maps: the default one, and the driving one holding Horn; only the default map is
            // expected to start enabled.
            InputActionMap defaults = m_asset.AddActionMap(InputSystemBhv.MAP_DEFAULT);
            defaults.AddAction("PauseMenu", InputActionType.Button, "<Keyboard>/escape");
            defaults.AddAction("Confirm", InputActionType.Button, "<Keyboard>/enter");
            m_asset.AddActionMap(InputSystemBhv.MAP_DRIVING).AddAction("Horn", InputActionType.Button, "<Keyboard>/h");
            var playerInput = m_player.AddComponent<PlayerInput>();
            playerInput.actions = m_asset;
            m_source = new InputSource_Unity(playerInput);
            // All three actions share one listener that records the action's name.
            foreach (string action in new[] { "PauseMenu", "Confirm", "Horn" })
                m_source.AddListener(action, (name, values) => { if (values.m_performed) m_heard.Add(name); });
        }

        public void Dispose()
        {
            OptionsGame.Instance.InputDeviceHandlingType = m_oldHandling;
            m_asset.Disable();
            UnityEngine.Object.DestroyImmediate(m_player);
            UnityEngine.Object.DestroyImmediate(m_asset);
            m_platform.Dispose();
        }

        /// <summary>
        /// A full press: the key set to 1 and flushed, then back to 0 and flushed, so a Button
        /// action performs once per call.
        /// </summary>
        private void Press(Key key)
        {
            InputSystem.QueueDeltaStateEvent(m_keyboard[key], 1f);
            InputSystem.Update();
            InputSystem.QueueDeltaStateEvent(m_keyboard[key], 0f);
            InputSystem.Update();
        }

        [Fact]
        public void OnlyTheDefaultMapsStartEnabledAndEnablingAMapLetsItsActionsThrough()
        {
            // Enter belongs to the default map and is heard; H belongs to the driving map, not yet
            // enabled, so it is not.
            Press(Key.Enter);
            Press(Key.H);
            Assert.Equal(new[] { "Confirm" }, m_heard);

            // The driving map is enabled by name, so a second H press is appended after Confirm.
            m_source.SetInputActionMapEnabled(InputSystemBhv.MAP_DRIVING, true);
            Press(Key.H);
            Assert.Equal(new[] { "Confirm", "Horn" }, m_heard);
        }

        [Fact]
        public void AGamepadOnlyOptionDropsKeyboardActionsButThePauseMenu()
        {
            // With GAMEPAD_ONLY, the keyboard's Enter is dropped but Escape still performs
            // PauseMenu.
            OptionsGame.Instance.InputDeviceHandlingType = InputDeviceHandlingType.GAMEPAD_ONLY;

            Press(Key.Enter);
            Press(Key.Escape);

            Assert.Equal(new[] { "PauseMenu" }, m_heard);
        }
    }

    /// <summary>InputSystemBhv as the installer starts it (not in batch mode: the Unity input source).</summary>
    public sealed class PresentationInputSystemTests : IDisposable
    {
        private readonly SteamBehindLicenceCheck m_platform;
        private readonly SystemsUnderTest m_systems = new SystemsUnderTest();

        public PresentationInputSystemTests() { m_platform = new SteamBehindLicenceCheck(); }

        public void Dispose()
        {
            // The started systems are disposed before the platform object.
            m_systems.Dispose();
            m_platform.Dispose();
        }

        [Fact]
        public void FocusStartsUnfocusedOnThePlatformsDeviceAndFollowsFocusEvents()
        {
            InputSystemBhv input = InputSystemStart.StartInput(m_systems);
            // Right after the start, Focus is NO_FOCUS and the active device is the one the
            // platform prefers.
            Assert.Equal(InputSystemBhv.InputFocus.NO_FOCUS, input.Focus);
            Assert.Equal(PlatformMgr.Instance.PreferredInputDeviceType, input.ActiveInputDevice);

            // Triggering the focus-changed event moves Focus to the event's value.
            Assets.Code.UI.Events.EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.DRIVING);
            Assert.Equal(InputSystemBhv.InputFocus.DRIVING, input.Focus);
        }

        [Fact]
        public void ARebindingSavedToTheProfileFolderIsRestoredByLoading()
        {
            using var folder = new TempWorkingFolder();
            InputSystemBhv input = InputSystemStart.StartInput(m_systems);
            InputAction submit = input.GetComponent<PlayerInput>().actions.FindAction("Submit");

            // Loading from the fresh folder leaves Submit's first binding on Enter.
            input.LoadBindingsFromJson(folder.Root);
            Assert.Equal("<Keyboard>/enter", submit.bindings[0].effectivePath);

            // The Space override is saved and then removed in memory, so only the load that
            // follows can bring Space back.
            submit.ApplyBindingOverride(0, "<Keyboard>/space");
            input.SaveBindingsToJson(folder.Root);
            submit.RemoveAllBindingOverrides();
            input.LoadBindingsFromJson(folder.Root);

            Assert.True(File.Exists(Path.Combine(folder.Root, InputSystemBhv.GetSaveFilename())));
            Assert.Equal("<Keyboard>/space", submit.bindings[0].effectivePath);
        }

        [Fact]
        public void AReplayFileHoldsTheRandomStateFromWhenRecordingStarted()
        {
            using var folder = new TempWorkingFolder();
            // A stream seeded with 7 before the recorder starts; atStart is the whole random
            // container's state as JSON at that point.
            var stream = new RandomIdentifierDynamic("tinput_replay", true);
            RandomContainer.SetSeed(stream, 7);
            InputSystemStart.StartInput(m_systems);
            PlaybackRecorderBhv recorder = m_systems.Start<PlaybackRecorderBhv>();
            string atStart = RandomContainer.SaveToJson().ToString();

            // Recording opens its temp file, then a draw from the stream moves the random state
            // past atStart.
            recorder.OpenTempFileForWriting(Path.Combine(folder.Root, "inputs.tmp"));
            RandomContainer.Range(stream, 0, 1000);
            var output = new StringWriter();
            recorder.WriteReplayFile(output);

            // The replay's first line is the recording setup as JSON; its random state must match
            // atStart, not the state after the draw.
            var setup = JsonConvert.DeserializeObject<SerializedRecordingSetup>(new StringReader(output.ToString()).ReadLine());
            Assert.Equal(atStart, setup.randomStateJson);
        }
    }

    /// <summary>
    /// A recorded axis read back during replay: the value is the last entry that is due, never one ahead.
    /// </summary>
    public sealed class RecordedAxisTests
    {
        [Fact]
        public void TheAxisReadsOnlyEntriesThatAreDue()
        {
            // One entry due a second ago and one a thousand seconds ahead; before Update the value
            // is still 0.
            var axis = new AxisEntryContainer();
            axis.entries.Add(new BaseInputEntry<float>(Time.time - 1f, 2f));
            axis.entries.Add(new BaseInputEntry<float>(Time.time + 1000f, 5f));
            Assert.Equal(0f, axis.value);

            // Update takes the due entry's 2 and leaves the 5 that is not yet due.
            axis.Update();
            Assert.Equal(2f, axis.value);
        }
    }
}
