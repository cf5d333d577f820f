// Stand-in for UnityEngine (CoreModule): lights, LOD groups, skyboxes and the render/quality settings, all keeping the values set.
using System;

namespace UnityEngine
{
    public enum LightType { Point }
    public enum FogMode { Linear, ExponentialSquared }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public sealed class LODGroup : Component
    {
        public bool enabled { get; set; } = true;
        // The forced level, or -1 when the group picks its level itself.
        internal int forcedLOD = -1;
        public void ForceLOD(int index) { forcedLOD = index; }
    }

    public sealed class Skybox : Behaviour
    {
        public Material material { get; set; }
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Material skybox { get; set; }
    }

    public sealed class QualitySettings : Object
    {
        static int s_Level = 2;
        /// <summary>
        /// The level names are fixed at three here, while Unity reads its levels from the project's
        /// quality settings.
        /// </summary>
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
