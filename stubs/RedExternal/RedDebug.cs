// Stand-in for the maker's library RedExternal: tagged logging (RedDebug) with per-tag filters, printed through the engine's log and copied to a log source.
using System;
using System.Collections.Generic;
using System.IO;

namespace RedExternal
{
    // Where RedDebug copies the lines it prints.
    public interface IExternalLogSource
    {
        void Open();
        void Write(string line);
        void Close();
    }

    public class NullExternalLogSource : IExternalLogSource
    {
        public void Open() { }
        public void Write(string line) { }
        public void Close() { }
    }

    // Writes to <persistent data>/TalbeVikGameLogs/run_log_<n>.txt, where the game's user report reads the run logs; each
    // Open starts the next numbered file that does not exist yet.
    public class FileExternalLogSource : IExternalLogSource
    {
        private StreamWriter m_writer;
        private int m_index;

        public void Open()
        {
            Close();
            string folder = Path.Combine(UnityEngine.Application.persistentDataPath, "TalbeVikGameLogs");
            Directory.CreateDirectory(folder);
            string path;
            do path = Path.Combine(folder, $"run_log_{m_index++}.txt"); while (File.Exists(path));
            m_writer = new StreamWriter(new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };
        }

        public void Write(string line) => m_writer?.WriteLine(line);

        public void Close()
        {
            m_writer?.Dispose();
            m_writer = null;
        }
    }

    // A tagged message is printed when all tags are on, its tag is switched on, or its tag is not one
    // of the known (switchable) tags. Warnings always print. Before Initialize every message prints.
    public static class RedDebug
    {
        private static readonly object s_lock = new object();
        private static IExternalLogSource s_source;
        private static bool s_logAllTags = true;
        private static readonly HashSet<string> s_knownTags = new HashSet<string>(StringComparer.Ordinal);
        private static readonly HashSet<string> s_enabledTags = new HashSet<string>(StringComparer.Ordinal);

        private static bool IsInitialized { get; set; }

        public static void Initialize(IExternalLogSource source, bool logAllTags, List<string> knownTags, List<string> enabledTags)
        {
            lock (s_lock)
            {
                s_source?.Close();
                s_source = source ?? new NullExternalLogSource();
                s_logAllTags = logAllTags;
                if (knownTags != null) s_knownTags.UnionWith(knownTags);
                if (enabledTags != null) { s_knownTags.UnionWith(enabledTags); s_enabledTags.UnionWith(enabledTags); }
                IsInitialized = true;
                s_source.Open();
            }
        }

        public static void SetTagFiltered(string tag, bool enabled)
        {
            if (tag == null) return;
            lock (s_lock)
            {
                s_knownTags.Add(tag);
                if (enabled) s_enabledTags.Add(tag); else s_enabledTags.Remove(tag);
            }
        }

        private static bool IsTagEnabled(string tag)
        {
            lock (s_lock)
                return !IsInitialized || s_logAllTags || tag == null || s_enabledTags.Contains(tag) || !s_knownTags.Contains(tag);
        }

        public static void StartNewLog()
        {
            lock (s_lock) { s_source?.Close(); s_source?.Open(); }
        }

        public static void Shutdown()
        {
            lock (s_lock)
            {
                s_source?.Close();
                s_source = null;
                IsInitialized = false;
            }
        }

        public static void Log(string tag, string message, UnityEngine.Object context = null)
        {
            if (!IsTagEnabled(tag)) return;
            string line = Format(tag, message);
            Copy("Log", line);
            UnityEngine.Debug.Log(line, context);
        }

        public static void LogWarning(string tag, string message, UnityEngine.Object context = null)
        {
            string line = Format(tag, message);
            Copy("Warning", line);
            UnityEngine.Debug.LogWarning(line, context);
        }

        private static string Format(string tag, string message) => string.IsNullOrEmpty(tag) ? message : $"[{tag}] {message}";

        private static void Copy(string kind, string line)
        {
            lock (s_lock) s_source?.Write($"{DateTime.Now:HH:mm:ss.fff} {kind}: {line}");
        }
    }
}
