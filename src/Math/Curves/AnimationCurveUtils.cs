/*
 * Builds Unity animation curves by sampling ease functions between time 0 and 1, and exposes
 * twelve ready-made curves: Smooth2 through Smooth5, each in StartEnd, Start and End forms. Each
 * curve is built once during static initialization through CreateCurveFromEaseFunction at the
 * default precision. That method fills a shared keyframe buffer and then passes it to the
 * AnimationCurve constructor.
 */
using UnityEngine;

namespace Assets.Code.Math.Curves
{
    public static class AnimationCurveUtils
    {
        public const int DEFAULT_CURVE_PRECISION = 30;

        /// <summary>
        /// Samples easeFunc at precision evenly spaced times, adds a final key at time 1, and gives
        /// each key finite-difference tangents. With the default 30, key i sits at i/30 with value
        /// easeFunc(i/30). Its outTangent is (easeFunc((i+1)/30) - easeFunc(i/30)) * 30, and its
        /// inTangent is the previous step's difference, so key 0 gets an inTangent of 0.
        /// </summary>
        private static AnimationCurve CreateCurveFromEaseFunction(System.Func<float, float> easeFunc, int precision = DEFAULT_CURVE_PRECISION)
        {
            Keyframe[] keyframes;
            // The default precision reuses the shared 31-entry Keyframes buffer, and each call
            // overwrites every entry of it.
            if (precision == DEFAULT_CURVE_PRECISION)
            {
                keyframes = Keyframes;
            }
            else
            {
                keyframes = new Keyframe[precision];
            }

            float value = easeFunc(0);
            float prevValue = value;
            float timeDelta = (1.0f / precision);

            for (int i = 0; i < precision; i++)
            {
                float time = i * timeDelta;
                float nextValue = easeFunc(time + timeDelta);

                keyframes[i].time = time;
                keyframes[i].value = value;
                keyframes[i].weightedMode = WeightedMode.None;
                keyframes[i].inTangent = (value - prevValue) / timeDelta;
                keyframes[i].outTangent = (nextValue - value) / timeDelta;

                // Shifting the samples forward means each time is evaluated only once. After the
                // loop, value holds the sample taken one step past the last loop key, near time 1.
                prevValue = value;
                value = nextValue;
            }

            // The closing key sits at time 1 and uses the backward difference from the last loop
            // key as both tangents, so the curve leaves time 1 at the slope it arrived with.
            keyframes[DEFAULT_CURVE_PRECISION].time = 1.0f;
            keyframes[DEFAULT_CURVE_PRECISION].value = value;
            keyframes[DEFAULT_CURVE_PRECISION].weightedMode = WeightedMode.None;
            keyframes[DEFAULT_CURVE_PRECISION].inTangent = (value - prevValue) / timeDelta;
            keyframes[DEFAULT_CURVE_PRECISION].outTangent = keyframes[DEFAULT_CURVE_PRECISION].inTangent;

            return new AnimationCurve(keyframes);
        }

        /// <summary>
        /// This field is declared before the curve fields because static initializers run in
        /// textual order, so the buffer exists before the first CreateCurveFromEaseFunction call.
        /// </summary>
        private static Keyframe[] Keyframes = new Keyframe[DEFAULT_CURVE_PRECISION + 1];

        /// <summary>
        /// Each curve is built once when the class is initialized, all at the default precision.
        /// </summary>
        public static readonly AnimationCurve Smooth2StartEnd = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth2StartEnd);
        public static readonly AnimationCurve Smooth2Start = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth2Start);
        public static readonly AnimationCurve Smooth2End = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth2End);

        public static readonly AnimationCurve Smooth3StartEnd = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth3StartEnd);
        public static readonly AnimationCurve Smooth3Start = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth3Start);
        public static readonly AnimationCurve Smooth3End = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth3End);

        public static readonly AnimationCurve Smooth4StartEnd = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth4StartEnd);
        public static readonly AnimationCurve Smooth4Start = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth4Start);
        public static readonly AnimationCurve Smooth4End = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth4End);

        public static readonly AnimationCurve Smooth5StartEnd = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth5StartEnd);
        public static readonly AnimationCurve Smooth5Start = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth5Start);
        public static readonly AnimationCurve Smooth5End = CreateCurveFromEaseFunction(EaseUtils.EaseSmooth5End);
    }
}
