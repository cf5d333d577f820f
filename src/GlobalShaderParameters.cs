/*
 * Holds custom fog settings in Inspector fields and pushes them to global shader properties. Apply
 * writes each fog field to a global name, so every shader reading those names sees the same
 * values. Update is empty. The refresh, liveUpdate and grabCurrentSettings flags are not read by
 * the shown code.
 */
using UnityEngine;

public class GlobalShaderParameters : MonoBehaviour
{
    // Fog //

    [Header("Custom Fog Values")]

    public bool m_CustomFogEnabled;
    public Texture2D m_CustomFogRamp;
    public float m_CustomFogRampBlend = 1.0f;
    public float m_CustomFogAmount = 1.0f;
    public float m_CustomFogStart = 0.1f;
    public Color m_CustomFogColor = Color.white;

    // Functions //

    [Header("Functions")]

    public bool refresh;
    public bool liveUpdate;
    public bool grabCurrentSettings;


    /// <summary>
    /// The enabled flag is sent as a float, 1.0 or 0.0, because global shader properties are set
    /// here as numbers, not booleans.
    /// </summary>
    void Apply()
    {
        // Fog Stuff //
        Shader.SetGlobalFloat("_global_fog_enabled",       m_CustomFogEnabled ? 1.0f : 0.0f);
        Shader.SetGlobalTexture("_global_fog_ramp",        m_CustomFogRamp);
        Shader.SetGlobalFloat("_global_fog_ramp_blend",    m_CustomFogRampBlend);
        Shader.SetGlobalFloat("_global_fog_amount",        m_CustomFogAmount);
        Shader.SetGlobalColor("_global_fog_color",         m_CustomFogColor);
        Shader.SetGlobalFloat("_global_fog_start",         m_CustomFogStart);
    }

    void Update()
    {
    }

}
