/*
 * Maps a progress value t, normally in [0,1], to eased progress through float extension methods
 * that share no state. Each curve family has a Start form and an End form that mirrors it as 1 -
 * Start(1 - t). Its StartEnd form runs Start over the first half and End over the second half,
 * each squeezed to half height, so the two halves meet at 0.5 when t is 0.5.
 */
using System;
using UnityEngine;

namespace Assets.Code.Math
{
    /// <summary>
    /// Extension functions to more easily work with easing operations in C#
    /// </summary>
    public static class EaseUtils
    {
        public static float Linear(this float t)
        {
            return t;
        }

        public static float Sqrt(this float t)
        {
            return Mathf.Sqrt(t);
        }

        /// <summary>
        /// Mathf.Pow with a non-integer exponent returns NaN for a negative base, so this cube root
        /// only holds for t &gt;= 0.
        /// </summary>
        public static float Cbrt(this float t)
        {
            return Mathf.Pow(t, 1.0f / 3.0f);
        }

        public static float EaseCircStart(this float t)
        {
            // For t outside [-1,1], 1 - t squared goes negative and the square root gives NaN; t =
            // 0.6 gives 1 - sqrt(0.64) = 0.2.
            return 1.0f - Sqrt(1.0f - MathUtils.Squared(t));
        }

        public static float EaseCircEnd(this float t)
        {
            return 1.0f - EaseCircStart(1.0f - t);
        }

