/*
 * An aspect ratio choice with fixed values, plus a struct describing one display by index, target,
 * resolution, device, window flag and monitor.
 */
using UnityEngine;

namespace Assets.Code.Rendering
{
    public enum ResolutionAspectRatio
    {
        AR_16x9 = 0,
        AR_16x10 = 1,
    }

    /// <summary>
    /// As a struct, a Display is copied whenever it is assigned or passed by value.
    /// </summary>
    public struct Display
    {
        public int index;
        public int targetX;
        public int targetY;
        public Vector2Int res;
        public string device;
        public bool hasWindow;
        public int monitorNumber;
    }
}
