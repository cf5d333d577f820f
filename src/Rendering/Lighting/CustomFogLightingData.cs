/*
 * Holds one set of custom fog values and moves them to and from global shader properties. Apply
 * writes all five values and sets the global fog flag to 1. Clear only sets the flag to 0, so the
 * other globals keep their last values. CopyCurrentSettings reads the same globals back into these
 * fields.
 */
using UnityEngine;

namespace Assets.Code.Rendering.Lighting
{
    [System.Serializable]
    public class CustomFogLightingData
    {
        #region Fields
        [SerializeField]
        public Texture2D m_CustomFogRamp;

        [SerializeField]
        public float m_CustomFogRampBlend = 1f;

        [SerializeField]
        public float m_CustomFogAmount = 1f;

        [SerializeField]
        public Color m_CustomFogColor = Color.white;

        [SerializeField]
        public float m_CustomFogStart = 0.1f;
        #endregion
        #region Methods

        public void Apply()
        {
            // The on/off flag is a global float, 1 here and 0 in Clear, not a bool or keyword.
            Shader.SetGlobalFloat("_global_fog_enabled", 1f);
            Shader.SetGlobalTexture("_global_fog_ramp", m_CustomFogRamp);
            Shader.SetGlobalFloat("_global_fog_ramp_blend", m_CustomFogRampBlend);
            Shader.SetGlobalFloat("_global_fog_amount", m_CustomFogAmount);
            Shader.SetGlobalColor("_global_fog_color", m_CustomFogColor);
            Shader.SetGlobalFloat("_global_fog_start", m_CustomFogStart);
        }

        public void Clear()
        {
            Shader.SetGlobalFloat("_global_fog_enabled", 0.0f);
        }

        public void CopyCurrentSettings()
        {
            // A null global texture gives a null ramp, but a global set to a texture that is not a
            // Texture2D makes this cast throw.
            m_CustomFogRamp = (Texture2D)Shader.GetGlobalTexture("_global_fog_ramp");
            m_CustomFogRampBlend = Shader.GetGlobalFloat("_global_fog_ramp_blend");
            m_CustomFogAmount = Shader.GetGlobalFloat("_global_fog_amount");
            m_CustomFogColor = Shader.GetGlobalColor("_global_fog_color");
            m_CustomFogStart = Shader.GetGlobalFloat("_global_fog_start");
        }
        #endregion
    }
}
