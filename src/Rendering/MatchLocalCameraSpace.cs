using UnityEngine;

namespace Assets.Code.Rendering
{
    [ExecuteInEditMode]
    public class MatchLocalCameraSpace : MonoBehaviour
    {
        public Camera localCamera;
        public Transform toMatch;

        // Update is called once per frame
        void Update()
        {
            if (localCamera != null && toMatch != null)
            {
                // Viewport coordinates from the main camera carry the point over to the local
                // camera's screen space.
                var viewPos = Camera.main.WorldToViewportPoint(toMatch.position);

                // Depth is zeroed, so the result lies at the local camera's position depth rather
                // than at the original distance.
                viewPos.z = 0;
                var worldPos = localCamera.ViewportToWorldPoint(viewPos);
                transform.position = worldPos;
            }
        }
    }
}
