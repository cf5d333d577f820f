/*
 * Curve sampled by a parameter t for position and tangent, with nearest-point queries and a length
 * estimate whose precision defaults to 50.
 */
using UnityEngine;

namespace Assets.Code.Math.Curves
{
    public interface ICurve
    {
        Vector3 GetValue(float t);

        Vector3 GetTangent(float t);

        Vector3 GetClosestValue(Vector3 point);

        float GetClosestT(Vector3 point);

        float GetApproxLength(int precision = 50);
    }
}
