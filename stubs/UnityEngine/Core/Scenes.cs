// Stand-in for UnityEngine (CoreModule) SceneManagement: scenes registered by the host, loaded and unloaded by name, with their root objects and events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }


    internal sealed class SceneData
    {
        static int s_nextHandle;
        public readonly int handle = ++s_nextHandle;
        public string name, path;
        public int buildIndex = -1;
        public bool isLoaded;
        public readonly List<Transform> roots = new List<Transform>();
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        internal SceneData Data => m_Data;
        public int handle => m_Data?.handle ?? 0;
        public string name { get => m_Data?.name; set { if (m_Data != null) m_Data.name = value; } }
        public string path => m_Data?.path;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;
        public int rootCount => m_Data?.roots.Count ?? 0;
        public bool IsValid() => m_Data != null && m_Data != SceneRegistry.Assets;
        public GameObject[] GetRootGameObjects() { var l = new List<GameObject>(); GetRootGameObjects(l); return l.ToArray(); }
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            // Here a default Scene gives an empty list, and a scene that is not loaded still lists
            // its roots. Unity throws ArgumentException for an invalid or unloaded scene.
            if (m_Data == null) return;
            foreach (var t in m_Data.roots) rootGameObjects.Add(t.gameObject);
        }
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override string ToString() => name ?? "";
    }

    internal static class SceneRegistry
    {
        static readonly List<(string name, Action build)> s_registered = new List<(string, Action)>();
        internal static readonly List<SceneData> s_loaded = new List<SceneData>();
        static SceneData s_ddol, s_active, s_loading, s_pre;
        static readonly List<SceneData> s_pendingUnload = new List<SceneData>();

        internal static void Register(string name, Action build)
        {
            int i = IndexOf(name);
            if (i >= 0) s_registered[i] = (name, build); else s_registered.Add((name, build));
        }
        internal static int IndexOf(string name)
        {
            if (name == null) return -1;
            for (int i = 0; i < s_registered.Count; i++)
                if (string.Equals(s_registered[i].name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(PathOf(s_registered[i].name), name, StringComparison.OrdinalIgnoreCase)) return i;
            // by file name at the end of a path
            string shortName = System.IO.Path.GetFileNameWithoutExtension(name);
            for (int i = 0; i < s_registered.Count; i++) if (string.Equals(s_registered[i].name, shortName, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        /// <summary>
        /// Every registered scene gets a path built from its name under Assets/Scenes. Two
        /// registrations whose names differ only in case therefore share a path. Unity reports each
        /// scene's real asset path.
        /// </summary>
        internal static string PathOf(string name) => "Assets/Scenes/" + name + ".unity";

        internal static SceneData DontDestroy
        {
            get
            {
                if (s_ddol == null) s_ddol = new SceneData { name = "DontDestroyOnLoad", path = "", buildIndex = -1, isLoaded = true };
                return s_ddol;
            }
        }
        internal static SceneData Active => s_active;
        // Prefab assets: objects outside every scene, never awake, found by no search, copied by Instantiate.
        internal static readonly SceneData Assets = new SceneData { name = "", path = "", isLoaded = false };
        internal static bool IsAsset(GameObject go) => go.SceneOf() == Assets;
        internal static GameObject BuildAsset(string name, Action<GameObject> build)
        {
            var prev = s_loading;
            s_loading = Assets;
            Loop.BeginDefer();
            GameObject go = null;
            try { go = new GameObject(name); build?.Invoke(go); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { s_loading = prev; Loop.EndDefer(); }
            return go;
        }
        /// <summary>
        /// Roots created while no scene is loading or active wait in this holder and are not
        /// counted by sceneCount. Load moves them into the next scene that loads. Unity always has
        /// a scene to put such objects in.
        /// </summary>
        static SceneData PreScene => s_pre ??= new SceneData { name = "", path = "", isLoaded = true };

        // ---- roots ----
        internal static void AddNewRoot(GameObject go)
        {
            var target = s_loading ?? s_active ?? PreScene;
            go.m_scene = target;
            target.roots.Add(go.transform);
        }
        internal static void AddRoot(GameObject go)
        {
            if (go.m_scene == null) { AddNewRoot(go); return; }
            if (!go.m_scene.roots.Contains(go.transform)) go.m_scene.roots.Add(go.transform);
        }
        internal static void RemoveRoot(GameObject go) => go.m_scene?.roots.Remove(go.transform);
        internal static List<Transform> RootTransforms(GameObject go) => go.m_scene?.roots;
        internal static void SetRootIndex(GameObject go, int index)
        {
            var r = go.m_scene?.roots;
            if (r == null) return;
            r.Remove(go.transform);
            r.Insert(Math.Max(0, Math.Min(index, r.Count)), go.transform);
        }
        internal static void MoveToDontDestroy(GameObject go) { if (go.m_scene != Assets) MoveRoot(go, DontDestroy); }
        internal static void MoveRoot(GameObject go, SceneData to)
        {
            if (go.transform.parent != null) { Debug.LogWarning("Only root GameObjects can be moved to another scene."); return; }
            RemoveRoot(go);
            go.m_scene = to;
            to.roots.Add(go.transform);
        }
        internal static IEnumerable<GameObject> AllRoots()
        {
            var scenes = new List<SceneData>(s_loaded);
            if (s_ddol != null) scenes.Add(s_ddol);
            if (s_pre != null) scenes.Add(s_pre);
            foreach (var s in scenes) foreach (var t in s.roots.ToArray()) if (t) yield return t.gameObject;
        }
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var list = new List<GameObject>();
            void Add(Transform t) { list.Add(t.gameObject); foreach (var c in t.m_children) Add(c); }
            foreach (var r in AllRoots()) Add(r.transform);
            return list;
        }

        // ---- loading ----
        internal static AsyncOperation RequestLoad(string name, int buildIndex, LoadSceneMode mode, bool async)
        {
            int i = name != null ? IndexOf(name) : (buildIndex >= 0 && buildIndex < s_registered.Count ? buildIndex : -1);
            if (i < 0)
            {
                Debug.LogError(name != null
                    ? $"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."
                    : $"Cannot load scene: Invalid scene with build index {buildIndex}.");
                return async ? new AsyncOperation() : null;
            }
            // Listed at once, not loaded yet (isLoaded false), as the engine lists a scene that is loading.
            var data = new SceneData { name = s_registered[i].name, path = PathOf(s_registered[i].name), buildIndex = i };
            s_loaded.Add(data);
            return new AsyncOperation(() => Load(data, s_registered[i].build, mode), async) { m_scene = data };
        }
        static void Load(SceneData data, Action build, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_loaded.ToArray()) if (s != data && s.isLoaded) Unload(s);
            if (!s_loaded.Contains(data)) s_loaded.Add(data);
            if (s_pre != null && s_pre.roots.Count > 0)
            {
                foreach (var t in s_pre.roots) { t.gameObject.m_scene = data; data.roots.Add(t); }
                s_pre.roots.Clear();
            }
            var prevLoading = s_loading;
            s_loading = data;
            Loop.BeginDefer();
            try { build?.Invoke(); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { s_loading = prevLoading; data.isLoaded = true; }
            if (mode == LoadSceneMode.Single || s_active == null) SetActive(data);
            Loop.EndDefer();
            SceneManager.RaiseLoaded(new Scene(data), mode);
        }
        internal static void SetActive(SceneData data)
        {
            if (data == s_active) return;
            var old = s_active;
            s_active = data;
            SceneManager.RaiseActiveChanged(new Scene(old), new Scene(data));
        }

        internal static AsyncOperation RequestUnload(SceneData data)
        {
            if (data == null || !s_loaded.Contains(data) || !data.isLoaded || s_pendingUnload.Contains(data)) return null;
            if (Find(x => x.isLoaded && x != data) == null) { Debug.LogWarning("Unloading the last loaded scene " + data.name + " is not supported."); return null; }
            s_pendingUnload.Add(data);
            return new AsyncOperation(() => { s_pendingUnload.Remove(data); Unload(data); }, false);
        }
        static void Unload(SceneData data)
        {
            if (!s_loaded.Contains(data) || !data.isLoaded) return;
            foreach (var t in data.roots.ToArray()) if (t) t.gameObject.DestroyNow();
            data.roots.Clear();
            data.isLoaded = false;
            s_loaded.Remove(data);
            if (s_active == data) { s_active = null; var next = Find(x => x.isLoaded); if (next != null) SetActive(next); }
            SceneManager.RaiseUnloaded(new Scene(data));
        }
        internal static SceneData Find(Func<SceneData, bool> match)
        {
            foreach (var s in s_loaded) if (match(s)) return s;
            return null;
        }
    }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
        internal static void RaiseActiveChanged(Scene a, Scene b) => activeSceneChanged?.Invoke(a, b);

        public static int sceneCount => SceneRegistry.s_loaded.Count;

        public static Scene GetActiveScene() => new Scene(SceneRegistry.Active);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !scene.Data.isLoaded || !SceneRegistry.s_loaded.Contains(scene.Data)) return false;
            SceneRegistry.SetActive(scene.Data);
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= SceneRegistry.s_loaded.Count) throw new ArgumentException("Invalid scene index: " + index);
            return new Scene(SceneRegistry.s_loaded[index]);
        }
        public static Scene GetSceneByName(string name) => new Scene(SceneRegistry.Find(s => s.name == name || s.path == name));
        public static Scene GetSceneByPath(string scenePath) => new Scene(SceneRegistry.Find(s => s.path == scenePath));

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => SceneRegistry.RequestLoad(sceneName, -1, mode, true);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => SceneRegistry.RequestUnload(GetSceneByName(sceneName).Data);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => SceneRegistry.RequestUnload(scene.Data);
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || scene.Data == null || !scene.Data.isLoaded) throw new ArgumentException("Invalid GameObject or scene.");
            SceneRegistry.MoveRoot(go, scene.Data);
        }
    }

    public static class SceneUtility
    {
        public static int GetBuildIndexByScenePath(string scenePath) => SceneRegistry.IndexOf(scenePath);
    }
}
