// Stand-in for UnityEngine (CoreModule): data assets created in code; Awake/OnEnable on creation, OnDisable/OnDestroy on destroy.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_enabledCalled;

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in SafeTypes(asm))
                    if ((t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            Debug.LogError($"Instance of {className} couldn't be created because there is no script with that name.");
            return null;
        }
        static Type[] SafeTypes(System.Reflection.Assembly a)
        {
            try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return Array.FindAll(e.Types, x => x != null); }
        }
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
        public void SetDirty() { }
    }
}
