// What the engine loads from the game's prefabs and scenes, which are not here: the GameInstaller prefab's references,
// the system prefabs the installer asks for by address, and the Loading and main_menu scenes, each holding only what
// the game's code reads from it (blank placeholders for art and scene objects, data assets in their plainest form).
// Files the game reads from disk ship under Data/StreamingAssets.
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Bark;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Inputs;
using Assets.Code.Resource;
using Assets.Code.Rules;
using Assets.Code.Tutorial;
using Assets.Code.UI;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Transitions;
using Assets.Code.Video;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Assets.Code.Loading;
using Assets.Code.Rendering;
using Assets.Code.Subtitles;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using UnityEngine.StandIn;
using UnityEngine.Timeline;

namespace UnityPlayer
{
    internal static class StartAssets
    {
        private const string DependencyMapFile = "SystemStartDependencies.json";

        // The GameInstaller prefab's own references: the start dependency map and the camera it turns on once loaded.
        internal static void FillGameInstaller(GameObject installer)
        {
            var map = new TextAsset(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, DependencyMapFile))) { name = "SystemStartDependencies" };
            StandInCatalog.Register(DependencyMapFile, map);
            GameInstaller gameInstaller = installer.GetComponent<GameInstaller>();
            Set(gameInstaller, "m_dependencyMap", map);
            GameObject camera = Child(installer, "Camera");
            camera.AddComponent<Camera>();
            camera.SetActive(false);
            Set(gameInstaller, "m_cameraObject", camera);
            RegisterSystems();
        }

        private static void RegisterSystems()
        {
            System<SubtitlesMgr>((s, go) => Set(s, "m_playableDirector", Director(go)));
            System<CinematicSubtitlesMgr>((s, go) => Set(s, "m_playableDirector", Director(go)));
            System<RenderingManager>((s, go) => Set(s, "supportedScreenResolutions", Resolutions((1280, 720), (1920, 1080), (2560, 1440))));
            System<ActorCreateGameObjectBhv>((s, go) => Set(s, "m_ActorPrefab", Player.CreatePrefab("Actor", actor => actor.AddComponent<ActorBhv>())));
            System<TalbeVikSceneManagerBhv>((s, go) =>
            {
                s.m_categoryData = ScriptableObject.CreateInstance<SceneCategorizationData>();
                s.m_dependencyData = ScriptableObject.CreateInstance<SceneDependancyData>();
                Set(s.m_dependencyData, "m_data", new List<SceneDependancyData.SceneDependency>());
            });
            System<DragCanvasUiBhv>((s, go) =>
            {
                var element = Child(go, "DragElement").AddComponent<DragCanvasElementBhv>();
                Set(element, "m_dragImage", element.gameObject.AddComponent<Image>());
                Set(s, "m_dragCanvasElementBhv", element);
            });
            System<TooltipCanvasUiBhv>((s, go) =>
            {
                foreach (string container in new[] { "m_tooltipContainer", "m_skillTooltipContainer", "m_upgradeSkillTooltipContainer", "m_rewardLinkedTooltipContainer" })
                {
                    Transform holder = Child(go, container.Substring(2)).transform;
                    Set(s, container, new TooltipCanvasUiBhv.TooltipContainer { m_pool = Pool(holder.gameObject, "Tooltip"), m_containerTransform = holder });
                }
            });
            System<ScreenStackBhv>((s, go) =>
            {
                go.AddComponent<Canvas>();
                Set(s, "m_LayerPrefab", Player.CreatePrefab("Layer", layer => layer.AddComponent<Canvas>()));
                Set(s, "m_LayerOrderOverrides", new ScreenStackBhv.LayerOrderOverride[0]);
                Set(s, "m_BlurCanvas", Child(go, "Blur").AddComponent<Canvas>());
                Set(s, "m_UIPoolParent", Child(go, "UIPool").transform);
            });
            System<ScreenFaderBhv>((s, go) =>
            {
                Set(s, "m_playableDirector", Director(go));
                PlayableDirector throbber = Director(go);
                throbber.gameObject.SetActive(false);
                Set(s, "m_throbber", throbber);
                foreach (string field in new[] { "m_throbberIdle", "m_throbberOpen", "m_throbberClose" }) Set(s, field, Timeline(field.Substring(2)));
                foreach (string field in new[] { "m_fadeTransitions", "m_leftToRightTransitions", "m_rightToLeftTransitions", "m_topToBottomTransitions", "m_bottomToTopTransitions" })
                    Set(s, field, new SceneTransitionDefinition { m_toBlack = Timeline(field.Substring(2) + "ToBlack"), m_fromBlack = Timeline(field.Substring(2) + "FromBlack") });
            });
            System<AudioPathsBhv>((s, go) => Groups(s));
            System<RulesManager>((s, go) => Set(s, "m_ResourceDatabase", TextDatabase("Rules")));
            System<ReplayDisplayBhv>((s, go) => go.AddComponent<TextMeshProUGUI>());
            System<BarkSpawnerSingleton>((s, go) => Set(s, "m_Prefab", Player.CreatePrefab("Bark", bark => { bark.SetActive(false); bark.AddComponent<BarkInstanceBhv>(); }).GetComponent<BarkInstanceBhv>()));
            System<TutorialMgr>((s, go) =>
            {
                Set(s, "m_tutorialToastPool", Pool(Child(go, "ToastPool"), "Toast"));
                Set(s, "m_backupToastContainer", Child(go, "Toasts").transform);
            });
            System<WaitForVideoCompletionBhv>((s, go) =>
            {
                GameObject camera = Child(go, "VideoCamera");
                camera.AddComponent<Camera>();
                Set(go.GetComponent<VideoPlayerControllerBhv>(), "m_Camera", camera.GetComponent<Camera>());
            });
            System<InputSystemBhv>((s, go) =>
            {
                var prompts = ScriptableObject.CreateInstance<ButtonPromptMap>();
                foreach (string icons in new[] { "m_switchIconMap", "m_xboxControllerIconMap", "m_playstationControllerIconMap", "m_switchPCControllerIconMap" })
                    Set(prompts, icons, new ButtonPromptMap.InputIconEntry[0]);
                Set(s, "m_iconMap", prompts);
                InputActionAsset actions = InputActions();
                var player = go.AddComponent<PlayerInput>();
                player.actions = actions;
                Set(s, "m_unityInput", player);
                Set(s, "m_defaultInputActions", actions);
            });
            foreach (Type library in typeof(GameInstaller).Assembly.GetTypes())
            {
                if (library.Name.StartsWith("Library") && !library.IsAbstract && !library.ContainsGenericParameters && typeof(MonoBehaviour).IsAssignableFrom(library) && DatabaseField(library) != null)
                    System(library, (s, go) => DatabaseField(library).SetValue(s, TextDatabase(library.Name.Substring("Library".Length))));
            }
        }

        // A system prefab under the address the installer loads it from (MonoBehaviourInstaller.CreateMonoBehaviourSystem).
        private static void System<T>(Action<T, GameObject> fill) where T : MonoBehaviour => System(typeof(T), (s, go) => fill((T)s, go));

        private static void System(Type type, Action<Component, GameObject> fill)
        {
            GameObject prefab = Player.CreatePrefab(type.Name, go => fill(go.AddComponent(type), go));
            StandInCatalog.Register($"AddressableResources/Systems/{type.Name}.prefab", prefab);
        }

        // A library's text database: the data files named <anything>.<filter>.csv in the game's text folders.
        private static ResourceDatabaseText TextDatabase(string filter)
        {
            var database = ScriptableObject.CreateInstance<ResourceDatabaseText>();
            database.m_FileTypeFilters = new List<string> { filter };
            database.m_FileExtension = "csv";
            return database;
        }

        private static FieldInfo DatabaseField(Type library)
        {
            for (Type t = library; t != null; t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.FieldType == typeof(ResourceDatabaseText)) return field;
            return null;
        }

        // The groups of serialized values a component holds, each as the engine creates it from the prefab.
        private static void Groups(Component component)
        {
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (field.FieldType.IsClass && field.FieldType.IsSerializable && field.GetValue(component) == null)
                    field.SetValue(component, Activator.CreateInstance(field.FieldType, true));
        }

        // A pool whose template is a blank object.
        private static GameObjectPoolBhv Pool(GameObject holder, string template)
        {
            var pool = holder.AddComponent<GameObjectPoolBhv>();
            pool.prefab = Player.CreatePrefab(template, null);
            return pool;
        }

        // The maps the input system enables by default and the UI map, with the actions the game looks up by name.
        private static InputActionAsset InputActions()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            foreach (string map in new[] { InputSystemBhv.MAP_DEFAULT, InputSystemBhv.MAP_UI, InputSystemBhv.MAP_DEBUG })
                asset.AddActionMap(map);
            return asset;
        }

        private static TimelineAsset Timeline(string name)
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.name = name;
            return timeline;
        }

        private static ScreenResolutions Resolutions(params (int width, int height)[] sizes)
        {
            var resolutions = ScriptableObject.CreateInstance<ScreenResolutions>();
            resolutions.screenResolutions = new List<ScreenResolution>();
            foreach (var (width, height) in sizes)
            {
                var resolution = ScriptableObject.CreateInstance<ScreenResolution>();
                resolution.width = width;
                resolution.height = height;
                resolutions.screenResolutions.Add(resolution);
            }
            return resolutions;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static PlayableDirector Director(GameObject parent)
        {
            var director = Child(parent, "Director").AddComponent<PlayableDirector>();
            director.playableAsset = Timeline("Empty");
            return director;
        }

        // What the engine's loading does with a serialized field.
        internal static void Set(object target, string name, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) { field.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
