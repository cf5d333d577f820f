using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Data;
using Assets.Code.Data.Bhv;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Loading;
using Assets.Code.Management;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Transitions;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using Game.Tests.Core;
using Game.Tests.Presentation;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static UnityPlayer.StartAssets;
using Object = UnityEngine.Object;

namespace Game.Tests.Flow
{
    // A system as the game writes one: it hears each step of a mode change. Copies placed in a scene hear it too.
    public class FlowListener : MonoBehaviour, IGameModeEnterStart, IGameModeEnterComplete, IGameModeExitStart, IGameModeExitComplete
    {
        public static readonly List<string> Log = new List<string>();
        private string Who => transform.parent == null ? gameObject.scene.name : "system";

        public void OnGameModeEnterStart(GameModeType mode, bool isLoad) => Log.Add($"{Who} enter start {mode.GetName()}");
        public void OnGameModeEnterComplete(GameModeType mode, bool isLoad) => Log.Add($"{Who} enter complete {mode.GetName()}");
        public void OnGameModeExitStart(GameModeType mode) => Log.Add($"{Who} exit start {mode.GetName()}");
        public void OnGameModeExitComplete(GameModeType mode) => Log.Add($"{Who} exit complete {mode.GetName()}");
    }

    // A scene's object that counts the scene manager's scenes-loaded calls.
    public class ScenesLoadedCounter : MonoBehaviour, IScenesLoadedStart
    {
        public static int Calls;
        public void OnScenesLoadedStart() => Calls++;
    }

    // The game's installer with the systems a mode change calls on, in place of the whole game's.
    public class FlowInstaller : GameInstaller
    {
        public override void SetupSystemResolvers()
        {
            m_systems.RegisterSingleton<EventManager>();
            m_systems.RegisterSingleton<GameModeMgr>();
            SetupMonoBehaviourSystemResolver<MonoBehaviourRunner>();
            SetupMonoBehaviourSystemResolver<TalbeVikSceneManagerBhv>();
            SetupMonoBehaviourSystemResolver<ScreenFaderBhv>();
            SetupMonoBehaviourSystemResolver<InputSystemBhv>();
            SetupMonoBehaviourSystemResolver<CommonUiBhv>();
            SetupMonoBehaviourSystemResolver<FlowListener>();
        }
    }

    /// <summary>
    /// GameModeMgr.SetMode as the game runs it: the installer's systems and the loaded scenes are told of the exit
    /// and the enter, and a mode whose scene is loaded on demand gets it through Addressables and the scene manager.
    /// </summary>
    public sealed class FlowTests : IDisposable
    {
        private const string Dependencies =
            "{ \"GameModeMgr\": [\"EventManager\", \"MonoBehaviourRunner\", \"TalbeVikSceneManagerBhv\", \"ScreenFaderBhv\", \"InputSystemBhv\"]," +
            "  \"CommonUiBhv\": [\"EventManager\", \"InputSystemBhv\"] }";

        private const string StartScene = "flow_start";
        private const string Arena = "combat_arena_flow";

        private readonly InstallerFixture m_fixture = new InstallerFixture();
        private readonly SceneCategorizationData m_categories = ScriptableObject.CreateInstance<SceneCategorizationData>();
        private readonly SceneDependancyData m_sceneDependencies = ScriptableObject.CreateInstance<SceneDependancyData>();
        private readonly GameObject m_prefabObjects = new GameObject("flow prefab systems");
        private readonly GameModeMgr m_modes;
        private readonly GameObject m_combatSystems = new GameObject("flow combat systems");
        private readonly SteamBehindLicenceCheck m_platform;

