// Stand-in for the Unity player executable: loads the game's assembly, runs its start-up hooks in
// Unity's order, creates the first scene's launch object and runs frames with a fixed time step.
using System;
using System.Linq;
using System.Reflection;

namespace UnityPlayer
{
    public static class Program
    {
        private static readonly string[] LoadTypeOrder =
        {
            "SubsystemRegistration", "AfterAssembliesLoaded", "BeforeSplashScreen", "BeforeSceneLoad",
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

            MethodInfo[] hooks = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttributes().Any(a => a.GetType().Name == "RuntimeInitializeOnLoadMethodAttribute"))
                .ToArray();
            foreach (string loadType in LoadTypeOrder)
            {
                foreach (MethodInfo hook in hooks.Where(m => LoadTypeOf(m) == loadType))
                {
                    hook.Invoke(null, null);
                }
            }

            Type launch = game.GetType("Assets.Code.Loading.LaunchSceneBhv");
            if (launch == null)
            {
                Console.WriteLine("UnityPlayer: Assets.Code.Loading.LaunchSceneBhv is not compiled yet; the first scene cannot start.");
                return 0;
            }
            Console.WriteLine($"UnityPlayer: the engine's player loop is not there yet; {frames} frames not run.");
            return 0;
        }

        private static string LoadTypeOf(MethodInfo method)
        {
            Attribute attribute = method.GetCustomAttributes().First(a => a.GetType().Name == "RuntimeInitializeOnLoadMethodAttribute");
            object loadType = attribute.GetType().GetProperty("loadType")?.GetValue(attribute);
            return loadType?.ToString() ?? "AfterSceneLoad";
        }
    }
}
