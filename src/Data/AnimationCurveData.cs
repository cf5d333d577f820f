/*
 * Keeps one AnimationCurve as a shareable asset, created from the editor asset menu.
 */
using UnityEngine;

namespace Assets.Code.Data
{
    [CreateAssetMenu(menuName = "Lumen Forge/Animation/Animation Curve Data")]
    public class AnimationCurveData : ScriptableObject
    {
        /// <summary>
        /// The default curve falls from 1 at time 0 to 0 at time 1.
        /// </summary>
        public AnimationCurve m_value = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
    }
}
