// Stand-in for UnityEngine (CoreModule): script components: lifecycle messages found by reflection, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_enableCalled, m_started, m_torn;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        /// <summary>
        /// Any construction registers the script, including a plain new, where Unity logs a warning
        /// that MonoBehaviours must be added with AddComponent.
        /// </summary>
        public MonoBehaviour() { Loop.Register(this); }


        // ---- lifecycle (driven by GameObject activation and the player loop) ----
        internal void Activate()
        {
            if (m_destroyed || m_torn) return;
            if (!m_awoken)
            {
                m_awoken = true;
                Messages.Call(this, "Awake");
                if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy) return;
            }
            if (m_enabled && !m_enableCalled)
            {
                m_enableCalled = true;
                Messages.Call(this, "OnEnable");
            }
        }
        internal void DisableOnly()
        {
            if (!m_enableCalled) return;
            m_enableCalled = false;
            Messages.Call(this, "OnDisable");
        }
        internal void Deactivate()
        {
            DisableOnly();
            StopAllCoroutines();
        }
        internal void Teardown()
        {
            if (m_torn) return;
            m_torn = true;
            DisableOnly();
            StopAllCoroutines();
            CancelInvoke();
            if (m_awoken) Messages.Call(this, "OnDestroy");
        }
        internal bool Runnable => !m_destroyed && !m_torn && m_enabled && m_awoken && m_gameObject != null && m_gameObject.activeInHierarchy;

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, null);
            m_coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var c in m_coroutines.ToArray()) if (c.m_root == routine) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var c in m_coroutines.ToArray()) c.Stop();
            m_coroutines.Clear();
        }

        // ---- Invoke ----
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            Loop.AddInvoke(this, methodName, time, repeatRate);
        }
        public void CancelInvoke() => Loop.CancelInvoke(this, null);
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}

namespace UnityEngine.StandIn
{
    // Finds and calls the engine's messages (Awake, Update, ...) on scripts, private or not, as the engine does.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (s_cache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(Flags))
                    if (mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition) { m = mi; break; }
                if (m != null) break;
            }
            s_cache[key] = m;
            return m;
        }

        internal static object Call(Object target, string name)
        {
            var m = Find(target.GetType(), name, 0);
            if (m == null) return null;
            object r = Invoke(target, m, null);
            if (r is IEnumerator e && target is MonoBehaviour mb && !mb.m_destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            return r;
        }
        internal static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, target); }
            catch (Exception ex) { Debug.LogException(ex, target); }
            return null;
        }
    }
}
