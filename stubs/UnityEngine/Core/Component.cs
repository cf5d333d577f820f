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
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public Component GetComponent(string type) => m_gameObject.GetComponent(type);
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_gameObject.TryGetComponent(type, out component);
        public Component GetComponentInChildren(Type t) => m_gameObject.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_gameObject.GetComponentInChildren(t, includeInactive);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInParent(Type t) => m_gameObject.GetComponentInParent(t);
        public Component GetComponentInParent(Type t, bool includeInactive) => m_gameObject.GetComponentInParent(t, includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
        public Component[] GetComponents(Type t) => m_gameObject.GetComponents(t);
        public void GetComponents(Type t, List<Component> results) => m_gameObject.GetComponents(t, results);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_gameObject.GetComponents(results);
        public Component[] GetComponentsInChildren(Type t) => m_gameObject.GetComponentsInChildren(t);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => m_gameObject.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInParent(Type t) => m_gameObject.GetComponentsInParent(t);
        public Component[] GetComponentsInParent(Type t, bool includeInactive) => m_gameObject.GetComponentsInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>() => m_gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_gameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => m_gameObject.GetComponentsInParent(includeInactive, results);

        public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => m_gameObject.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => m_gameObject.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, options);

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

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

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
