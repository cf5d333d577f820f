// Stand-in for UnityEngine (CoreModule): data assets created in code; Awake/OnEnable on creation, OnDisable/OnDestroy on destroy.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_enabledCalled;

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.Created();
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal void Created()
        {
            Messages.Call(this, "Awake");
            if (m_destroyed) return;
            m_enabledCalled = true;
            Messages.Call(this, "OnEnable");
        }
        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (m_enabledCalled) { m_enabledCalled = false; Messages.Call(this, "OnDisable"); }
            Messages.Call(this, "OnDestroy");
            MarkDestroyed();
        }
    }
}
