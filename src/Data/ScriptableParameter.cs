/*
 * ScriptableObject asset with a typed value whose live copy sits in
 * ScriptableParameterValueStorage, keyed by the asset's name; until something is stored, reads
 * return the serialized starting value. On enable each asset registers one callback with the
 * storage. A stored change is broadcast to every registered callback, and each asset reacts only
 * to its own name by invoking its listeners.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Data
{
    public class ScriptableParameter<T>: ScriptableParameterBase
    {
        protected const string PATH_ASSET_CREATE_MENU_SCRIPTABLE_PARAMETER = "TalbeVik/Data/Scriptable Parameters/";

        [TextArea]
        [SerializeField]
        protected string m_note;

        [SerializeField]
        protected T m_startingValue;

        public delegate void ValueChangeEvent(ScriptableParameter<T> value);

        private ValueChangeEvent m_onChange;

        private bool m_IsInitialized;

        public override System.Type ValueType
        {
            get => typeof(T);
        }
            
        /// <summary>
        /// Writes only when the new value differs under EqualityComparer&lt;T&gt;.Default; for
        /// array types such as string[] that is reference equality, so a new array with the same
        /// items is still written.
        /// </summary>
        public T value
        {
            get
            {
                return GetCurrentValue();
            }
                
            set
            {
                T currentValue = GetCurrentValue();

                if (!EqualityComparer<T>.Default.Equals(currentValue, value))
                {
                    ScriptableParameterValueStorage.SetValue(this, value);
                }
            }
        }

        public override void Invoke()
        {
            m_onChange?.Invoke(this);
        }

        private T GetCurrentValue()
        {
            if (ScriptableParameterValueStorage.TryGetValue(this, out T currentValue))
            {
                return currentValue;
            }

            return m_startingValue;
        }

        protected virtual void Initialize()
        {
            if (!m_IsInitialized)
            {
                ScriptableParameterValueStorage.AddOnChangeListener(ScriptableParameterValueSingleton_onValueChanged);
                m_IsInitialized = true;
            }
        }

        /// <summary>
        /// Drops every change listener, so subscribers must add themselves again after the asset is
        /// re-enabled.
        /// </summary>
        protected virtual void Shutdown()
        {
            m_onChange = null;

            if (m_IsInitialized)
            {
                m_IsInitialized = false;
                ScriptableParameterValueStorage.RemoveOnChangeListeners(ScriptableParameterValueSingleton_onValueChanged);
            }
        }

        protected virtual void OnEnable()
        {
            Initialize();
        }

        protected virtual void OnDisable()
        {
            Shutdown();
        }

        protected virtual void OnDestroy()
        {
            Shutdown();
        }

        /// <summary>
        /// Stores the starting value rather than removing the stored entry, so listeners fire if it
        /// differed.
        /// </summary>
        public override void ResetValue()
        {
            this.value = m_startingValue;
        }

        /// <summary>
        /// With invokeImmediately the whole listener list runs, not just the new callback.
        /// </summary>
        public void AddChangeListener(ValueChangeEvent callback, bool invokeImmediately = false)
        {
            m_onChange += callback;
            
            if (invokeImmediately)
            {
                m_onChange.Invoke(this);
            }
        }

        public void RemoveChangeListener(ValueChangeEvent callback)
        {
            m_onChange -= callback;
        }

        public static implicit operator T(ScriptableParameter<T> source)
        {
            return source.GetCurrentValue();
        }

        public void SetValue(T v)
        {
            value = v;
        }

        public override object GetTypelessValue()
        {
            return value;
        }

        /// <summary>
        /// The cast throws when the object is not a T.
        /// </summary>
        public override void SetTypelessValue(object value)
        {
            this.value = (T)value;
        }

        /// <summary>
        /// this == null uses Unity's overloaded check to skip a destroyed asset whose callback is
        /// still registered. Matching is by name, so two assets with the same name share one stored
        /// value and notify each other.
        /// </summary>
        private void ScriptableParameterValueSingleton_onValueChanged(string key, System.Object value)
        {
            if (this == null)
            {
                return;
            }

            if (key == this.name)
            {
                Invoke();
            }
        }
    }
}