        public FlowTests()
        {
            FlowListener.Log.Clear();
            // The game always runs with a first scene open (the scene manager names it as the starting scene). The
            // engine keeps its last scene, so an empty one may stay open after the test; it is opened once only.
            if (SceneManager.sceneCount == 0)
            {
                Player.RegisterScene(StartScene, () => { });
                Player.LoadSceneNow(StartScene, LoadSceneMode.Additive);
            }
            foreach (string scene in new[] { GameModeType.HERO_SELECT.m_sceneName, GameModeType.INN.m_sceneName })
            {
                Player.RegisterScene(scene, () => new GameObject("listener in " + scene).AddComponent<FlowListener>());
                StandInCatalog.RegisterScene(scene);
            }
            m_platform = new SteamBehindLicenceCheck();

            // What the game's prefab holds for the systems with serialized fields.
            var director = new GameObject("director").AddComponent<PlayableDirector>();
            var throbber = new GameObject("throbber").AddComponent<PlayableDirector>();
            throbber.gameObject.SetActive(false);
            director.transform.SetParent(m_prefabObjects.transform);
            throbber.transform.SetParent(m_prefabObjects.transform);
            var fader = m_prefabObjects.AddComponent<ScreenFaderBhv>();
            Set(fader, "m_playableDirector", director);
            Set(fader, "m_throbber", throbber);
            Set(fader, "m_fadeTransitions", new SceneTransitionDefinition());

            var scenes = m_prefabObjects.AddComponent<TalbeVikSceneManagerBhv>();
            scenes.m_categoryData = m_categories;
            scenes.m_dependencyData = m_sceneDependencies;
            Set(m_sceneDependencies, "m_data", new List<SceneDependancyData.SceneDependency>());

            FillInputSystem(m_prefabObjects.AddComponent<InputSystemBhv>(), m_prefabObjects);

            m_fixture.HeldSystem = m_prefabObjects;
            FlowInstaller installer = m_fixture.Install<FlowInstaller>(Dependencies);
            for (int i = 0; i < 60 && installer.State == InstallerState.Loading; i++) Player.RunFrame(1f / 60f);
            Assert.Equal(InstallerState.Loaded, installer.State);
            m_modes = installer.Systems.Get<GameModeMgr>(createIfMissing: false);
            RunUntilSettled();
            FlowListener.Log.Clear();
        }

        public void Dispose()
        {
            foreach (string scene in new[] { GameModeType.HERO_SELECT.m_sceneName, GameModeType.INN.m_sceneName, CombatScenarioData.SCENE_NAME_COMBAT, Arena, "flow_b" })
            {
                if (SceneManager.GetSceneByName(scene).isLoaded) SceneManager.UnloadSceneAsync(scene);
            }
            InstallerFixture.RunFrames(2);
            foreach (ISingletonTeardown system in m_combatSystems.GetComponents<ISingletonTeardown>()) system.TeardownSingleton();
            Object.DestroyImmediate(m_combatSystems);
            m_fixture.Dispose();
            if (m_prefabObjects != null) Object.DestroyImmediate(m_prefabObjects);
            Object.DestroyImmediate(m_categories);
            Object.DestroyImmediate(m_sceneDependencies);
            m_platform.Dispose();
            StandInCatalog.Clear();
            FlowListener.Log.Clear();
        }

        private void RunUntilSettled()
        {
            for (int i = 0; i < 200 && (GameModeMgr.IsLoadingGameMode || m_modes.IsChangingState()); i++)
            {
                Player.RunFrame(1f / 60f);
            }
            Assert.False(m_modes.IsChangingState(), "the mode change never finished");
        }

        // The systems a combat scenario's load reads as a run holds them (the run with its manager, the torch level groups
        // and the actor spawner), with the combat scene open; the scenario's battle names its torch level group.
        private CombatScenarioData CombatScenario()
        {
            foreach (string scene in new[] { CombatScenarioData.SCENE_NAME_COMBAT, Arena, "flow_b" })
            {
                Player.RegisterScene(scene, () => { });
                StandInCatalog.RegisterScene(scene);
            }
            TalbeVikSceneManagerBhv.LoadSceneAdditively(CombatScenarioData.SCENE_NAME_COMBAT);
            InstallerFixture.RunFrames(10);
            Set(m_combatSystems.AddComponent<RunBhv>(), "m_RunManager", new RunManager());
            m_combatSystems.AddComponent<ActorCreateGameObjectBhv>();
            Type torchLevels = typeof(RunBhv).Assembly.GetType("Assets.Code.Torch.LibraryTorchLevelGroup");
            torchLevels.GetMethod("PreInit").Invoke(m_combatSystems.AddComponent(torchLevels), null);
            Assert.True(SingletonMonoBehaviour<RunBhv>.HasInstance(true) && SingletonMonoBehaviour<ActorCreateGameObjectBhv>.HasInstance(true));
            return new CombatScenarioData(new[] { new BattleConfigurationDefinition("fight", "m_TorchOverride,torch\n") }, 0, null, Arena, new uint[0], CombatSource.DEBUG);
        }

