// Stand-in for UnityEngine (CoreModule): base of engine objects: ids, names, destroy state, find, instantiate.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Only three members with default numbering, and no [Flags], unlike Unity's HideFlags, which
    /// is a bit set with more members and other values.
    /// </summary>
    public enum HideFlags { None, DontSave, HideAndDontSave }


    public class Object
    {
        static int s_nextId;
        internal static readonly List<Object> s_live = new List<Object>();
        internal static int s_deadCount;
        int m_id;
        string m_name = "";
        internal bool m_destroyed;
        internal bool m_destroyQueued;

        public Object() => Register();
        internal void RegisterUninitialized() { m_name = ""; Register(); }
        void Register() { lock (s_live) { m_id = ++s_nextId; s_live.Add(this); } }

        public string name
        {
            get => this is Component c && c.m_gameObject != null ? c.m_gameObject.name : m_name;
            set { if (this is Component c && c.m_gameObject != null) c.m_gameObject.name = value; else m_name = value ?? ""; }
        }
        public HideFlags hideFlags { get; set; }
        /// <summary>
        /// Ids count up from 1 for every object, while Unity gives objects created at run time
        /// negative instance ids.
        /// </summary>
        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
        public override string ToString() => m_destroyed ? "null" : $"{name} ({GetType().FullName})";

        static bool Alive(Object o) => (object)o != null && !o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        internal static IEnumerable<Object> LiveObjects()
        {
            Object[] snapshot;
            lock (s_live)
            {
                if (s_deadCount > 64) { s_live.RemoveAll(o => o.m_destroyed); s_deadCount = 0; }
                snapshot = s_live.ToArray();
            }
            foreach (var o in snapshot) if (!o.m_destroyed) yield return o;
        }
        internal void MarkDestroyed() { if (!m_destroyed) { m_destroyed = true; s_deadCount++; } }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            if (t > 0f) { StandIn.Loop.ScheduleDestroy(obj, Time.time + t); return; }
            if (obj.m_destroyQueued) return;
            obj.m_destroyQueued = true;
            StandIn.Loop.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored and anything alive is destroyed, unlike Unity, which
        /// refuses to destroy assets unless this is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (Alive(obj)) obj.DestroyNow(); }

        internal virtual void DestroyNow() => MarkDestroyed();
        // Called on each copy made by Instantiate after its fields were copied from the original.
        internal virtual void OnCloned(Object original) { }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A non-root target moves its whole root hierarchy here, while Unity only accepts root
            // GameObjects (or their components) and logs a warning otherwise.
            SceneRegistry.MoveToDontDestroy(go.transform.root.gameObject);
        }

        // ---- Find ----
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (var go in SceneRegistry.AllGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    if (type.IsAssignableFrom(typeof(GameObject))) yield return go;
                    foreach (var c in go.ComponentsSnapshot())
                        if (type.IsInstanceOfType(c)) yield return c;
                }
                if (type.IsInterface || type == typeof(Object))
                    foreach (var o in LiveObjects()) if (!(o is Component) && !(o is GameObject) && type.IsInstanceOfType(o)) yield return o;
                yield break;
            }
            if (type == typeof(GameObject))
            {
                foreach (var go in SceneRegistry.AllGameObjects()) if (includeInactive || go.activeInHierarchy) yield return go;
                yield break;
            }
            foreach (var o in LiveObjects()) if (type.IsInstanceOfType(o)) yield return o;
        }
        static Object First(Type t, bool inc) { foreach (var o in FindAll(t, inc)) return o; return null; }
        static T[] AllT<T>(bool inc) { var l = new List<T>(); foreach (var o in FindAll(typeof(T), inc)) l.Add((T)(object)o); return l.ToArray(); }

        public static T FindObjectOfType<T>() where T : Object => (T)First(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)First(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => First(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => First(type, includeInactive);
        public static T[] FindObjectsOfType<T>() where T : Object => AllT<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => AllT<T>(includeInactive);
    }
}
