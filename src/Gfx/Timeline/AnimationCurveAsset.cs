/*
 * Stores one AnimationCurvesDefinition as a ScriptableObject asset so several shake clips can
 * share the same offset curves.
 */
using UnityEngine;

namespace Assets.Code.Gfx.Timeline
{
    [CreateAssetMenu(menuName = "Kestrel Games/Camera Shake Definition")]
    public class AnimationCurveAsset : ScriptableObject
    {
        [SerializeField]
        private AnimationCurvesDefinition m_AnimationCurvesDefinition;

        public AnimationCurvesDefinition Definition
        {
            get { return m_AnimationCurvesDefinition; }
        }
    }
}
