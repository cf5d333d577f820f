/*
 * Static fog state. Settings gives the volume settings when they are set and the global settings
 * otherwise; Active tests that result. The setters only store values, and their refresh flag
 * decides whether FogFactory.BlendFog runs at once. The shared material is created lazily from a
 * shader found by path and stays null while the shader is not found, so callers must check it.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// The fog in use. Settings from fog volumes win over the global settings a scene assigns;
    /// Refresh blends the eligible volumes again.
    /// </summary>
    public static class DDFog
    {
        private const string SHADER_PATH = "Hidden/TalbeVik/Fog";

        private static FogSettings s_InstanceSettings;
        private static Material s_SharedMaterial;

        public static FogSettings GlobalSettings { get; private set; }
        public static FogSettings VolumeSettings { get; private set; }

        /// <summary>
        /// Default fog values, used as the base when no global settings are assigned.
        /// </summary>
        public static FogSettings InstanceSettings
        {
            get
            {
                // Created and reset to default values on first read; later reads return the same
                // object.
                if (s_InstanceSettings == null)
                {
                    s_InstanceSettings = new FogSettings();
                    s_InstanceSettings.ResetFogValues();
                }
                return s_InstanceSettings;
            }
        }

        /// <summary>
        /// VolumeSettings is tested through its conversion to bool rather than a plain null
        /// comparison.
        /// </summary>
        public static FogSettings Settings => VolumeSettings ? VolumeSettings : GlobalSettings;
        public static bool Active => Settings;

        public static Scene GlobalSender { get; set; }
        public static Scene VolumeSender { get; set; }

        public static RTHandle FogForwardRTHandle { get; set; }

        public static Material SharedMaterial
        {
            get
            {
                if (s_SharedMaterial == null)
                {
                    Shader shader = Shader.Find(SHADER_PATH);
                    if (shader != null)
                    {
                        s_SharedMaterial = new Material(shader);
                    }
                }
                return s_SharedMaterial;
            }
        }

        public static void AssignGlobalSettings(FogSettings settings, bool refresh)
        {
            GlobalSettings = settings;
            if (refresh)
            {
                Refresh();
            }
        }

        public static void ClearGlobalSettings(bool refresh = false)
        {
            GlobalSettings = null;
            // Clearing also resets GlobalSender to a default Scene; SetVolumeSettings leaves
            // VolumeSender as it is.
            GlobalSender = default;
            if (refresh)
            {
                Refresh();
            }
        }

        public static void SetVolumeSettings(FogSettings settings, bool refresh)
        {
            VolumeSettings = settings;
            if (refresh)
            {
                Refresh();
            }
        }

        public static void Refresh()
        {
            FogFactory.BlendFog();
        }
    }
}
