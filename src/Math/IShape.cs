/*
 * Shape with a settable position and forward direction that answers both 2D and 3D containment,
 * reports its Unity Bounds and can be cloned.
 */
using System;

using UnityEngine;

namespace Assets.Code.Math
{
    public interface IShape : IArea, IVolume, ICloneable
    {
        void SetPosition(Vector3 pos);
        Vector3 GetPosition();

        void SetForward(Vector3 dir);
        Vector3 GetForward();

        Bounds GetBounds();
    }
}
