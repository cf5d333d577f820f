// Stand-in for UnityEngine (CoreModule): Resources read from the folder Data/Resources on disk (text files as TextAsset, .json files as ScriptableObjects); other kinds load as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? Array.Empty<byte>(); }
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public sealed class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static string Root => Path.Combine(Application.dataPath, "Resources");

        static IEnumerable<string> Candidates(string path)
        {
            string full = Path.Combine(Root, (path ?? "").Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
            if (dir == null || !Directory.Exists(dir)) yield break;
            foreach (var f in Directory.GetFiles(dir, stem + ".*"))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta")) yield return f;
        }
        static Object FromFile(string file, Type type)
        {
            string key = file + "|" + type.FullName;
            if (s_cache.TryGetValue(key, out var cached) && cached) return cached;
            Object o = null;
            string name = Path.GetFileNameWithoutExtension(file);
            if (type.IsAssignableFrom(typeof(TextAsset)) && !file.EndsWith(".asset", StringComparison.OrdinalIgnoreCase))
                o = new TextAsset(File.ReadAllBytes(file));
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                var so = ScriptableObject.CreateInstance(type);
                try { JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so); }
                catch (Exception ex) { Debug.LogError($"Resources: {file} could not be read as {type.Name}: {ex.Message}"); Object.DestroyImmediate(so); so = null; }
                o = so;
            }
            if (o == null) return null;
            o.name = name;
            s_cache[key] = o;
            return o;
        }

        internal static Object LoadFromDisk(string path, Type systemTypeInstance)
        {
            foreach (var f in Candidates(path)) { var o = FromFile(f, systemTypeInstance); if (o != null) return o; }
            return null;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var l = new List<T>();
            foreach (var o in LoadAll(path, typeof(T))) l.Add((T)o);
            return l.ToArray();
        }
        public static Object[] LoadAll(string path, Type systemTypeInstance) => ResourcesAPI.ActiveAPI.LoadAll(path, systemTypeInstance);
        internal static Object[] LoadAllFromDisk(string path, Type systemTypeInstance)
        {
            var l = new List<Object>();
            string dir = Path.Combine(Root, (path ?? "").Replace('\\', '/'));
            if (Directory.Exists(dir))
            {
                var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var f in files) { if (f.EndsWith(".meta")) continue; var o = FromFile(f, systemTypeInstance); if (o != null) l.Add(o); }
            }
            else foreach (var f in Candidates(path)) { var o = FromFile(f, systemTypeInstance); if (o != null) l.Add(o); }
            return l.ToArray();
        }
        /// <summary>
        /// This only drops cache entries whose objects were already destroyed. A loaded asset that
        /// is still alive stays cached, and the returned operation does no further work. Unity's
        /// call unloads every asset that nothing references any more.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var dead = new List<string>();
            foreach (var kv in s_cache) if (!kv.Value) dead.Add(kv.Key);
            foreach (var k in dead) s_cache.Remove(k);
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine
{
    // The loader behind Resources; a game may install its own through overrideAPI.
    public class ResourcesAPI
    {
        static readonly ResourcesAPI s_default = new ResourcesAPI();
        public static ResourcesAPI overrideAPI { get; set; }
        internal static ResourcesAPI ActiveAPI => overrideAPI ?? s_default;
        protected internal ResourcesAPI() { }
        protected internal virtual Object Load(string path, Type systemTypeInstance) => Resources.LoadFromDisk(path, systemTypeInstance);
        protected internal virtual Object[] LoadAll(string path, Type systemTypeInstance) => Resources.LoadAllFromDisk(path, systemTypeInstance);
    }

    // Strings of one language looked up by key.
    public sealed class LocalizationAsset : Object
    {
        /// <summary>
        /// Nothing in this stub ever fills this table, so GetLocalizedString always returns its
        /// argument unchanged (null stays null).
        /// </summary>
        readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();
        public string GetLocalizedString(string original) => original != null && m_strings.TryGetValue(original, out var s) ? s : original;
    }
}
