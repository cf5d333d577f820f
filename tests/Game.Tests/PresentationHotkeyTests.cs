using System;
using System.Collections;
using System.Reflection;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Management;
using Assets.Code.Presentation;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Game.Tests.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Presentation
{
    // The game's installer with the systems the report hotkey goes through, in place of the whole game's.
    public class HotkeyInstaller : GameInstaller
    {
        public override void SetupSystemResolvers()
        {
            m_systems.RegisterSingleton<EventManager>();
            SetupMonoBehaviourSystemResolver<MonoBehaviourRunner>();
            SetupMonoBehaviourSystemResolver<InputSystemBhv>();
            SetupMonoBehaviourSystemResolver<ScreenStackBhv>();
            SetupMonoBehaviourSystemResolver<GameSpeedMgr>();
            SetupMonoBehaviourSystemResolver<CommonUiBhv>();
            SetupMonoBehaviourSystemResolver<DebugMgr>();
            SetupMonoBehaviourSystemResolver<UserReportingHotkeyBhv>();
        }
    }

    /// <summary>DebugMgr's key handling on the stand-in keyboard, with the systems installed as the game installs them.</summary>
    public sealed class PresentationHotkeyTests : IDisposable
    {
        private const string Dependencies =
            "{ \"CommonUiBhv\": [\"EventManager\", \"InputSystemBhv\", \"ScreenStackBhv\"], \"UserReportingHotkeyBhv\": [\"DebugMgr\", \"CommonUiBhv\"] }";
        private const float Frame = 1f / 60f;

        private readonly InstallerFixture m_fixture = new InstallerFixture();
        private readonly ButtonPromptMap m_prompts = ScriptableObject.CreateInstance<ButtonPromptMap>();
        private readonly InputActionAsset m_actions = ScriptableObject.CreateInstance<InputActionAsset>();
        private readonly GameObject m_prefabObjects = new GameObject("hotkey prefab systems");
        private readonly GameObject m_layerPrefab = Player.CreatePrefab("Layer", go => { go.AddComponent<RectTransform>(); go.AddComponent<Canvas>(); });
        private readonly GameObject m_reportPrefab;
        private readonly Keyboard m_keyboard = Keyboard.current;
        private readonly GameObject m_eventSystem = new GameObject("EventSystem", typeof(EventSystem));
        private readonly HotkeyInstaller m_installer;
        private readonly SteamBehindLicenceCheck m_platform;

        public PresentationHotkeyTests()
        {
            m_platform = new SteamBehindLicenceCheck();
            // What the game's prefabs hold: the report screen with its form, the stack's layers, the input's maps and icons.
            m_reportPrefab = Player.CreatePrefab("UserReport", go =>
            {
                go.AddComponent<RectTransform>();
                var form = new GameObject("Form", typeof(RectTransform)).AddComponent<UserReportScreenWidgetBhv>();
                form.transform.SetParent(go.transform);
                go.AddComponent<UserReportingUiBhv>().UserReportForm = form;
            });
            var stack = m_prefabObjects.AddComponent<ScreenStackBhv>();
            var blur = new GameObject("Blur");
            blur.transform.SetParent(m_prefabObjects.transform);
            var pool = new GameObject("Pool");
            pool.transform.SetParent(m_prefabObjects.transform);
            Set(stack, "m_LayerPrefab", m_layerPrefab);
            Set(stack, "m_LayerOrderOverrides", new ScreenStackBhv.LayerOrderOverride[0]);
            Set(stack, "m_BlurCanvas", blur.AddComponent<Canvas>());
            Set(stack, "m_UIPoolParent", pool.transform);
            Set(m_prefabObjects.AddComponent<CommonUiBhv>(), "m_userReportingPrefab", m_reportPrefab);
            foreach (string icons in new[] { "m_switchIconMap", "m_xboxControllerIconMap", "m_playstationControllerIconMap", "m_switchPCControllerIconMap" })
                Set(m_prompts, icons, new ButtonPromptMap.InputIconEntry[0]);
            m_actions.AddActionMap(InputSystemBhv.MAP_DEFAULT).AddAction("PauseMenu", InputActionType.Button, "<Keyboard>/escape");
            var playerInput = m_prefabObjects.AddComponent<PlayerInput>();
            playerInput.actions = m_actions;
            var input = m_prefabObjects.AddComponent<InputSystemBhv>();
            Set(input, "m_iconMap", m_prompts);
            Set(input, "m_unityInput", playerInput);
            Set(input, "m_defaultInputActions", m_actions);

            m_fixture.HeldSystem = m_prefabObjects;
            m_installer = m_fixture.Install<HotkeyInstaller>(Dependencies);
            for (int i = 0; i < 60 && m_installer.State == InstallerState.Loading; i++) Player.RunFrame(Frame);
            Assert.Equal(InstallerState.Loaded, m_installer.State);
        }

        public void Dispose()
        {
            InputSystem.QueueDeltaStateEvent(m_keyboard[UnityEngine.InputSystem.Key.Space], 0f);
            InputSystem.Update();
            m_fixture.Dispose();
            Object.DestroyImmediate(m_eventSystem);
            Object.DestroyImmediate(m_prefabObjects);
            Object.DestroyImmediate(m_reportPrefab);
            Object.DestroyImmediate(m_layerPrefab);
            Object.DestroyImmediate(m_prompts);
            Object.DestroyImmediate(m_actions);
            m_platform.Dispose();
            Time.timeScale = 1f;
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        private void Key(Key key, bool down, int frames = 1)
        {
            InputSystem.QueueDeltaStateEvent(m_keyboard[key], down ? 1f : 0f);
            InstallerFixture.RunFrames(frames);
        }

        private static IEnumerator CountSteps(int[] steps, int length)
        {
            for (steps[0] = 1; steps[0] < length; steps[0]++) yield return null;
        }

        [Fact]
        public void F8OpensTheUserReportScreenAndABoundKeyStepsOncePerPressAndAgainWhileHeld()
        {
            ScreenStackBhv stack = ScreenStackBhv.Instance;
            Assert.False(stack.ContainsPrefab(m_reportPrefab));

            Key(UnityEngine.InputSystem.Key.F8, true);
            Key(UnityEngine.InputSystem.Key.F8, false);

            Assert.True(stack.ContainsPrefab(m_reportPrefab));
            Assert.True(stack.GetLayerActive(ScreenStackBhv.Layer.Pause));
            UserReportingUiBhv screen = stack.GetLayerScreen<UserReportingUiBhv>(ScreenStackBhv.Layer.Pause, 0);
            Assert.NotNull(screen.CurrentUserReport);
            Assert.Equal(0f, Time.timeScale); // the hotkey's push pauses the game

            var steps = new int[1];
            DebugMgr.Instance.IterateOnKeyPressed(CountSteps(steps, 4), UnityEngine.InputSystem.Key.Space);
            InstallerFixture.RunFrames(2);
            Assert.Equal(0, steps[0]);

            Key(UnityEngine.InputSystem.Key.Space, true);
            Key(UnityEngine.InputSystem.Key.Space, false);
            Key(UnityEngine.InputSystem.Key.Space, true);
            Assert.Equal(2, steps[0]);
            // Held: nothing more before REPEAT_TIME (0.5 s of real time, the game being paused), then a step each time it passes.
            InstallerFixture.RunFrames(29);
            Assert.Equal(2, steps[0]);
            InstallerFixture.RunFrames(2);
            Assert.Equal(3, steps[0]);
            InstallerFixture.RunFrames(31);
            Assert.Equal(4, steps[0]);
        }
    }
}
