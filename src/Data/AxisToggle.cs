/*
 * Holds three per-axis flags that are set once in the constructor and can only be read afterwards,
 * with the values still serialized for Unity.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Assets.Code.Data
{
    [Serializable]
    public class AxisToggle
    {
        /// <summary>
        /// The backing fields are private but serialized, so the inspector can edit them while code
        /// only sees the getters.
        /// </summary>
        [SerializeField] private bool m_X;
        [SerializeField] private bool m_Y;
        [SerializeField] private bool m_Z;
        public bool X => m_X;
        public bool Y => m_Y;
        public bool Z => m_Z;

        public AxisToggle(bool x, bool y, bool z)
        {
            this.m_X = x;
            this.m_Y = y;
            this.m_Z = z;
        }
    }
}
