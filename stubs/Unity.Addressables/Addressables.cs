// Stand-in for Unity.Addressables: loads, instantiates and releases what the host's catalog holds, and loads scenes by key through SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Entry = UnityEngine.AddressableAssets.StandInCatalog.Entry;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public enum MergeMode { UseFirst, Union, Intersection }

        private static readonly Dictionary<GameObject, AsyncOp> s_Instances = new Dictionary<GameObject, AsyncOp>();
        private static readonly Dictionary<AsyncOperation, AsyncOp> s_SceneLoads = new Dictionary<AsyncOperation, AsyncOp>();
        private static GameObject s_Runner;

        static Addressables() { OperationQueue.EnsureRunner = EnsureRunner; }

        public static string RuntimePath => Application.streamingAssetsPath + "/aa";
        public static IEnumerable<IResourceLocator> ResourceLocators { get { yield return StandInCatalog.Instance; } }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
            => Run<IResourceLocator>("InitializeAsync", o => o.Succeed(StandInCatalog.Instance));
        // The catalog holds nothing a handle release could free, so auto-release changes nothing here.
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle) => InitializeAsync();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => Run<TObject>(NameOf(key), o =>
            {
                Entry e = StandInCatalog.Find(key, typeof(TObject)).OfType<Entry>().FirstOrDefault(x => x.Asset != null);
                if (e == null) o.Fail(new InvalidKeyException(StandInCatalog.KeyOf(key), typeof(TObject)));
                else o.Succeed(e.Asset);
            });

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
            => LoadAll(NameOf(key), () => StandInCatalog.Find(key, typeof(TObject)), key, callback);

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IList<IResourceLocation> locations, Action<TObject> callback)
            => LoadAll("LoadAssetsAsync", () => locations.SelectMany(l => StandInCatalog.Find(l, typeof(TObject))).ToList(), locations, callback);

        private static AsyncOperationHandle<IList<TObject>> LoadAll<TObject>(string name, Func<IList<IResourceLocation>> find, object key, Action<TObject> callback)
            => Run<IList<TObject>>(name, o =>
            {
                var found = find().OfType<Entry>().Where(e => e.Asset != null).ToList();
                if (found.Count == 0) { o.Fail(new InvalidKeyException(StandInCatalog.KeyOf(key), typeof(TObject))); return; }
                var list = new List<TObject>();
                foreach (Entry e in found)
                {
                    TObject asset = (TObject)(object)e.Asset;
                    list.Add(asset);
                    callback?.Invoke(asset);
                }
                o.Succeed(list);
            });

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
            => Run<IList<IResourceLocation>>(NameOf(key), o => o.Succeed(StandInCatalog.Find(key, type)));

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(IEnumerable keys, MergeMode mode, Type type = null)
            => Run<IList<IResourceLocation>>("LoadResourceLocationsAsync", o => o.Succeed(Merge(keys, mode, type)));

        private static IList<IResourceLocation> Merge(IEnumerable keys, MergeMode mode, Type type)
        {
            List<IResourceLocation> result = null;
            foreach (object key in keys)
            {
                IList<IResourceLocation> found = StandInCatalog.Find(key, type);
                if (result == null) result = found.ToList();
                else if (mode == MergeMode.Union) result.AddRange(found.Where(f => !result.Contains(f)));
                else if (mode == MergeMode.Intersection) result.RemoveAll(r => !found.Contains(r));
                if (mode == MergeMode.UseFirst && result.Count > 0) break;
            }
            return result ?? new List<IResourceLocation>();
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false)
            => Instantiate(key, prefab => UnityEngine.Object.Instantiate(prefab, parent, instantiateInWorldSpace));

        private static AsyncOperationHandle<GameObject> Instantiate(object key, Func<GameObject, GameObject> copy)
        {
            AsyncOperationHandle<GameObject> h = Run<GameObject>(NameOf(key), o =>
            {
                GameObject prefab = StandInCatalog.Find(key, typeof(GameObject)).OfType<Entry>().Select(e => e.Asset as GameObject).FirstOrDefault(g => g != null);
                if (prefab == null) { o.Fail(new InvalidKeyException(StandInCatalog.KeyOf(key), typeof(GameObject))); return; }
                GameObject instance = copy(prefab);
                s_Instances[instance] = o;
                o.Succeed(instance);
            });
            h.m_Op.OnRelease = o =>
            {
                if (o.Result is GameObject go)
                {
                    s_Instances.Remove(go);
                    if (go != null) UnityEngine.Object.Destroy(go);
                }
            };
            return h;
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance is null || !s_Instances.TryGetValue(instance, out AsyncOp op)) return false;
            op.Release();
            return true;
        }


        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.IsValid()) handle.m_Op.Release();
            else Debug.LogError("Addressables.Release was given an invalid operation handle.");
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        /// <summary>
        /// The priority argument is ignored in this stub, unlike Unity's Addressables, which gives
        /// it to the scene load's AsyncOperation.priority.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            AsyncOperation load = null;
            string sceneName = null;
            return Run<SceneInstance>(NameOf(key), o =>
            {
                Entry e = StandInCatalog.Find(key, typeof(SceneInstance)).OfType<Entry>().FirstOrDefault(x => x.SceneName != null);
                if (e == null) { o.Fail(new InvalidKeyException(StandInCatalog.KeyOf(key), typeof(SceneInstance))); return; }
                sceneName = e.SceneName;
                // This stub can load only scenes listed in the player's build settings, unlike
                // Unity's Addressables, which loads scenes from asset bundles that need not be
                // listed there.
                if (SceneUtility.GetBuildIndexByScenePath(sceneName) < 0) { o.Fail(new ResourceManagement.Exceptions.OperationException($"The engine has no scene '{sceneName}' (key {e.PrimaryKey}).")); return; }
                try { load = SceneManager.LoadSceneAsync(sceneName, loadMode); }
                catch (Exception ex) { o.Fail(ex); return; }
                if (!activateOnLoad) load.allowSceneActivation = false;
                o.Poll = p =>
                {
                    p.Progress = load.progress;
                    if (!load.isDone && (activateOnLoad || load.progress < 0.9f)) return false;
                    var instance = new SceneInstance { m_Name = sceneName, m_Operation = load };
                    if (load.isDone)
                    {
                        instance.m_Scene = SceneManager.GetSceneByName(sceneName);
                        if (!instance.m_Scene.IsValid()) { p.Fail(new ResourceManagement.Exceptions.OperationException($"The scene '{sceneName}' did not load.")); return true; }
                    }
                    s_SceneLoads[load] = p;
                    p.OnRelease = r => s_SceneLoads.Remove(load);
                    p.Succeed(instance);
                    return true;
                };
            });
        }

        /// <summary>
        /// Here autoReleaseHandle only decides whether the scene's load handle is released once
        /// unloading ends, and the returned unload handle stays valid. Unity's Addressables
        /// releases the returned handle itself when it completes.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, bool autoReleaseHandle = true)
            => Unload(scene, autoReleaseHandle && scene.m_Operation != null && s_SceneLoads.TryGetValue(scene.m_Operation, out AsyncOp op) ? new AsyncOperationHandle(op) : default);

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle handle, bool autoReleaseHandle = true)
            => Unload(handle.Convert<SceneInstance>().Result, autoReleaseHandle ? handle : default);

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle = true)
            => UnloadSceneAsync((AsyncOperationHandle)handle, autoReleaseHandle);

        private static AsyncOperationHandle<SceneInstance> Unload(SceneInstance scene, AsyncOperationHandle loadHandle)
        {
            return Run<SceneInstance>("UnloadScene " + scene.m_Name, o =>
            {
                Scene s = scene.Scene;
                AsyncOperation unload = s.IsValid() && s.isLoaded ? SceneManager.UnloadSceneAsync(s) : null;
                if (unload == null) { o.Fail(new ResourceManagement.Exceptions.OperationException($"The scene '{scene.m_Name}' is not loaded.")); return; }
                o.Poll = p =>
                {
                    p.Progress = unload.progress;
                    if (!unload.isDone) return false;
                    if (scene.m_Operation != null) s_SceneLoads.Remove(scene.m_Operation);
                    if (loadHandle.IsValid()) loadHandle.m_Op.Release();
                    p.Succeed(scene);
                    return true;
                };
            });
        }

        private static string NameOf(object key) => StandInCatalog.KeyOf(key) ?? "null";

        private static AsyncOperationHandle<T> Run<T>(string name, Action<AsyncOp> start)
            => new AsyncOperationHandle<T>(OperationQueue.Add(new AsyncOp { Name = name, Start = start }));

        private static void EnsureRunner()
        {
            if (s_Runner != null) return;
            s_Runner = new GameObject("Addressables (stand-in runner)");
            s_Runner.hideFlags = HideFlags.HideAndDontSave;
            s_Runner.AddComponent<OperationRunner>();
            UnityEngine.Object.DontDestroyOnLoad(s_Runner);
        }
    }

    // Advances pending operations once a frame from the engine's player loop.
    internal sealed class OperationRunner : MonoBehaviour
    {
        private void Update() => OperationQueue.Tick();
    }
}
