using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// A colour grading LUT in two resolutions, with the curve that blends it in over a clip.
    /// </summary>
    [CreateAssetMenu(menuName = "Rendering/LUT Asset")]
    public class LUTAsset : ScriptableObject
    {
        [SerializeField] private AssetReferenceTexture2D m_LUTLowRes;
        [SerializeField] private AssetReferenceTexture2D m_LUTHighRes;
        [SerializeField] private AnimationCurve m_BlendCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

        public AssetReferenceTexture2D LUTLowRes => m_LUTLowRes;
        public AssetReferenceTexture2D LUTHighRes => m_LUTHighRes;
        public AnimationCurve BlendCurve => m_BlendCurve;
    }
}
