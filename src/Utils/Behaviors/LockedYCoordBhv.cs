/*
 * Keeps the object's world Y at its Awake value by resetting it every Update, while X and Z move
 * freely.
 */
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class LockedYCoordBhv : MonoBehaviour
    {
        private float initialYValue_;

        void Awake()
        {
            initialYValue_ = gameObject.transform.position.y;
        }

        void Update()
        {
            Vector3 currentPosition = gameObject.transform.position;
            // Only Y is overwritten; the X and Z read this frame are written back unchanged.
            currentPosition.y = initialYValue_;
            gameObject.transform.position = currentPosition;
        }
    }
}
