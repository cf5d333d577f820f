// Stand-in for the Unity player executable: loads the game's assembly, runs its [RuntimeInitializeOnLoadMethod]
// hooks in Unity's order, loads the first scene (what the game's launch and splash scenes hold, as its code shows
// them), and runs frames with a fixed time step until Application.Quit or the given frame count.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")] // tests fill fields and build the input system's prefab as the start does (StartAssets)

namespace UnityPlayer
{
    public static class Program
    {
        private const float FrameTime = 1f / 60f;
        private const string LaunchScene = "rh_launch";
        private const string SplashScene = "rh_splash_launch";
        private const string GameInstallerKey = "GameInstaller";

        private static readonly RuntimeInitializeLoadType[] BeforeFirstScene =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
        };

        public static int Main(string[] args)
        {
            int frames = 600;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
            }

            Assembly game = Assembly.Load("Assembly-CSharp");
            Console.WriteLine($"UnityPlayer: loaded {game.GetName().Name}, {game.GetTypes().Length} types");
            StandInCatalog.RegisterTextFiles(Application.dataPath + "/AddressableResources", "Data/"); // the game's Assets/Data/AddressableResources/X, loaded by the address Data/X
            RegisterScenes(game);

            // Only static methods declared in the game assembly are searched here, while Unity
            // also runs these hooks from the other script assemblies it loads.
            MethodInfo[] hooks = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                .ToArray();
            foreach (RuntimeInitializeLoadType loadType in BeforeFirstScene)
            {
                RunHooks(hooks, loadType);
                if (Player.QuitRequested) return Quit(0);
            }

            Player.LoadSceneNow(LaunchScene);
            RunHooks(hooks, RuntimeInitializeLoadType.AfterSceneLoad);

            int frame = 0;
            // Unity's player has no frame limit; this loop also stops after the frame count, 600
            // unless --frames gives another, and then returns 0.
            while (!Player.QuitRequested && frame < frames)
            {
                Player.RunFrame(FrameTime);
                frame++;
            }
            if (Player.QuitRequested) return Quit(frame);
            Console.WriteLine($"UnityPlayer: ran {frame} frames");
            return 0;
        }

        private static int Quit(int frames)
        {
            Console.WriteLine($"UnityPlayer: Application.Quit after {frames} frames, exit code {Player.ExitCode}");
            return Player.ExitCode;
        }

        private static void RunHooks(MethodInfo[] hooks, RuntimeInitializeLoadType loadType)
        {
            foreach (MethodInfo hook in hooks.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == loadType))
            {
                try
                {
                    hook.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }

        // The launch scene holds the object that loads the splash scene; the splash scene holds the boot driver, which
        // instantiates the GameInstaller prefab, and the UI event system.
        private static void RegisterScenes(Assembly game)
        {
            Player.RegisterScene(LaunchScene, () => AddGameComponent(new GameObject("Launch"), game, "Assets.Code.Loading.LaunchSceneBhv"));

            GameObject installer = Player.CreatePrefab(GameInstallerKey, go =>
            {
                go.SetActive(false);
                AddGameComponent(go, game, "GameInstaller");
                StartAssets.FillGameInstaller(go);
            });
            StandInCatalog.Register("Assets/Prefabs/GameInstaller.prefab", installer, GameInstallerKey);

            StartAssets.RegisterScenes();
            StandInCatalog.RegisterScene(SplashScene);
            Player.RegisterScene(SplashScene, () =>
            {
                GameObject events = new GameObject("ui_events");
                events.AddComponent<EventSystem>();
                events.AddComponent<StandaloneInputModule>();

                Component loading = AddGameComponent(new GameObject("Loading"), game, "Assets.Code.Loading.LoadingSceneBhv");
                if (loading == null) return;
                StartAssets.Set(loading, "nextScene", "main_menu");
                StartAssets.Set(loading, "m_gameInstallerAsset", new AssetReferenceGameObject(GameInstallerKey));
                StartAssets.Set(loading, "m_loadingCamera", new GameObject("LoadingCamera").AddComponent<Camera>());
                foreach (string card in new[] { "m_FECard1", "m_FECard2" })
                {
                    GameObject cardObject = new GameObject(card.Substring(2));
                    cardObject.AddComponent<CanvasRenderer>();
                    cardObject.SetActive(false);
                    StartAssets.Set(loading, card + "GameObject", cardObject);
                    StartAssets.Set(loading, card + "Image", cardObject.AddComponent<RawImage>());
                }
            });
        }

        private static Component AddGameComponent(GameObject go, Assembly game, string typeName)
        {
            Type type = game.GetType(typeName);
            if (type == null)
            {
                Console.WriteLine($"UnityPlayer: {typeName} is not compiled yet; {go.name} is left without it.");
                return null;
            }
            return go.AddComponent(type);
        }
    }
}
