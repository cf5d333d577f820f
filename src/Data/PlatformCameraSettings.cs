/*
 * Asset holding URP antialiasing mode and quality for a camera setup.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Data
{
    [CreateAssetMenu(menuName = "TalbeVik/Data/CameraSettings")]
    public class PlatformCameraSettings : ScriptableObject
    {
        public AntialiasingMode m_antialiasingMode;
        public AntialiasingQuality m_antialiasingQuality;
    }
}
