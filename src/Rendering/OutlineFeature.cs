using System;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Renderer feature drawing outlines, with pass settings per screen resolution. Drawing is the
    /// engine's output, so the enabled settings are not kept here.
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

        public void EnableInstanceOutlinePassSettings(OutlinePassSettings settings)
        {
        }

        public void DisableInstanceOutlinePassSettings(OutlinePassSettings settings)
        {
        }
    }
}
