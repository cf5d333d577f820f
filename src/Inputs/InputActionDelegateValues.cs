/*
 * Immutable bundle of an input action's phase flags, its scalar value and the device name; action
 * callbacks receive it, and recorded action entries store it.
 */
using System;
using UnityEngine.Serialization;

namespace Assets.Code.Inputs
{
    [Serializable]
    public struct InputActionDelegateValues
    {
        public readonly bool m_performed;
        public readonly bool m_canceled;
        public readonly bool m_started;
        public readonly float m_inputValue;
        public readonly string m_deviceName;

        /// <summary>
        /// When omitted, inputValue defaults to 0 and deviceName to null.
        /// </summary>
        public InputActionDelegateValues(bool performed, bool canceled, bool started, float inputValue = 0f, string deviceName = null)
        {
            this.m_performed = performed;
            this.m_canceled = canceled;
            this.m_started = started;
            this.m_inputValue = inputValue;
            this.m_deviceName = deviceName;
        }
    }
}