        private void SetModeAndWait(GameModeType mode)
        {
            m_modes.SetMode(mode, transitionOverride: SceneTransition.SKIP, showTransitionThrobberOverride: false);
            RunUntilSettled();
        }

        [Fact]
        public void SetModeExitsTheOldModeLoadsTheNewModesSceneAndEntersIt()
        {
            SetModeAndWait(GameModeType.HERO_SELECT);

            Assert.Equal(GameModeType.HERO_SELECT, GameModeMgr.CurrentMode);
            Assert.Equal(GameModeType.HERO_SELECT.m_sceneName, SceneManager.GetActiveScene().name);
            Assert.Equal(new[]
            {
                "system enter start HERO_SELECT", "hero_select enter start HERO_SELECT",
                "system enter complete HERO_SELECT", "hero_select enter complete HERO_SELECT",
            }, FlowListener.Log);

            FlowListener.Log.Clear();
            SetModeAndWait(GameModeType.INN);

            Assert.Equal(GameModeType.INN, GameModeMgr.CurrentMode);
            Assert.Equal(GameModeType.HERO_SELECT, m_modes.GetPreviousMode());
            Assert.False(SceneManager.GetSceneByName(GameModeType.HERO_SELECT.m_sceneName).isLoaded);
            Assert.True(SceneManager.GetSceneByName(GameModeType.INN.m_sceneName).isLoaded);
            Assert.Equal(new[]
            {
                "system exit start HERO_SELECT", "hero_select exit start HERO_SELECT",
                "system exit complete HERO_SELECT", "hero_select exit complete HERO_SELECT",
            }, FlowListener.Log.Take(4));
            // The outgoing scene may still be unloading when INN is entered (see the report); only the new mode's
            // receivers are checked here.
            Assert.Equal(new[]
            {
                "system enter start INN", "inn enter start INN",
                "system enter complete INN", "inn enter complete INN",
            }, FlowListener.Log.Skip(4).Where(line => !line.StartsWith("hero_select")));
        }

        // HERO_SELECT cannot transition to itself, DRIVING can: asking again for the current mode is ignored or
        // runs a full exit and enter.
        [Theory]
        [InlineData("HERO_SELECT", new string[0])]
        [InlineData("DRIVING", new[] { "system exit start DRIVING", "system exit complete DRIVING", "system enter start DRIVING", "system enter complete DRIVING" })]
        public void SetModeToTheCurrentModeRunsOnlyForModesThatMayTransitionToThemselves(string modeName, string[] heard)
        {
            GameModeType mode = GameModeType.Cast(modeName);
            SetModeAndWait(mode);
            FlowListener.Log.Clear();

            SetModeAndWait(mode);

            Assert.Equal(mode, GameModeMgr.CurrentMode);
            Assert.Equal(heard, FlowListener.Log.Where(line => line.StartsWith("system")));
        }

        // A second SetMode made while a change is still running waits for it: the first mode is fully entered
        // before it is exited for the second.
        [Fact]
        public void SetModeDuringAChangeWaitsForItToFinish()
        {
            m_modes.SetMode(GameModeType.HERO_SELECT, transitionOverride: SceneTransition.SKIP, showTransitionThrobberOverride: false);
            SetModeAndWait(GameModeType.INN);

            Assert.Equal(GameModeType.INN, GameModeMgr.CurrentMode);
            Assert.Equal(GameModeType.HERO_SELECT, m_modes.GetPreviousMode());
            Assert.Equal(new[]
            {
                "system enter start HERO_SELECT", "system enter complete HERO_SELECT",
                "system exit start HERO_SELECT", "system exit complete HERO_SELECT",
                "system enter start INN", "system enter complete INN",
            }, FlowListener.Log.Where(line => line.StartsWith("system")));
        }

