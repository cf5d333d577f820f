/*
 * Process-wide static store mapping parameter asset names to boxed values, plus a list of global
 * change callbacks. SetValue stores a value and broadcasts the name and new value to the
 * callbacks, but only on the first store or when the value changed.
 */
using System;
using System.Collections.Generic;

namespace Assets.Code.Data
{
    public class ScriptableParameterValueStorage
    {
        public delegate void ValueChangedCallback(string key, Object value);
        
        private static Dictionary<string, System.Object> s_parameterValues = new Dictionary<string, System.Object>();

        private static List<ValueChangedCallback> s_valueChangedCallbacks = 
            new List<ValueChangedCallback>();

        /// <summary>
        /// Runs from last added to first, so the newest callback is called first.
        /// </summary>
        private static void InvokeChangedCallbacks(string name, System.Object value)
        {
            // Backwards iterate so we can remove dead listeners without breaking the loop.
            for (int i = s_valueChangedCallbacks.Count - 1; i > -1 ; i--)
            {
                if (s_valueChangedCallbacks[i].Target != null)
                {
                    s_valueChangedCallbacks[i].Invoke(name, value);
                }
                else
                {
                    s_valueChangedCallbacks.RemoveAt(i);
                }
            }
        }

        public static void AddOnChangeListener(ValueChangedCallback onChangedCallback)
        {
            s_valueChangedCallbacks.Add(onChangedCallback);
        }

        /// <summary>
        /// List.Remove drops one matching entry, which is why ScriptableParameter registers only
        /// once behind its initialized flag.
        /// </summary>
        public static void RemoveOnChangeListeners(ValueChangedCallback onChangedCallback)
        {
            s_valueChangedCallbacks.Remove(onChangedCallback);
        }

        /// <summary>
        /// When the stored value implements IComparable, CompareTo decides, so storing int 5 over 5
        /// does nothing; otherwise, as with a stored null or a Transform, every call stores and
        /// broadcasts.
        /// </summary>
        public static void SetValue<ParameterT, ValueT>(ParameterT parameter, ValueT value) where ParameterT : ScriptableParameter<ValueT>
        {
            if (s_parameterValues.TryGetValue(parameter.name, out System.Object currentValue))
            {
                bool setRequired = false;
                
                if (currentValue is IComparable currentAsComparable)
                {
                    setRequired = currentAsComparable.CompareTo(value) != 0;
                }
                else
                {
                    setRequired = true;
                }

                if (setRequired)
                {
                    s_parameterValues[parameter.name] = value;
                    InvokeChangedCallbacks(parameter.name, value);
                }
            }
            else
            {
                s_parameterValues.Add(parameter.name, value);
                InvokeChangedCallbacks(parameter.name, value);
            }
        }
        
        /// <summary>
        /// The cast throws InvalidCastException if the name's slot holds another type.
        /// </summary>
        public static bool TryGetValue<ParameterT, ValueT>(ParameterT parameter, out ValueT value) where ParameterT : ScriptableParameter<ValueT>
        {
            if (s_parameterValues.TryGetValue(parameter.name, out System.Object currentValue))
            {
                value = (ValueT)currentValue;
                return true;
            }

            value = default;
            return false;
        }
    }
}
