/*
 * Base MonoBehaviour for UI elements. It caches the RectTransform at wake, records Awake and
 * Start, and queues callbacks to run after enable, after start, or every frame. Subclasses that
 * override Awake must call base.Awake, or OnEnable and Start log an error. Post-enable callbacks
 * run at the next OnEnable and are then dropped. Post-start callbacks run once at Start, after
 * which new ones run immediately. Update callbacks run every frame while the object is visible and
 * started.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.UI.Elements
{
    public abstract class UiBaseBhv : MonoBehaviour, IUiBase
    {
        private RectTransform _cachedTransform;

        private List<Action> m_postStartCallbacks = new List<Action>();
        private List<Action> m_postEnableCallbacks = new List<Action>();

        private List<Action> m_updateCallbacks = new List<Action>();

        protected bool IsAwake { get; private set; }
        protected bool IsEnabled => enabled;
        protected bool IsStarted { get; private set; }
        protected virtual bool HasFocus => true;

        /// <summary>
        /// Visibility here means active in the hierarchy, so an inactive parent also makes this
        /// false.
        /// </summary>
        public bool IsVisible
        {
            get => gameObject.activeInHierarchy;
            protected set
            {
                // Setting the current value only logs a warning. SetActive is still called.
                if (value == IsVisible)
                {
                    RedDebug.LogWarning(
                        TextBasedEditorPrefsBaseType.UI_TAG,
                        $"{gameObject.name} visibility is already {value}.", gameObject);
                }

                gameObject.SetActive(value);
            }
        }

        protected virtual void Awake()
        {
            // Null if the object has no RectTransform, and GetTransform then returns null.
            _cachedTransform = GetComponent<RectTransform>();
            IsAwake = true;
        }

        public RectTransform GetTransform()
        {
            return _cachedTransform;
        }

        protected virtual void OnEnable()
        {
            if (!IsAwake)
            {
                Debug.LogError(
                    $"{GetType().Name} did not call base.Awake() properly.",
                    gameObject);
            }

            PostEnable();
        }

        protected virtual void Start()
        {
            if (!IsAwake)
            {
                Debug.LogError(
                    $"{GetType().Name} did not call base.Awake() properly.",
                    gameObject);
            }

            // IsStarted is set before the queued callbacks run. A callback that adds another
            // post-start callback therefore has it run at once instead of added to the list.
            IsStarted = true;

            PostStart();
        }

        protected virtual void Update()
        {
            // Update callbacks are skipped while the object is hidden or before Start has run.
            if (!IsVisible || !IsStarted)
            {
                return;
            }

            foreach (Action action in m_updateCallbacks)
            {
                action();
            }
        }

        private void PostEnable()
        {
            foreach (Action action in m_postEnableCallbacks)
            {
                action();
            }

            // Cleared after running so that each queued action runs only once, not on every later
            // enable.
            m_postEnableCallbacks.Clear();
        }

        private void PostStart()
        {
            foreach (Action action in m_postStartCallbacks)
            {
                action();
            }

            // AddPostStartCallback never reaches Add after this point, because IsStarted is
            // already true.
            m_postStartCallbacks = null; // Prevent additional calls;
        }

        public void AddPostEnableCallback(Action action)
        {
            // While active and enabled, the action runs at once; otherwise it waits for the next OnEnable.
            if (isActiveAndEnabled)
            {
                action();
            }
            else
            {
                m_postEnableCallbacks.Add(action);
            }
        }

        public void AddPostStartCallback(Action action)
        {
            if (IsStarted)
            {
                action();
            }
            else
            {
                m_postStartCallbacks.Add(action);
            }
        }

        /// <summary>
        /// Update callbacks are never removed. Each one runs on every visible, started frame for
        /// the life of the object.
        /// </summary>
        public void AddUpdateCallback(Action action)
        {
            m_updateCallbacks.Add(action);
        }
    }
}
