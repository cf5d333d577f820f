/*
 * Holds a VisualEffect, an exposed property name and a float; Apply writes that float into that
 * property, and MountainWeatherSkyboxBhv calls it for each entry on a skybox signal.
 */
using System;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.Map.Behaviors
{
    [Serializable]
    public class VisualFxInfo
    {
        [SerializeField]
        private VisualEffect m_targetVfx;
        [SerializeField]
        private string m_propertyName = "";
        [SerializeField]
        private float m_value;

        public void Apply()
        {
            m_targetVfx.SetFloat(m_propertyName, m_value);
        }
    }
}
