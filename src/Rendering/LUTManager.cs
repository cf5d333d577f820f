using System.Collections.Generic;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Keeps the colour grading LUT in use. Override LUTs stack: the last one set is shown until it
    /// is removed, then the one below it comes back.
    /// </summary>
    public class LUTManager : Singleton<LUTManager>
    {
        public enum LUTResolutionType
        {
            LUT_LOW_RESOLUTION,
            LUT_HIGH_RESOLUTION,
        }

        private const string CURRENT_LUT_PROPERTY = "_CurrentLUT";

        private readonly List<LUTAsset> m_OverrideLUTs = new List<LUTAsset>();
        private readonly Dictionary<LUTAsset, Texture2D> m_LoadedTextures = new Dictionary<LUTAsset, Texture2D>();
        private Texture2D m_CurrentLUT;

        /// <summary>
        /// The lowest quality level uses the low resolution tables.
        /// </summary>
        public LUTResolutionType LUTResolution => QualitySettings.GetQualityLevel() > 0 ? LUTResolutionType.LUT_HIGH_RESOLUTION : LUTResolutionType.LUT_LOW_RESOLUTION;

        /// <summary>
        /// With fromShader set, returns the table the shaders currently read, which a timeline
        /// blend may have set; otherwise the table this manager set.
        /// </summary>
        public Texture2D GetCurrentLUT(bool fromShader)
        {
            return fromShader ? Shader.GetGlobalTexture(CURRENT_LUT_PROPERTY) as Texture2D : m_CurrentLUT;
        }

        public bool IsUsingTexture(Texture2D texture)
        {
            return texture != null && m_LoadedTextures.ContainsValue(texture);
        }

        public void SetOverrideLUT(LUTAsset lutAsset)
        {
            if (lutAsset == null)
            {
                return;
            }
            m_OverrideLUTs.Remove(lutAsset);
            m_OverrideLUTs.Add(lutAsset);
            if (!m_LoadedTextures.ContainsKey(lutAsset))
            {
                var textureReference = LUTResolution == LUTResolutionType.LUT_LOW_RESOLUTION ? lutAsset.LUTLowRes : lutAsset.LUTHighRes;
                m_LoadedTextures[lutAsset] = textureReference.SafeLoadHandle<Texture2D>().WaitForCompletion();
            }
            ApplyTopLUT();
        }

        public void RemoveOverrideLUT(LUTAsset lutAsset)
        {
            if (lutAsset != null && m_OverrideLUTs.Remove(lutAsset))
            {
                if (m_LoadedTextures.Remove(lutAsset))
                {
                    var textureReference = LUTResolution == LUTResolutionType.LUT_LOW_RESOLUTION ? lutAsset.LUTLowRes : lutAsset.LUTHighRes;
                    textureReference.ReleaseAsset();
                }
                ApplyTopLUT();
            }
        }

        private void ApplyTopLUT()
        {
            Texture2D topLUT = m_OverrideLUTs.Count > 0 ? m_LoadedTextures[m_OverrideLUTs[m_OverrideLUTs.Count - 1]] : null;
            if (topLUT != m_CurrentLUT)
            {
                m_CurrentLUT = topLUT;
                Shader.SetGlobalTexture(CURRENT_LUT_PROPERTY, m_CurrentLUT);
                EventLUTChanged.Trigger(m_CurrentLUT);
            }
        }
    }
}