        public static float EaseCircStartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return EaseCircStart(2.0f * t) * 0.5f;
            }
            return 0.5f + 0.5f * EaseCircEnd(2.0f * t - 1.0f);
        }

        public static float EaseElasticStart(this float t)
        {
            // The 2^(10(t-1)) envelope grows from about 0.001 at t = 0 to 1 at t = 1. The sine has
            // period 0.3 and a quarter-period shift, so at t = 1 the sine is -1 and the result is
            // exactly 1; at t = 0 the result is about -0.0005 rather than 0.
            float t1 = t - 1;
            return -Mathf.Pow(2, 10 * t1) * Mathf.Sin((t1 - 0.3f / 4) * 2 * Mathf.PI / 0.3f);
        }

        public static float EaseElasticEnd(this float t)
        {
            return 1.0f - EaseElasticStart(1.0f - t);
        }

        public static float EaseElasticStartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return EaseElasticStart(2.0f * t) * 0.5f;
            }
            return 0.5f + 0.5f * EaseElasticEnd(2.0f * t - 1.0f);
        }

        public static float EaseExpoStart(this float t)
        {
            // Without this guard, t = 0 would give 2^-10, about 0.001, instead of 0; the guard
            // also lets EaseExpoEnd reach exactly 1 at t = 1.
            if (t == 0)
            {
                return 0;
            }
            return Mathf.Pow(2.0f, 10.0f * (t - 1.0f));
        }

        public static float EaseExpoEnd(this float t)
        {
            return 1.0f - EaseExpoStart(1.0f - t);
        }

        public static float EaseExpoStartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return EaseExpoStart(2.0f * t) * 0.5f;
            }
            return 0.5f + 0.5f * EaseExpoEnd(2.0f * t - 1.0f);
        }

        public static float EaseSmooth2Start(this float t)
        {
            return MathUtils.Squared(t);
        }

        public static float EaseSmooth2End(this float t)
        {
            return 1.0f - MathUtils.Squared(1.0f - t);
        }

        public static float EaseSmooth2StartEnd(this float t)
        {
            if (t < 0.5f)
            {
                // Same as EaseSmooth2Start(2t) * 0.5; t = 0.25 gives 0.5 squared times 0.5 =
                // 0.125.
                return (MathUtils.Squared(2.0f * t) * 0.5f);
            }
            return 0.5f + 0.5f * EaseSmooth2End(2.0f * t - 1.0f);
        }

        public static float EaseSmooth3Start(this float t)
        {
            return MathUtils.Cubed(t);
        }

        public static float EaseSmooth3End(this float t)
        {
            return 1.0f - MathUtils.Cubed(1.0f - t);
        }

        public static float EaseSmooth3StartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return (MathUtils.Cubed(2.0f * t) * 0.5f);
            }
            return 0.5f + 0.5f * EaseSmooth3End(2.0f * t - 1.0f);
        }

        public static float EaseSmooth4Start(this float t)
        {
            return t * t * t * t;
        }

        public static float EaseSmooth4End(this float t)
        {
            return 1.0f - EaseSmooth4Start(1.0f - t);
        }

        public static float EaseSmooth4StartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return (EaseSmooth4Start(2.0f * t) * 0.5f);
            }
            return 0.5f + 0.5f * EaseSmooth4End(2.0f * t - 1.0f);
        }

        public static float EaseSmooth5Start(this float t)
        {
            return t * t * t * t * t;
        }

        public static float EaseSmooth5End(this float t)
        {
            return 1.0f - EaseSmooth5Start(1.0f - t);
        }

        public static float EaseSmooth5StartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return (EaseSmooth5Start(2.0f * t) * 0.5f);
            }
            return 0.5f + 0.5f * EaseSmooth5End(2.0f * t - 1.0f);
        }

        public static float EaseSineStart(this float t)
        {
            return 1.0f - Mathf.Cos(t * Mathf.PI * 0.5f);
        }

        public static float EaseSineEnd(this float t)
        {
            return 1.0f - EaseSineStart(1.0f - t);
        }

        public static float EaseSineStartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return (EaseSineStart(2.0f * t) * 0.5f);
            }
            return 0.5f + 0.5f * EaseSineEnd(2.0f * t - 1.0f);
        }

        public static float EaseBackStart(this float t)
        {
            // Equals (s+1)t^3 - s t^2 with s = 1.70158, so it dips below zero before rising: about
            // -0.088 at t = 0.5, back to zero near t = 0.63, and 1 at t = 1.
            return (MathUtils.Squared(t) * (2.70158f * t - 1.70158f));
        }

        public static float EaseBackEnd(this float t)
        {
            return 1.0f - EaseBackStart(1.0f - t);
        }

        public static float EaseBackStartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return (EaseBackStart(2.0f * t) * 0.5f);
            }
            return 0.5f + 0.5f * EaseBackEnd(2.0f * t - 1.0f);
        }

        public static float EaseBounceStart(this float t)
        {
            // Works on the mirrored value u = 1 - t and picks one of four parabolic arcs by
            // comparing u with 1, 2 and 2.5 over 2.75. Each arc is 7.5625(u - c)^2 + k, where
            // 7.5625 is 2.75 squared, and the result is 1 minus that arc. t = 1 gives u = 0 and
            // returns 1; t = 0 lands in the last arc with u - c = 0.125/2.75 and returns 0.
            if (1.0f - t < (1.0f / 2.75f))
            {
                return 1.0f - (7.5625f * MathUtils.Squared(1.0f - t));
            }
            else if (1.0f - t < (2.0f / 2.75f))
            {
                return 1 - (7.5625f * MathUtils.Squared(1.0f - t - (1.5f / 2.75f)) + 0.75f);
            }
            else if (1.0f - t < (2.5f / 2.75f))
            {
                return 1 - (7.5625f * MathUtils.Squared(1.0f - t - (2.25f / 2.75f)) + 0.9375f);
            }
            else
            {
                return 1 - (7.5625f * MathUtils.Squared(1.0f - t - (2.625f / 2.75f)) + 0.984375f);
            }
        }

        public static float EaseBounceEnd(this float t)
        {
            // Start already evaluates its arcs at 1 - t, so this mirror applies the arcs to t
            // itself.
            return 1.0f - EaseBounceStart(1.0f - t);
        }

        public static float EaseBounceStartEnd(this float t)
        {
            if (t < 0.5f)
            {
                return (EaseBounceStart(2.0f * t) * 0.5f);
            }
            return 0.5f + 0.5f * EaseBounceEnd(2.0f * t - 1.0f);
        }
    }
}
