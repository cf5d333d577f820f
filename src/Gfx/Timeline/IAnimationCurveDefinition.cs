/*
 * A curve that gives a Vector3 offset for a given time, over a length reported by Duration.
 */
using UnityEngine;

namespace Assets.Code.Gfx.Timeline
{
    public interface IAnimationCurveDefinition
    {
        Vector3 EvaluateOffset(float time);
        float Duration { get; }
    }
}
