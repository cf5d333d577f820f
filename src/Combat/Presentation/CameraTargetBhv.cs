/*
 * Per-object weight and radius that CameraZoomInTargetGroup passes on when it adds this transform
 * to the target group.
 */
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class CameraTargetBhv : MonoBehaviour
    {
        public float weight = 1f;
        public float radius = 0.25f;
    }
}
