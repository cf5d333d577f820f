// Stand-in for UnityEngine (CoreModule): components attached to game objects, forwarding lookups to their object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_constructingFor;
        internal GameObject m_gameObject;

        public Component() { m_gameObject = s_constructingFor; s_constructingFor = null; }

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        /// <summary>
        /// Reads and writes GameObject.tag, which here accepts any string. Unity throws a
        /// UnityException for a tag that is not defined in the Tag Manager. CompareTag below
        /// likewise only compares strings, where Unity also logs an error for such a tag.
        /// </summary>
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
        public Component[] GetComponents(Type t) => m_gameObject.GetComponents(t);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => m_gameObject.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);


        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (this is Transform && m_gameObject != null && !m_gameObject.m_destroyed && !m_gameObject.m_destroying)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (this is MonoBehaviour mb) mb.Teardown();
            m_gameObject?.m_components.Remove(this);
            MarkDestroyed();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy)
                {
                    if (value) mb.Activate(); else mb.DisableOnly();
                }
            }
        }
        public bool isActiveAndEnabled => !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }
}
