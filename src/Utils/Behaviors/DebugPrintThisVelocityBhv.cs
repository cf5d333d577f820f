/*
 * Records the change in world Z position from one frame to the next in thisVelocityZ, measured per
 * frame rather than per second.
 */
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class DebugPrintThisVelocityBhv : MonoBehaviour
    {
        float previousPositionZ = 0.0f;
        float currentPositionZ = 0.0f;
        float thisVelocityZ = 0.0f;

        void Start()
        {
            previousPositionZ = transform.position.z;
        }

        void Update()
        {
            currentPositionZ = this.transform.position.z;

            if (currentPositionZ == previousPositionZ)
            {
                thisVelocityZ = 0.0f;
            }
            else
            {
                // Moving from z 10 to z 10.5 in one frame gives 0.5, whatever the frame's length.
                thisVelocityZ = currentPositionZ - previousPositionZ;
            }

            previousPositionZ = currentPositionZ;
        }
    }
}
