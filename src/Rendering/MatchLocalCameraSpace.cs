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

                // Depth is set to the local camera's near clip plane, so the result lies just in
                // front of the local camera rather than at the original distance.
                viewPos.z = localCamera.nearClipPlane;
                var worldPos = localCamera.ViewportToWorldPoint(viewPos);
                transform.position = worldPos;
            }
        }
    }
}
