/*
 * Base for UI components that listen to keys on the nearest DataContextBhv up the hierarchy.
 * Subclasses override AddKeyListeners and RemoveKeyListeners and call base so the IsListening flag
 * stays in step. They register each key through AddListener and RemoveListener, with
 * OnDataContextChange as the callback. OnEnable and OnDisable add or remove listeners according to
 * that flag, and Start adds them and marks the component initialized.
 */
using System.Collections.Generic;
using Assets.Code.Data;
using UnityEngine;

namespace Assets.Code.UI.DataContext
{
    public abstract class UiDisplayDataContextElementBase : MonoBehaviour
    {
        private static HashSet<int> s_Instances = new HashSet<int>();
        private bool            m_ListenersAdded;
        private bool            m_IsInitialized;
        
        private DataContextBhv  m_DataContextBhv; 
        
        
        public static bool HasUiDisplayDataContextElement(int instanceId)
        {
            return s_Instances.Contains(instanceId);
        }

        public bool IsInitialized => m_IsInitialized;
        public bool IsListening   => m_ListenersAdded;

        public DataContextBhv DataContext
        {
            get
            {
                // Found lazily with GetComponentInParent, which also searches this GameObject, and
                // then cached; Unity's null check means a destroyed context triggers a fresh
                // search.
                if (m_DataContextBhv == null)
                {
                    m_DataContextBhv = this.GetComponentInParent<DataContextBhv>();
                }

                return m_DataContextBhv;
            }
        }

        protected virtual void Start()
        {
            AddKeyListeners();
            m_IsInitialized = true;
        }

        protected virtual void AddKeyListeners()
        {
            m_ListenersAdded = true;
        }

        protected void AddListener(string key)
        {
            // A null key, or no DataContextBhv among the parents, makes this a no-op; an empty
            // string is not filtered here.
            if (key == null || DataContext == null)
            {
                return;
            }

            // The same method group is passed to RemoveListener, so a removal matches this
            // registration.
            DataContext.AddListener(key, OnDataContextChange);
        }

        protected virtual void RemoveKeyListeners()
        {
            m_ListenersAdded = false;
        }

        protected void RemoveListener(string key)
        {
            if (key == null || DataContext == null)
            {
                return;
            }

            DataContext.RemoveListener(key, OnDataContextChange);
        }

        protected virtual void OnEnable()
        {
            if (!m_ListenersAdded)
            {
                AddKeyListeners();
            }
        }

        protected virtual void OnDisable()
        {
            if (m_ListenersAdded)
            {
                RemoveKeyListeners();
            }
        }

        protected abstract void OnDataContextChange(DataContextBhv dataContext, IReadDataContextValue value);
    }
}
