/*
 * Runs registered callbacks from one scene object's Update and LateUpdate, and starts, stops and
 * tracks coroutines on that object for code that has no MonoBehaviour of its own. A static enabled
 * flag, set in Initialize and cleared by shutdown or application quit, gates every static entry
 * point: while it is off, registrations are ignored and RunRoutine returns null. Coroutine handles
 * are kept in a set so IsCoroutineRunning can answer. A handle leaves the set through StopRoutine,
 * through the callback RunRoutine hands to CoroutineUtil.After, or when shutdown clears the set.
 */
using Assets.Code.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Management
{
    public class MonoBehaviourRunner : SingletonMonoBehaviour<MonoBehaviourRunner>
    {
        /// <summary>
        /// Static so the static API can test it without touching the instance; each static entry
        /// point checks it first.
        /// </summary>
        static bool s_enabled = false;
        /// <summary>
        /// One lock per method: concurrent calls to the same method are serialized, while different
        /// methods do not block each other.
        /// </summary>
        static object s_registerUpdateLock = new object();
        static object s_unregisterUpdateLock = new object();
        static object s_registerLateUpdateLock = new object();
        static object s_unregisterLateUpdateLock = new object();

        List<Action> m_tempActions = new List<Action>();

        List<Action> m_onUpdate = new List<Action>();
        List<Action> m_onLateUpdate = new List<Action>();

        HashSet<Coroutine> m_runningCoroutines = new HashSet<Coroutine>();

        protected override void Initialize()
        {
            base.Initialize();
            s_enabled = true;
        }

        protected override void DoShutdown()
        {
            s_enabled = false;

            if (HasInstance())
            {
                // Handles are forgotten here without stopping their coroutines.
                Instance.m_runningCoroutines.Clear();
            }
        }

        private void Update()
        {
            if (!s_enabled) return;

            // Walks backward so an action that unregisters itself during its call does not shift
            // an unvisited entry. Actions added during the loop sit past the current index and
            // first run on the next frame, and later registrations run first.
            for (int i = m_onUpdate.Count - 1; i >= 0; --i)
            {
                // The profiler sample is keyed by the action, so per-callback cost shows up under
                // this class.
                ProfilerUtils.BeginSample(nameof(MonoBehaviourRunner), m_onUpdate[i]);
                var action = m_onUpdate[i];
                action.Invoke();
                ProfilerUtils.EndSample();
            }
        }

        private void LateUpdate()
        {
            if (!s_enabled) return;

            // Same backward walk and ordering as Update, without profiler samples.
            for (int i = m_onLateUpdate.Count - 1; i >= 0; --i)
            {
                var action = m_onLateUpdate[i];
                action.Invoke();
            }
        }

        private void OnApplicationQuit()
        {
            s_enabled = false;
        }

        /// <summary>
        /// Check if a coroutine is managed and running.
        /// </summary>
        /// <param name="coroutine"></param>
        /// <returns></returns>
        public static bool IsCoroutineRunning(Coroutine coroutine)
        {
            // False when disabled or without an instance, even for a coroutine that is still
            // going.
            if (!s_enabled || Instance == null)
            {
                return false;
            }

            return Instance.m_runningCoroutines.Contains(coroutine);
        }

        public static Coroutine RunRoutine(IEnumerator routine)
        {
            if (!s_enabled || Instance == null)
            {
                return null;
            }

            // The returned handle is the key in the running set; callers must handle null when the
            // runner is disabled or missing.
            Coroutine co = Instance.StartCoroutine(routine);
            Instance.m_runningCoroutines.Add(co);

            // Companion coroutine from CoroutineUtil.After whose callback drops the handle from
            // the set; the companion itself is not tracked.
            Instance.StartCoroutine(CoroutineUtil.After(co, delegate
            {
                Instance.m_runningCoroutines.Remove(co);
            }));

            return co;
        }

        public static void StopRoutine(Coroutine routine)
        {
            if (!s_enabled || Instance == null)
            {
                return;
            }

            // Stops and untracks in one step so the set does not keep a stopped handle.
            Instance.StopCoroutine(routine);
            Instance.m_runningCoroutines.Remove(routine);
        }

        public static void RegisterUpdate(Action method)
        {
            lock (s_registerUpdateLock)
            {
                // Silently ignored when disabled; only a missing instance is logged.
                if (!s_enabled) return;

                if (HasInstance())
                {
                    s_instance.m_onUpdate.Add(method);
                }
                else
                {
                    Debug.LogError("Missing MonoBehaviourRunner instance.");
                }
            }
        }

        public static void UnregisterUpdate(Action method)
        {
            lock (s_unregisterUpdateLock)
            {
                if (!s_enabled) return;

                if (HasInstance())
                {
                    // List.Remove drops only the first matching delegate, so an action registered
                    // twice must be unregistered twice.
                    s_instance.m_onUpdate.Remove(method);
                }
                else
                {
                    Debug.LogError("Missing MonoBehaviourRunner instance.");
                }
            }
        }

        public static void RegisterLateUpdate(Action method)
        {
            lock (s_registerLateUpdateLock)
            {
                if (!s_enabled) return;

                if (HasInstance())
                {
                    s_instance.m_onLateUpdate.Add(method);
                }
                else
                {
                    Debug.LogError("Missing MonoBehaviourRunner instance.");
                }
            }
        }

        public static void UnregisterLateUpdate(Action method)
        {
            lock (s_unregisterLateUpdateLock)
            {
                if (!s_enabled) return;

                if (HasInstance())
                {
                    s_instance.m_onLateUpdate.Remove(method);
                }
                else
                {
                    Debug.LogError("Missing MonoBehaviourRunner instance.");
                }
            }
        }
    }
}
