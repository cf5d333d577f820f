using System;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Renderer feature drawing outlines, with pass settings per screen resolution. The settings
    /// enabled last are the ones in use.
    /// </summary>
    public class OutlineFeature : ScriptableRendererFeature
    {
        [Serializable]
        public class OutlinePassSettingsPerResolution
        {
            public ScreenResolution screenResolution;
            public OutlinePassSettings outlinePassSettings;
        }

        public OutlinePassSettingsPerResolution[] outlinePassSettingsPerResolution = new OutlinePassSettingsPerResolution[0];

        private readonly List<OutlinePassSettings> m_EnabledSettings = new List<OutlinePassSettings>();

        public void EnableInstanceOutlinePassSettings(OutlinePassSettings settings)
        {
            if (settings != null)
            {
                m_EnabledSettings.Remove(settings);
                m_EnabledSettings.Add(settings);
            }
        }

        public void DisableInstanceOutlinePassSettings(OutlinePassSettings settings)
        {
            m_EnabledSettings.Remove(settings);
        }
    }
}
