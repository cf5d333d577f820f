// Stand-in for the Unity player: the frame loop (Start, FixedUpdate, the trigger step, Update, coroutines, Invoke, LateUpdate, end of frame, destroys) and the host API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    // What the start program drives.
    public static class Player
    {
        // Registers a scene by name: build creates its GameObjects while that scene is the one being loaded.
        public static void RegisterScene(string name, Action build) => SceneRegistry.Register(name, build);
        // Loads a registered scene at once (its objects get Awake/OnEnable now, Start in the next frame), for the first
        // scene, so that AfterSceneLoad initializers can run between the load and the first frame. Returns the scene,
        // or an invalid one (after Debug.LogError) if no scene has that name.
        public static Scene LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = SceneRegistry.RequestLoad(name, -1, mode, true);
            op.Complete();
            return new Scene(op.m_scene);
        }
        // One whole frame of deltaTime seconds (unscaled).
        public static void RunFrame(float deltaTime) => Loop.RunFrame(deltaTime);
        // Set by Application.Quit; the quit itself (OnApplicationQuit, quitting, every object destroyed) ends that frame.
        public static bool QuitRequested { get; internal set; }
        // The code given to Application.Quit(int).
        public static int ExitCode => Application.ExitCode;
        // A prefab asset: build fills the new GameObject (components, children); it stays outside every scene, never
        // awakes and is found by no search; Object.Instantiate makes live copies of it.
        public static GameObject CreatePrefab(string name, Action<GameObject> build) => SceneRegistry.BuildAsset(name, build);
        // The displays the machine has (Screen.GetDisplayLayout), in the system's order; the window is put on the first.
        public static void SetDisplays(params DisplayInfo[] displays) => Screen.SetDisplays(displays);
        // What the editor's inspector sets on a scene or prefab object's event: a listener that copies of it keep.
        public static void AddPersistentListener(Events.UnityEvent unityEvent, Events.UnityAction call) => unityEvent.m_persistent.Add(((Object)call.Target, call.Method));
    }

    internal static class Loop
    {
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_added = new List<MonoBehaviour>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> s_timedDestroys = new List<(Object, float)>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        internal static int s_fixedStep;
        static int s_defer;
        static readonly List<GameObject> s_deferred = new List<GameObject>();

        sealed class InvokeEntry { public MonoBehaviour target; public string method; public float at, rate; public bool dead; }

        internal static void Register(MonoBehaviour mb) => s_added.Add(mb);

        // ---- deferred Awake/OnEnable (scene builds and Instantiate finish their objects first) ----
        internal static bool Deferring => s_defer > 0;
        internal static void BeginDefer() => s_defer++;
        internal static void EndDefer()
        {
            if (--s_defer > 0) return;
            while (s_deferred.Count > 0)
            {
                var list = s_deferred.ToArray();
                s_deferred.Clear();
                var seen = new HashSet<GameObject>();
                foreach (var go in list)
                    if (seen.Add(go) && go && go.activeInHierarchy) GameObject.ActivateTree(go);
            }
        }
        internal static void DeferActivation(GameObject go) => s_deferred.Add(go);

        // ---- destroy ----
        internal static void QueueDestroy(Object o) => s_destroyQueue.Add(o);
        internal static void ScheduleDestroy(Object o, float at) => s_timedDestroys.Add((o, at));
        static void FlushDestroys()
        {
            for (int i = s_timedDestroys.Count - 1; i >= 0; i--)
                if (s_timedDestroys[i].at <= Time.time) { var o = s_timedDestroys[i].obj; s_timedDestroys.RemoveAt(i); Object.Destroy(o); }
            while (s_destroyQueue.Count > 0)
            {
                var list = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (var o in list) { o.m_destroyQueued = false; if (o) o.DestroyNow(); }
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float rate)
            => s_invokes.Add(new InvokeEntry { target = mb, method = method, at = Time.time + Math.Max(0f, delay), rate = rate });
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (var e in s_invokes) if (e.target == (object)mb && (method == null || e.method == method)) e.dead = true;
            s_invokes.RemoveAll(e => e.dead);
        }
        static void RunInvokes()
        {
            foreach (var e in s_invokes.ToArray())
            {
                if (e.dead || e.at > Time.time) continue;
                if (!e.target) { e.dead = true; continue; }
                if (!e.target.gameObject.activeInHierarchy && e.rate < 0f) continue;
                var m = Messages.Find(e.target.GetType(), e.method, 0);
                if (e.rate > 0f) e.at += e.rate; else e.dead = true;
                if (m == null) { Debug.LogError($"Trying to Invoke method: {e.target.GetType().Name}.{e.method} couldn't be called."); e.dead = true; continue; }
                if (e.target.gameObject.activeInHierarchy) Messages.Invoke(e.target, m, null);
            }
            s_invokes.RemoveAll(e => e.dead);
        }

        // ---- the frame ----
        static void Merge()
        {
            if (s_added.Count > 0) { s_behaviours.AddRange(s_added); s_added.Clear(); }
            s_behaviours.RemoveAll(b => b.m_destroyed || b.m_torn);
        }
        static void Broadcast(string message, bool needStarted)
        {
            foreach (var b in s_behaviours.ToArray())
            {
                if (!b.Runnable || (needStarted && !b.m_started)) continue;
                var m = Messages.Find(b.GetType(), message, 0);
                if (m != null) Messages.Invoke(b, m, null);
            }
        }
        internal static void RunStarts()
        {
            Merge();
            foreach (var b in s_behaviours.ToArray())
                if (!b.m_started && b.Runnable) { b.m_started = true; Messages.Call(b, "Start"); }
        }
        static void ResumeCoroutines(Coroutine.Wait kind)
        {
            foreach (var c in s_coroutines.ToArray()) if (c.ReadyFor(kind)) c.Step();
        }

        internal static void RunFrame(float deltaTime)
        {
            if (s_shutDown) return;
            s_inFrame = true;
            try { Frame(deltaTime); }
            finally { s_inFrame = false; }
            if (Player.QuitRequested) Shutdown();
        }
        static void Frame(float deltaTime)
        {
            long start = System.Diagnostics.Stopwatch.GetTimestamp();
            Time.BeginFrame(deltaTime);
            AsyncOperation.Tick();
            RunStarts();
            // fixed steps owed by the time that passed
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6f && Time.fixedDeltaTime > 0f)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixed = true;
                Broadcast("FixedUpdate", true);
                Physics.TriggerStep();
                Time.s_inFixed = false;
                s_fixedStep++;
                ResumeCoroutines(Coroutine.Wait.FixedUpdate);
            }
            RunStarts();
            Broadcast("Update", true);
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            RunStarts();
            Broadcast("LateUpdate", true);
            FlushDestroys();
            try { GraphicsFrame.EndOfFrame(); } catch (Exception ex) { Debug.LogException(ex); }
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            FlushDestroys();
            Merge();
            FrameTimingManager.RecordFrame(start, System.Diagnostics.Stopwatch.GetTimestamp());
        }

        // Application.Quit: the player quits at the end of the current frame (at once outside a frame): OnApplicationQuit
        // to every script, Application.quitting, then every object in the loaded scenes is destroyed (OnDisable, OnDestroy).
        static bool s_inFrame, s_shutDown;
        internal static void Quit()
        {
            if (Player.QuitRequested) return;
            Player.QuitRequested = true;
            if (!s_inFrame) Shutdown();
        }
        static void Shutdown()
        {
            if (s_shutDown) return;
            s_shutDown = true;
            Merge();
            foreach (var b in s_behaviours.ToArray()) if (b.m_awoken && !b.m_destroyed && !b.m_torn) Messages.Call(b, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var go in SceneRegistry.AllRoots()) if (go) go.DestroyNow();
            PlayerPrefs.Save();
        }
    }
}
