// Stand-in for FMODUnity: conversions from engine positions to FMOD's vectors and 3D attributes.
using FMOD;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new ATTRIBUTES_3D
        {
            position = pos.ToFMODVector(),
            forward = Vector3.forward.ToFMODVector(),
            up = Vector3.up.ToFMODVector(),
        };

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform) => new ATTRIBUTES_3D
        {
            position = transform.position.ToFMODVector(),
            forward = transform.forward.ToFMODVector(),
            up = transform.up.ToFMODVector(),
        };
    }
}
