// Stand-in for Unity.Addressables: the catalog of what each key holds, filled by the host (the start program or tests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace UnityEngine.AddressableAssets
{
    // Host-side: registers assets and scenes under an address and further keys (labels, asset GUIDs).
    public static class StandInCatalog
    {
        internal sealed class Entry : ResourceLocationBase
        {
            internal UnityEngine.Object Asset;
            internal string SceneName;
            internal readonly HashSet<string> Keys = new HashSet<string>();
            internal Entry(string address, Type type) : base(address, address, type == typeof(SceneInstance) ? "SceneProvider" : "AssetProvider", type) { }
        }

        private sealed class Locator : IResourceLocator
        {
            public IEnumerable<object> Keys => s_Entries.SelectMany(e => e.Keys).Distinct();
            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                locations = Find(key, type);
                return locations.Count > 0;
            }
        }

        private static readonly List<Entry> s_Entries = new List<Entry>();
        internal static readonly IResourceLocator Instance = new Locator();

        // `keys` are further keys that find the same entry: labels, or the GUID an AssetReference holds.
        public static IResourceLocation Register(string address, UnityEngine.Object asset, params string[] keys)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            // A prefab is an asset, outside every scene (Player.CreatePrefab makes one): a scene object is not.
            if (asset is GameObject prefab && prefab.scene.IsValid()) throw new ArgumentException($"'{prefab.name}' is an object of a scene, not a prefab asset (Player.CreatePrefab makes one).", nameof(asset));
            return Add(new Entry(address, asset.GetType()) { Asset = asset }, keys);
        }

        // The scene is loaded through SceneManager under `sceneName` (the address when not given).
        public static IResourceLocation RegisterScene(string address, string sceneName = null, params string[] keys)
            => Add(new Entry(address, typeof(SceneInstance)) { SceneName = sceneName ?? address }, keys);

        public static void Clear() => s_Entries.Clear();

        // Each file under `folder` (and its subfolders) as a TextAsset named as the file without its extension, under
        // the address `addressPrefix` + its path in the folder with '/' separators.
        public static void RegisterTextFiles(string folder, string addressPrefix)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                var text = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                Register(addressPrefix + Path.GetRelativePath(folder, file).Replace('\\', '/'), text);
            }
        }

        private static Entry Add(Entry entry, string[] keys)
        {
            if (string.IsNullOrEmpty(entry.PrimaryKey)) throw new ArgumentException("An address is needed.");
            entry.Keys.Add(entry.PrimaryKey);
            foreach (string k in keys ?? Array.Empty<string>()) if (!string.IsNullOrEmpty(k)) entry.Keys.Add(k);
            s_Entries.Add(entry);
            return entry;
        }

        internal static string KeyOf(object key) => key switch
        {
            null => null,
            string s => s,
            AssetReference r => r.RuntimeKey?.ToString(),
            AssetLabelReference l => l.labelString,
            IResourceLocation loc => loc.PrimaryKey,
            _ => key.ToString(),
        };

        internal static bool Knows(string key) => key != null && s_Entries.Any(e => e.Keys.Contains(key));

        internal static IList<IResourceLocation> Find(object key, Type type)
        {
            var result = new List<IResourceLocation>();
            if (key is IResourceLocation loc)
            {
                Entry e = loc as Entry ?? s_Entries.FirstOrDefault(x => x.InternalId == loc.InternalId);
                if (e != null && Fits(e, type)) result.Add(e);
                return result;
            }
            string k = KeyOf(key);
            if (k == null) return result;
            // Subobject keys ("guid[name]") find the entry of the main key.
            int bracket = k.IndexOf('[');
            string main = bracket > 0 && !Knows(k) ? k.Substring(0, bracket) : k;
            foreach (Entry e in s_Entries) if (e.Keys.Contains(main) && Fits(e, type)) result.Add(e);
            return result;
        }

        private static bool Fits(Entry e, Type type) => type == null || type == typeof(object) || type.IsAssignableFrom(e.ResourceType);
    }
}
