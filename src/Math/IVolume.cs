using UnityEngine;

namespace Assets.Code.Math
{
    /// <summary>
    /// 3D containment test: whether a Vector3 position lies inside the volume.
    /// </summary>
    public interface IVolume
    {
        bool Contains(Vector3 pos);
    }
}
