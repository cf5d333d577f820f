/*
 * Serializable tag and value pair edited in the inspector, with the value shown as a 0 to 1 Range
 * slider.
 */
using System;
using UnityEngine;

namespace Assets.Code.Weather
{
    [Serializable]
    public class WeatherDefinition
    {
        [SerializeField]
        private string m_tag;
        public string Tag { get { return m_tag; } }
        
        [SerializeField][Range(0f, 1f)]
        private float m_value;
        public float Value { get { return m_value; } }
    }
}
