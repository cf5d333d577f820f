using UnityEngine;

namespace Assets.Code.Utils {
    /// <summary>
    /// Utilities for <see cref="AnimationCurve"/>.
    /// <para/>
    /// See documentation: <see href="https://docs.unity3d.com/2019.4/Documentation/ScriptReference/AnimationCurve.html"/>
    /// </summary>
    public static class AnimationCurveUtils {
        /// <summary>
        /// Duration is the time of the last key, and zero for a curve with no keys.
        /// </summary>
        public static float GetDuration(this AnimationCurve curve) {
            if(curve.length == 0) {
                return 0;
            }
            return curve[curve.length - 1].time;
        }
    }
}
