// Stand-in for Unity.VisualEffectGraph: property binders; a VFXPropertyBinder updates the bindings of its binders on the VisualEffect beside it every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.VFX.Utility
{
    /// <summary>The name of an exposed property, written in the inspector as a string.</summary>
    [Serializable]
    public class ExposedProperty
    {
        /// <summary>
        /// Only the name is kept and converted here; Unity's ExposedProperty also holds the
        /// matching shader property ID and converts implicitly to it as an int, which this stub
        /// cannot do.
        /// </summary>
        [SerializeField] private string m_Name;

        public ExposedProperty() { }
        public ExposedProperty(string name) { m_Name = name; }

        public static implicit operator ExposedProperty(string name) => new ExposedProperty(name);
        public static implicit operator string(ExposedProperty property) => property?.m_Name;
        public override string ToString() => m_Name;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VFXBinderAttribute : Attribute
    {
        public string menuPath;
        public VFXBinderAttribute(string menuPath) { this.menuPath = menuPath; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class VFXPropertyBindingAttribute : Attribute
    {
        public string[] EditorTypes;
        public VFXPropertyBindingAttribute(params string[] editorTypes) { EditorTypes = editorTypes; }
    }

    public class VFXPropertyBinder : MonoBehaviour
    {
        internal readonly List<VFXBinderBase> m_Bindings = new List<VFXBinderBase>();
        private VisualEffect m_VisualEffect;

        private void Awake() => m_VisualEffect = GetComponent<VisualEffect>();

        private void LateUpdate()
        {
            if (m_VisualEffect == null && (m_VisualEffect = GetComponent<VisualEffect>()) == null) return;
            foreach (var binding in m_Bindings.ToArray())
                if (binding != null && binding.isActiveAndEnabled && binding.IsValid(m_VisualEffect)) binding.UpdateBinding(m_VisualEffect);
        }
    }

    public abstract class VFXBinderBase : MonoBehaviour
    {
        protected VFXPropertyBinder binder;

        public abstract bool IsValid(VisualEffect component);
        public abstract void UpdateBinding(VisualEffect component);

        protected virtual void Awake()
        {
            binder = GetComponent<VFXPropertyBinder>();
            if (binder == null) binder = gameObject.AddComponent<VFXPropertyBinder>();
        }

        protected virtual void OnEnable()
        {
            if (binder == null) Awake();
            if (!binder.m_Bindings.Contains(this)) binder.m_Bindings.Add(this);
        }

        protected virtual void OnDisable()
        {
            if (binder != null) binder.m_Bindings.Remove(this);
        }

        public override string ToString() => GetType().Name;
    }
}
