// Stand-in for UnityEngine (CoreModule): the running player: folders under the working directory (its log file among them), platform, quit, log events.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer, Switch }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
        Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
        Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi, Unknown
    }
    public enum ThreadPriority { Low, BelowNormal, Normal, High }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        static string Dir(string path) { Directory.CreateDirectory(path); return path.Replace('\\', '/'); }
        static string Root => Environment.CurrentDirectory;
        /// <summary>
        /// Under the working directory here; Unity uses the data folder beside the player
        /// executable.
        /// </summary>
        public static string dataPath => Path.Combine(Root, "Data").Replace('\\', '/');
        public static string streamingAssetsPath => Path.Combine(Root, "Data", "StreamingAssets").Replace('\\', '/');
        /// <summary>
        /// Made if missing under the working directory here; Unity uses a per-user folder named
        /// after company and product.
        /// </summary>
        public static string persistentDataPath => Dir(Path.Combine(Root, "PersistentData"));
        public static string temporaryCachePath => Dir(Path.Combine(Root, "Temp"));
        public static string consoleLogPath => persistentDataPath + "/Player.log";

        public static bool isPlaying => true;
        public static bool IsPlaying(Object obj) => true;
        public static bool isEditor => false;
        public static bool isBatchMode => Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Name.StartsWith("zh")) return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (c.TwoLetterISOLanguageName == "iv" || c.TwoLetterISOLanguageName == "") return SystemLanguage.English;
                string n = c.TwoLetterISOLanguageName == "nb" || c.TwoLetterISOLanguageName == "nn" ? "Norwegian" : new CultureInfo(c.TwoLetterISOLanguageName).EnglishName;
                return Enum.TryParse(n, out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }
        static System.Reflection.Assembly Main => System.Reflection.Assembly.GetEntryAssembly();
        /// <summary>
        /// From the entry assembly here, "0.0.0" without one; Unity gives the version set in Player
        /// Settings.
        /// </summary>
        public static string version => Main?.GetName().Version?.ToString(3) ?? "0.0.0";

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            ExitCode = exitCode;
            StandIn.Loop.Quit();
        }
        internal static int ExitCode;
        internal static void RaiseQuitting() { quitting?.Invoke(); }
        internal static void RaiseLog(string msg, string stack, LogType type)
        {
            logMessageReceived?.Invoke(msg, stack, type);
        }
        /// <summary>
        /// Only logs here; Unity opens the URL.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }
}
