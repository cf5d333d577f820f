/*
 * Holds one curve per axis, samples all three at the same time into a position offset, and reports
 * a length equal to the longest curve.
 */
using System;
using Assets.Code.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Code.Gfx.Timeline
{
    [Serializable]
    public class AnimationCurvesDefinition : IAnimationCurveDefinition
    {
        /// <summary>
        /// Public and serialized, so these curves are edited directly in the inspector of the asset
        /// that holds this definition.
        /// </summary>
        [SerializeField] public AnimationCurve xTranslation = new AnimationCurve();
        [SerializeField] public AnimationCurve yTranslation = new AnimationCurve();
        [SerializeField] public AnimationCurve zTranslation = new AnimationCurve();

        public Vector3 EvaluateOffset(float time)
        {
            return new Vector3( xTranslation.Evaluate(time),
                                yTranslation.Evaluate(time),
                                zTranslation.Evaluate(time));
        }

        public float Duration
        {
            get
            {
                float xDuration = AnimationCurveUtils.GetDuration(xTranslation);
                float yDuration = AnimationCurveUtils.GetDuration(yTranslation);
                float zDuration = AnimationCurveUtils.GetDuration(zTranslation);
                // E.g. axis durations of 0.5, 1.2 and 0.8 give 1.2.
                return Mathf.Max(xDuration, yDuration, zDuration);
            }
        }
    }
}