        // A scene's reset of shared values set for HERO_SELECT: leaving INN keeps the value, leaving HERO_SELECT resets it.
        [Fact]
        public void SharedValuesAreResetOnlyAsAModeInTheResetsMaskIsLeft()
        {
            var parameter = ScriptableObject.CreateInstance<ScriptableBoolParameter>();
            parameter.name = "flow_reset_value";
            var reset = new GameObject("reset").AddComponent<ResetScriptableValuesOnGameModeChangeBhv>();
            Set(reset, "m_ActiveOnModeTypeMask", GameModeType.HERO_SELECT.m_flag);
            Set(reset, "m_ScriptableValues", new ScriptableParameterBase[] { parameter });
            var kept = new List<bool>();

            SetModeAndWait(GameModeType.INN);
            parameter.value = true;
            SetModeAndWait(GameModeType.HERO_SELECT);
            kept.Add(parameter.value);
            SetModeAndWait(GameModeType.INN);
            kept.Add(parameter.value);
            Object.DestroyImmediate(reset.gameObject);
            Object.DestroyImmediate(parameter);

            Assert.Equal(new[] { true, false }, kept);
        }

        // A second SetMode made while a change is running: a scene open through both changes hears the whole of each, and
        // the first mode's scene hears that mode's exit.
        [Fact]
        public void SetModeDuringAChangeTellsTheOpenScenesOfBothChanges()
        {
            Player.RegisterScene("flow_c", () => new GameObject("listener in flow_c").AddComponent<FlowListener>());
            StandInCatalog.RegisterScene("flow_c");
            TalbeVikSceneManagerBhv.LoadSceneAdditively("flow_c");
            InstallerFixture.RunFrames(10);
            RunUntilSettled();
            FlowListener.Log.Clear();

            m_modes.SetMode(GameModeType.HERO_SELECT, transitionOverride: SceneTransition.SKIP, showTransitionThrobberOverride: false);
            SetModeAndWait(GameModeType.INN);
            TalbeVikSceneManagerBhv.UnloadAdditiveSceneByForce("flow_c");
            RunUntilSettled();

            Assert.Equal(new[]
            {
                "flow_c enter start HERO_SELECT", "flow_c enter complete HERO_SELECT",
                "hero_select exit start HERO_SELECT", "flow_c exit start HERO_SELECT",
                "hero_select exit complete HERO_SELECT", "flow_c exit complete HERO_SELECT",
                "flow_c enter start INN", "flow_c enter complete INN",
            }, FlowListener.Log.Where(line => line.StartsWith("flow_c") || line.StartsWith("hero_select exit")));
        }

        // Two scenes requested in one frame load as one batch: its scenes are told once that they loaded.
        [Fact]
        public void ScenesLoadedTogetherAreToldOnceThatTheyLoaded()
        {
            ScenesLoadedCounter.Calls = 0;
            Player.RegisterScene("flow_a", () => new GameObject("counter").AddComponent<ScenesLoadedCounter>());
            Player.RegisterScene("flow_b", () => { });
            StandInCatalog.RegisterScene("flow_a");
            StandInCatalog.RegisterScene("flow_b");

            TalbeVikSceneManagerBhv.LoadSceneAdditively("flow_a");
            TalbeVikSceneManagerBhv.LoadSceneAdditively("flow_b");
            InstallerFixture.RunFrames(10);
            TalbeVikSceneManagerBhv.UnloadAdditiveSceneByForce("flow_a");
            TalbeVikSceneManagerBhv.UnloadAdditiveSceneByForce("flow_b");
            RunUntilSettled();

            Assert.Equal(1, ScenesLoadedCounter.Calls);
        }

