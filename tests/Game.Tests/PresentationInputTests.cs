using System;
using System.Collections.Generic;
using System.IO;
using Assets.Code.Inputs;
using System.Reflection;
using Assets.Code.Options;
using Assets.Code.Platform;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests.Presentation
{
    internal static class InputSystemStart
    {
        /// <summary>
        /// InputSystemBhv started as the installer does in a player not started with -batchmode, with an empty prompt map and a
        /// PlayerInput (by default on the system's object, over an empty action asset) as its prefab holds them.
        /// </summary>
        public static InputSystemBhv StartInput(SystemsUnderTest systems, ButtonPromptMap prompts, PlayerInput unityInput = null)
        {
            foreach (string icons in new[] { "m_switchIconMap", "m_xboxControllerIconMap", "m_playstationControllerIconMap", "m_switchPCControllerIconMap" })
                typeof(ButtonPromptMap).GetField(icons, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prompts, new ButtonPromptMap.InputIconEntry[0]);
            return systems.Start<InputSystemBhv>(input =>
            {
                unityInput ??= input.gameObject.AddComponent<PlayerInput>();
                unityInput.actions ??= ScriptableObject.CreateInstance<InputActionAsset>();
                typeof(InputSystemBhv).GetField("m_iconMap", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(input, prompts);
                typeof(InputSystemBhv).GetField("m_unityInput", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(input, unityInput);
                typeof(InputSystemBhv).GetField("m_defaultInputActions", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(input, unityInput.actions);
            });
        }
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
        private readonly InputDeviceHandlingType m_oldHandling = OptionsGame.Instance.InputDeviceHandlingType;
        private readonly List<string> m_heard = new List<string>();
        private readonly InputSource_Unity m_source;

        public PresentationInputTests()
        {
            m_platform = new SteamBehindLicenceCheck();
            InputActionMap defaults = m_asset.AddActionMap(InputSystemBhv.MAP_DEFAULT);
            defaults.AddAction("PauseMenu", InputActionType.Button, "<Keyboard>/escape");
            defaults.AddAction("Confirm", InputActionType.Button, "<Keyboard>/enter");
            m_asset.AddActionMap(InputSystemBhv.MAP_DRIVING).AddAction("Horn", InputActionType.Button, "<Keyboard>/h");
            var playerInput = m_player.AddComponent<PlayerInput>();
            playerInput.actions = m_asset;
            m_source = new InputSource_Unity(playerInput);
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
            Press(Key.Enter);
            Press(Key.H);
            Assert.Equal(new[] { "Confirm" }, m_heard);

            m_source.SetInputActionMapEnabled(InputSystemBhv.MAP_DRIVING, true);
            Press(Key.H);
            Assert.Equal(new[] { "Confirm", "Horn" }, m_heard);
        }

        [Fact]
        public void AGamepadOnlyOptionDropsKeyboardActionsButThePauseMenu()
        {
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
        private readonly ButtonPromptMap m_prompts = ScriptableObject.CreateInstance<ButtonPromptMap>();

        public PresentationInputSystemTests() { m_platform = new SteamBehindLicenceCheck(); }

        public void Dispose()
        {
            m_systems.Dispose();
            UnityEngine.Object.DestroyImmediate(m_prompts);
            m_platform.Dispose();
        }

        [Fact]
        public void FocusStartsUnfocusedOnThePlatformsDeviceAndFollowsFocusEvents()
        {
            InputSystemBhv input = InputSystemStart.StartInput(m_systems, m_prompts);
            Assert.Equal(InputSystemBhv.InputFocus.NO_FOCUS, input.Focus);
            Assert.Equal(PlatformMgr.Instance.PreferredInputDeviceType, input.ActiveInputDevice);

            Assets.Code.UI.Events.EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.DRIVING);
            Assert.Equal(InputSystemBhv.InputFocus.DRIVING, input.Focus);
        }

        [Fact]
        public void ARebindingSavedToTheProfileFolderIsRestoredByLoading()
        {
            using var folder = new TempWorkingFolder();
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            InputAction confirm = asset.AddActionMap(InputSystemBhv.MAP_UI).AddAction("Confirm", InputActionType.Button, "<Keyboard>/enter");
            var player = new GameObject("PlayerInput");
            try
            {
                var playerInput = player.AddComponent<PlayerInput>();
                playerInput.actions = asset;
                InputSystemBhv input = InputSystemStart.StartInput(m_systems, m_prompts, playerInput);

                input.LoadBindingsFromJson(folder.Root);
                Assert.Equal("<Keyboard>/enter", confirm.bindings[0].effectivePath);

                confirm.ApplyBindingOverride(0, "<Keyboard>/space");
                input.SaveBindingsToJson(folder.Root);
                confirm.RemoveAllBindingOverrides();
                input.LoadBindingsFromJson(folder.Root);

                Assert.True(File.Exists(Path.Combine(folder.Root, InputSystemBhv.GetSaveFilename())));
                Assert.Equal("<Keyboard>/space", confirm.bindings[0].effectivePath);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(player);
                UnityEngine.Object.DestroyImmediate(asset);
            }
        }
    }
}
