using System;
using UnityEngine;

namespace Assets.Code.Data.DynamicValue
{
    /*
     * This class is used by the unity editor when large enough amount of data needs to be changeable
     * dynamically at runtime.
     * 
     * This is used to change the ScriptableParameter type from associated with the value type.
     * 
     * This allows the same function to be called with different values by simply changing the
     * ScriptableParameter which is exposed via value.
     * 
     * These values are usually delcared in their own classes where they are named in their own right.
     */
    [Serializable]
    public abstract class DynamicValue<ValueTypeT, ScriptableParameterTypeT>
        : DynamicValueBase
        where ScriptableParameterTypeT : ScriptableParameter<ValueTypeT>
    {
#pragma warning disable CS0649 // Field 'fieldName' is never assigned to, and will always have its default value
        [SerializeField]
        protected ValueTypeT m_directValue;
#pragma warning restore CS0649 // Field 'fieldName' is never assigned to, and will always have its default value

        [SerializeField]
        protected ScriptableParameterTypeT m_dynamicValue;

        public static implicit operator ValueTypeT(DynamicValue<ValueTypeT, ScriptableParameterTypeT> source)
        {
            return source.value;
        }

        public ValueTypeT value
        {
            get
            {
                // The parameter is used only when the flag is on and one is assigned; otherwise
                // the direct value is returned.
                if (UseScriptableParameter && m_dynamicValue != null)
                {
                    // Relies on an implicit conversion from the parameter to its value type.
                    return m_dynamicValue;
                }

                return m_directValue;
            }
        }

        public override Type ScriptableParameterType => typeof(ScriptableParameterTypeT);

        public ScriptableParameterTypeT ScriptableParameter
        {
            get => m_dynamicValue;
            set
            {
                m_dynamicValue = value;
                // Assigning null falls back to the direct value.
                UseScriptableParameter = m_dynamicValue != null;
            }
        }

        public void SetValue(ValueTypeT value)
        {
            m_directValue = value;
            // Setting a direct value switches the source away from the parameter but keeps the
            // stored parameter reference.
            UseScriptableParameter = false;
        }

        public void SetValue(ScriptableParameterTypeT value)
        {
            m_dynamicValue = value;
            // Sets the flag to true even for a null parameter; the getter then still falls back to
            // the direct value.
            UseScriptableParameter = true;
        }
    }

    [Serializable]
    public abstract class DynamicValueBase
    {
        [SerializeField]
        private bool m_useScriptableParameter;

        public bool UseScriptableParameter
        {
            get => m_useScriptableParameter;
            set => m_useScriptableParameter = value;
        }

        public abstract Type ScriptableParameterType { get; }

        public ScriptableParameterBase ScriptableParameter { get; set; }
    }
}
