using UnityEngine;

namespace Assets.Code.Gfx.Physics
{
    /// <summary>
    /// Script for hosting a coroutine that requires the physics frame timing (use this for really large jumps, moon physics, super punches, etc)
    /// </summary>
    public class FixedUpdateCoroutineHostBhv : MonoBehaviour
    {
    }
}
