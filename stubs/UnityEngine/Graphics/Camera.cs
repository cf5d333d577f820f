// Stand-in for UnityEngine (CoreModule): cameras whose projections are computed from their transform, lens and the screen; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        float? m_Aspect;
        Matrix4x4? m_Projection;

        public Camera() { s_All.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        public Rect pixelRect
        {
            get { float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height; return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h); }
            set { float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height; m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
        }
        public int pixelWidth => Math.Max(1, (int)Math.Round(pixelRect.width));
        public int pixelHeight => Math.Max(1, (int)Math.Round(pixelRect.height));
        public float aspect { get => m_Aspect ?? (float)pixelWidth / pixelHeight; set => m_Aspect = value; }

        public Matrix4x4 worldToCameraMatrix
        {
            get { Transform t = transform; return t == null ? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) : Matrix4x4.TRS(t.position, t.rotation, new Vector3(1f, 1f, -1f)).inverse; }
        }
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                if (orthographic) { float h = orthographicSize, w = h * aspect; return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane); }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set => m_Projection = value;
        }

        public static Camera main
        {
            get
            {
                foreach (var c in s_All)
                    if (c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public static Camera current { get; internal set; }
        public static Camera[] allCameras
        {
            get
            {
                s_All.RemoveAll(c => c == null);
                var l = new List<Camera>();
                foreach (var c in s_All) if (c.isActiveAndEnabled) l.Add(c);
                l.Sort((a, b) => a.depth.CompareTo(b.depth));
                return l.ToArray();
            }
        }

        // Viewport (0..1, z = distance along the view axis) to camera-local position (Unity axes: +z forward).
        Vector3 ViewportToLocal(Vector3 v)
        {
            float x = v.x * 2f - 1f, y = v.y * 2f - 1f;
            if (orthographic) return new Vector3(x * orthographicSize * aspect, y * orthographicSize, v.z);
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector3(x * tan * aspect * v.z, y * tan * v.z, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return ViewportToScreenPoint(v);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = ViewportToLocal(position);
            return t == null ? local : t.position + t.rotation * local;
        }
        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform t = transform;
            Vector3 origin, dir;
            if (orthographic) { origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)); dir = t != null ? t.forward : Vector3.forward; }
            else { origin = t != null ? t.position : Vector3.zero; dir = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f)) - origin; }
            return new Ray(origin, dir);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // The six planes (left, right, bottom, top, near, far) facing inwards.
        internal Plane[] FrustumPlanes()
        {
            Vector3 C(float x, float y, float d) => ViewportToWorldPoint(new Vector3(x, y, d));
            float n = nearClipPlane, f = farClipPlane;
            Vector3 n00 = C(0, 0, n), n10 = C(1, 0, n), n01 = C(0, 1, n), n11 = C(1, 1, n);
            Vector3 f00 = C(0, 0, f), f10 = C(1, 0, f), f01 = C(0, 1, f), f11 = C(1, 1, f);
            Vector3 fwd = transform != null ? transform.forward : Vector3.forward;
            var planes = new[]
            {
                new Plane(n00, n01, f01), new Plane(n10, n11, f11),
                new Plane(n00, n10, f10), new Plane(n01, n11, f11),
                new Plane(fwd, n00), new Plane(-fwd, f00),
            };
            Vector3 inside = C(0.5f, 0.5f, (n + f) * 0.5f);
            for (int i = 0; i < planes.Length; i++) if (planes[i].GetDistanceToPoint(inside) < 0f) planes[i] = planes[i].flipped;
            return planes;
        }
        internal bool SeesBounds(Bounds b) => GeometryUtility.TestPlanesAABB(FrustumPlanes(), b);
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) => camera.FrustumPlanes();
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            var p = camera.FrustumPlanes();
            // Copies as many planes as both arrays can hold. Unity instead throws when planes does
            // not hold exactly six.
            Array.Copy(p, planes, Math.Min(p.Length, planes.Length));
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (var p in planes)
            {
                Vector3 n = p.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }

    // Screen and rectangle conversions for UI (UIModule), from the camera's projection.
    public sealed class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float vdot = Vector3.Dot(ray.direction, plane.normal);
            if (Math.Abs(vdot) < 1e-6f) return false;
            float enter = (-Vector3.Dot(ray.origin, plane.normal) - plane.distance) / vdot;
            if (enter < 0f && cam != null) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
