/*
 * Caches shader property IDs and offers helpers that set them either globally or on one material.
 * SetCameraProps derives the far clip plane rectangle from the camera's field of view, aspect and
 * far distance. It gives the rectangle's bottom-left corner relative to the camera, plus its
 * full-width and full-height vectors, so a shader can reach any point on it as corner + u * right
 * + v * up.
 */
using UnityEngine;

namespace Assets.Code
{
    public static class ShaderProp
    {
        public const string FLIP_LIGHT = "_FlipShadow";
        /// <summary>
        /// Resolving the IDs once, when the class loads, avoids repeated string lookups on every
        /// set call.
        /// </summary>
        public static int GlobalNearOutlineWidth = Shader.PropertyToID("_GlobalNearOutlineWidth");
        public static int GlobalFarOutlineWidth = Shader.PropertyToID("_GlobalFarOutlineWidth");

        #region Shader Globals
        public static int globalShadowColor = Shader.PropertyToID("_GlobalShadowColor");
        public static void SetGlobalShadowColor(Color color)
            => Shader.SetGlobalColor(globalShadowColor, color);
        public static Color GlobalShadowColor
        {
            get => Shader.GetGlobalColor(globalShadowColor);
            set => Shader.SetGlobalColor(globalShadowColor, value);
        }
        #endregion

        #region PostProcessing Props
        public static int CameraPosition = Shader.PropertyToID("_CameraPosition");
        public static int ViewportCorner = Shader.PropertyToID("_ViewportCorner");
        public static int ViewportRight = Shader.PropertyToID("_ViewportRight");
        public static int ViewportUp = Shader.PropertyToID("_ViewportUp");

        public static void SetCameraProps(this Camera camera, Material mat = null)
        {
            Vector3 cameraRight = camera.transform.right;
            Vector3 cameraUp = camera.transform.up;
            Vector3 cameraForward = camera.transform.forward;

            // Example: a 60° FOV, aspect 2 and far plane 100 give half-height tan 30° ≈ 0.577 and
            // half-width ≈ 1.155, so far_yV is up * 57.7 and far_xV is right * 115.5.
            float halfTanFOV = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspectTanFOV = halfTanFOV * camera.aspect;

            Vector3 far_zV = cameraForward * camera.farClipPlane;
            Vector3 far_xV = cameraRight * aspectTanFOV * camera.farClipPlane;
            Vector3 far_yV = cameraUp * halfTanFOV * camera.farClipPlane;

            // Unity's bool check sends a null or destroyed material down the global path instead.
            if (mat)
            {
                mat.SetVector(ShaderProp.CameraPosition, camera.transform.position);
                mat.SetVector(ShaderProp.ViewportCorner, far_zV - far_xV - far_yV);
                mat.SetVector(ShaderProp.ViewportRight, far_xV * 2.0f);
                mat.SetVector(ShaderProp.ViewportUp, far_yV * 2.0f);
            }
            else
            {
                Shader.SetGlobalVector(ShaderProp.CameraPosition, camera.transform.position);
                Shader.SetGlobalVector(ShaderProp.ViewportCorner, far_zV - far_xV - far_yV);
                Shader.SetGlobalVector(ShaderProp.ViewportRight, far_xV * 2.0f);
                Shader.SetGlobalVector(ShaderProp.ViewportUp, far_yV * 2.0f);
            }
        }
        #endregion
    }
}
