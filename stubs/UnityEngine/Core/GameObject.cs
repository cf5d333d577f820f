// Stand-in for UnityEngine (CoreModule): game objects: component lists, activation, tags, lookups, messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_destroying;
        internal SceneData m_scene;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = false;
            if (components != null) foreach (var t in components) if (t == typeof(RectTransform)) rect = true;
            Component.s_constructingFor = this;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            SceneRegistry.AddNewRoot(this);
            if (components != null)
            {
                Loop.BeginDefer();
                try { foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t); }
                finally { Loop.EndDefer(); }
            }
        }

        public GameObject gameObject => this;
        public Transform transform => m_transform;
        /// <summary>
        /// Any integer is stored here. Unity logs an error when a layer outside 0 to 31 is
        /// assigned.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is stored here, and null becomes "Untagged". Unity throws a UnityException
        /// when the tag is not defined in the Tag Manager.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        /// <summary>
        /// This is plain ordinal string equality, so a tag that is not defined simply gives false.
        /// Unity also logs an error for such a tag.
        /// </summary>
        public bool CompareTag(string tag) => m_tag == tag;
        public Scene scene => new Scene(SceneOf());
        internal SceneData SceneOf() => m_transform.root.gameObject.m_scene;

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed) return false;
                for (var t = m_transform; t != null; t = t.m_parent) if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) ActivateTree(this);
            else if (was && !now) DeactivateTree(this);
        }
        internal static void ActivateTree(GameObject go)
        {
            if (Loop.Deferring) { Loop.DeferActivation(go); return; }
            if (SceneRegistry.IsAsset(go)) return;
            foreach (var c in go.ComponentsSnapshot())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb) mb.Activate();
            }
            foreach (var child in go.m_transform.ChildrenSnapshot())
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) ActivateTree(child.m_gameObject);
        }
        internal static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.ComponentsSnapshot()) if (c is MonoBehaviour mb) mb.Deactivate();
            foreach (var child in go.m_transform.ChildrenSnapshot())
                if (child.m_gameObject.m_activeSelf) DeactivateTree(child.m_gameObject);
        }

        internal Component[] ComponentsSnapshot() => m_components.ToArray();

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (m_destroyed) return null;
            if (componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError($"AddComponent failed: '{componentType}' is not a component type that can be added.");
                return null;
            }
            if (componentType == typeof(Transform)) return m_transform;
            if (componentType == typeof(RectTransform))
            {
                if (m_transform is RectTransform rt) return rt;
                return ReplaceTransform();
            }
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning($"Can't add component '{componentType.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            Component c;
            Component.s_constructingFor = this;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            finally { Component.s_constructingFor = null; }
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy && !SceneRegistry.IsAsset(this))
            {
                if (Loop.Deferring) Loop.DeferActivation(this);
                else mb.Activate();
            }
            return c;
        }
        RectTransform ReplaceTransform()
        {
            var old = m_transform;
            Component.s_constructingFor = this;
            var rt = new RectTransform();
            rt.m_gameObject = this;
            rt.TakeOver(old);
            rt.localPosition = old.m_localPosition;
            m_transform = rt;
            m_components[0] = rt;
            var roots = m_scene?.roots;
            int at = roots?.IndexOf(old) ?? -1;
            if (at >= 0) roots[at] = rt;
            old.MarkDestroyed();
            return rt;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (c is T t) return t;
            return default;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); GetComponents(type, l); return l.ToArray(); }
        public void GetComponents(Type type, List<Component> results) { results.Clear(); foreach (var c in m_components) if (type.IsInstanceOfType(c)) results.Add(c); }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in m_components) if (c is T t) results.Add(t); }

        static void Walk(GameObject go, bool includeInactive, Func<GameObject, bool> visit)
        {
            // Depth first, self before children; stops when visit returns true.
            var stack = new Stack<GameObject>();
            stack.Push(go);
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (visit(g)) return;
                var ch = g.m_transform.m_children;
                for (int i = ch.Count - 1; i >= 0; i--) stack.Push(ch[i].m_gameObject);
            }
        }
        // The object asked is searched first even while it is inactive (as the engine does); its inactive children only with includeInactive.
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component r = GetComponent(type);
            if (r == null) Walk(this, includeInactive, g => (r = g.GetComponent(type)) != null);
            return r;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T r = GetComponent<T>();
            if (r == null) Walk(this, includeInactive, g => (r = g.GetComponent<T>()) != null);
            return r;
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            Walk(this, includeInactive, g => { foreach (var c in g.m_components) if (type.IsInstanceOfType(c)) l.Add(c); return false; });
            return l.ToArray();
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Walk(this, includeInactive, g => { foreach (var c in g.m_components) if (c is T t) results.Add(t); return false; });
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) { var c = t.m_gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInParent(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) foreach (var c in t.m_gameObject.m_components) if (c is T x) results.Add(x);
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (var root in SceneRegistry.AllRoots())
                {
                    if (root.name != first || !root.activeInHierarchy) continue;
                    var t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                if (rooted) return null;
                foreach (var go in SceneRegistry.AllGameObjects())
                {
                    if (!go.activeInHierarchy) continue;
                    var t = go.transform.Find(path);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in SceneRegistry.AllGameObjects()) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined just finds nothing here and gives null. Unity throws a
        /// UnityException for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in SceneRegistry.AllGameObjects()) if (go.m_tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        /// <summary>
        /// A tag that is not defined gives an empty array here. Unity throws a UnityException for
        /// it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var go in SceneRegistry.AllGameObjects()) if (go.m_tag == tag && go.activeInHierarchy) l.Add(go);
            return l.ToArray();
        }


        internal override void DestroyNow()
        {
            if (m_destroyed || m_destroying) return;
            m_destroying = true;
            if (activeInHierarchy) DeactivateTree(this);
            var all = new List<GameObject>();
            Walk(this, true, g => { all.Add(g); return false; });
            foreach (var g in all)
            {
                g.m_destroying = true;
                foreach (var c in g.ComponentsSnapshot()) if (c is MonoBehaviour mb) mb.Teardown();
            }
            m_transform.DetachFromParent();
            SceneRegistry.RemoveRoot(this);
            foreach (var g in all)
            {
                foreach (var c in g.m_components) c.MarkDestroyed();
                g.m_components.Clear();
                g.MarkDestroyed();
            }
        }
    }
}