        // A scene loaded with an offset moves with it: its body that physics moves is left moving under physics.
        [Fact]
        public void ASceneLoadedWithAnOffsetLeavesItsBodiesUnderPhysics()
        {
            Rigidbody body = null;
            Player.RegisterScene("flow_d", () => body = new GameObject("body").AddComponent<Rigidbody>());
            StandInCatalog.RegisterScene("flow_d");

            TalbeVikSceneManagerBhv.LoadSceneAdditively("flow_d", null, null, new Vector3(5f, 0f, 0f));
            InstallerFixture.RunFrames(10);
            TalbeVikSceneManagerBhv.UnloadAdditiveSceneByForce("flow_d");
            RunUntilSettled();

            Assert.Equal(5f, body.transform.position.x);
            Assert.False(body.isKinematic);
        }

        // A scene loaded through its asset reference by two sources: the first source's release keeps its handle.
        [Fact]
        public void AnAddressableSceneKeepsItsHandleWhileAnotherSourceHoldsIt()
        {
            Player.RegisterScene("flow_e", () => { });
            StandInCatalog.RegisterScene("flow_e");
            var scene = new AssetReference("flow_e");
            var first = new GameObject("first");
            var second = new GameObject("second");

            TalbeVikSceneManagerBhv.LoadSceneAdditively(scene, "flow_e", first);
            TalbeVikSceneManagerBhv.LoadSceneAdditively(scene, "flow_e", second);
            InstallerFixture.RunFrames(10);
            TalbeVikSceneManagerBhv.UnloadAdditiveScene("flow_e", first);
            bool kept = scene.OperationHandle.IsValid();
            TalbeVikSceneManagerBhv.UnloadAdditiveScene("flow_e", second);
            RunUntilSettled();
            Object.DestroyImmediate(first);
            Object.DestroyImmediate(second);

            Assert.True(kept);
        }

        // A scene loaded through its asset reference and unloaded with its category loads again through it: it is told so.
        [Fact]
        public void AnAddressableSceneUnloadedWithItsCategoryLoadsAgain()
        {
            ScenesLoadedCounter.Calls = 0;
            Player.RegisterScene("flow_f", () => new GameObject("counter").AddComponent<ScenesLoadedCounter>());
            StandInCatalog.RegisterScene("flow_f");
            Set(m_categories, "m_sceneToCategoryMap", new Dictionary<string, SceneCategories> { { "flow_f", SceneCategories.Combat } });
            var scene = new AssetReference("flow_f");

            TalbeVikSceneManagerBhv.LoadSceneAdditively(scene, "flow_f");
            InstallerFixture.RunFrames(10);
            TalbeVikSceneManagerBhv.UnloadSceneCategory(SceneCategories.Combat);
            InstallerFixture.RunFrames(10);
            TalbeVikSceneManagerBhv.LoadSceneAdditively(scene, "flow_f");
            InstallerFixture.RunFrames(10);
            TalbeVikSceneManagerBhv.UnloadAdditiveSceneByForce("flow_f");
            RunUntilSettled();

            Assert.Equal(2, ScenesLoadedCounter.Calls);
        }

        // The combat scene open, a combat scenario starts loading its arena in the frame another scene was asked for: the
        // scenario has loaded once its arena has, though the other scene loaded first.
        [Fact]
        public void ACombatScenarioHasLoadedOnceItsArenaHasThoughAnotherSceneLoadedFirst()
        {
            CombatScenarioData scenario = CombatScenario();

            TalbeVikSceneManagerBhv.LoadSceneAdditively("flow_b");
            scenario.Load(m_combatSystems);
            InstallerFixture.RunFrames(10);

            Assert.True(SceneManager.GetSceneByName(Arena).isLoaded);
            Assert.False(scenario.IsLoading);
        }

        // A scenario set for a battle whose load has not started yet is cleared: it has unloaded, since its arena was never loaded.
        [Fact]
        public void ACombatScenarioWhoseArenaNeverLoadedHasUnloadedAtOnce()
        {
            CombatScenarioData scenario = CombatScenario();

            scenario.Unload();

            Assert.True(scenario.IsUnloaded);
        }
    }
}
