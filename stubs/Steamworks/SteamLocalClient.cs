// Stand-in for Steamworks (Steamworks.NET): the local side of the stand-in. No Steam client runs here unless
// a host or test says so; then the user id is made on this machine and stats are kept in a local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Steamworks
{
    public static class SteamLocalClient
    {
        /// <summary>Whether a Steam client counts as running; only a test's own call sets it. Without it
        /// SteamAPI.Init fails.</summary>
        public static bool IsRunning { get; set; }

        /// <summary>Whether Steam started the game (and so owns its licence check); only a test's own call sets it.</summary>
        public static bool StartedBySteam { get; set; }

        /// <summary>Folder of the local stats file; by default the engine's persistent data path.</summary>
        public static string DataPath { get; set; }

        internal static bool Initialized;
        internal static uint AppId;
        internal static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        internal static readonly HashSet<string> UnstoredUnlocks = new HashSet<string>();
        internal static string GamepadText;
        internal static bool GamepadTextShowing;
        internal static SteamAPIWarningMessageHook_t WarningHook;

        internal static CSteamID LocalUserId()
        {
            // An individual account id in the public universe, made from this machine's and user's names.
            ulong h = 14695981039346656037UL;
            foreach (char c in Environment.MachineName + "/" + Environment.UserName) { h ^= c; h *= 1099511628211UL; }
            return new CSteamID(0x0110000100000000UL | (uint)(h ^ (h >> 32)));
        }

        internal static uint ResolveAppId()
        {
            if (AppId != 0) return AppId;
            if (uint.TryParse(Environment.GetEnvironmentVariable("SteamAppId"), out uint fromEnv)) return AppId = fromEnv;
            string file = Path.Combine(Directory.GetCurrentDirectory(), "steam_appid.txt");
            if (File.Exists(file) && uint.TryParse(File.ReadAllText(file).Trim(), out uint id)) AppId = id;
            return AppId;
        }

        static string StatsFile()
        {
            string dir = DataPath ?? UnityEngine.Application.persistentDataPath;
            return Path.Combine(dir, "SteamLocal", ResolveAppId() + "_" + LocalUserId().m_SteamID + ".stats");
        }

        internal static void Load()
        {
            Achievements.Clear();
            string file = StatsFile();
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.LastIndexOf('=');
                if (line.StartsWith("achievement:") && eq > 12) Achievements[line.Substring(12, eq - 12)] = line.Substring(eq + 1) == "1";
            }
        }

        internal static void Save()
        {
            string file = StatsFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var sb = new StringBuilder();
            foreach (var pair in Achievements) sb.Append("achievement:").Append(pair.Key).Append('=').Append(pair.Value ? "1" : "0").Append('\n');
            File.WriteAllText(file, sb.ToString());
        }
    }
}
