/*
 * Receives values sampled for the curve identified by CurveId, and is told when a timeline takes
 * or releases control.
 */
using UnityEngine;

namespace Assets.Code.Gfx
{
    public interface IAnimationCurveReceiver
    {
        int CurveId { get; }
        void UpdateCurveValue(float value);
        void OnTimelineControlChanged(float value, bool isTimelineControlled);
    }
}
