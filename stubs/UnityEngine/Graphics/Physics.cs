// Stand-in for UnityEngine (PhysicsModule): colliders, rigidbodies and joints that keep their values; raycasts test box and sphere colliders geometrically; of the simulation only the trigger rule (OnTriggerEnter/OnTriggerExit at the fixed step).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        public Collider() { s_All.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => gameObject != null ? gameObject.GetComponentInParent<Rigidbody>() : null;

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Bounds lb = LocalBounds;
                if (t == null) return lb;
                Bounds b = new Bounds(t.TransformPoint(lb.min), Vector3.zero);
                Vector3 mn = lb.min, mx = lb.max;
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
                return b;
            }
        }
        // Ray against this collider in its local space (its own shape), world distances out.
        internal virtual bool LocalRaycast(Ray local, out float t, out Vector3 normal)
        {
            bool hit = LocalBounds.IntersectRay(local, out t);
            normal = -local.direction;
            return hit && LocalBounds.size != Vector3.zero;
        }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Transform t = transform;
            if (t == null || !enabled) return false;
            Vector3 lo = t.InverseTransformPoint(ray.origin);
            Vector3 scaled = t.InverseTransformVector(ray.direction);
            float scale = scaled.magnitude;
            if (scale == 0f) return false;
            if (!LocalRaycast(new Ray(lo, scaled), out float lt, out Vector3 ln)) return false;
            Vector3 p = t.TransformPoint(lo + scaled.normalized * lt);
            float dist = Vector3.Distance(ray.origin, p);
            if (dist > maxDistance) return false;
            hitInfo = new RaycastHit { m_Point = p, m_Normal = t.TransformDirection(ln).normalized, m_Distance = dist, m_Collider = this };
            return true;
        }
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
        internal override bool LocalRaycast(Ray local, out float t, out Vector3 normal)
        {
            normal = Vector3.zero;
            var b = LocalBounds;
            if (!b.IntersectRay(local, out t)) return false;
            Vector3 p = local.GetPoint(t) - center, e = b.extents;
            int axis = 0; float best = -1f;
            for (int i = 0; i < 3; i++) { float d = e[i] > 0f ? Math.Abs(p[i]) / e[i] : 0f; if (d > best) { best = d; axis = i; } }
            normal[axis] = Math.Sign(p[axis]) == 0 ? 1f : Math.Sign(p[axis]);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2f);
        internal override bool LocalRaycast(Ray local, out float t, out Vector3 normal)
        {
            normal = Vector3.zero; t = 0f;
            Vector3 oc = local.origin - center;
            float b = Vector3.Dot(oc, local.direction), c = oc.sqrMagnitude - radius * radius, disc = b * b - c;
            if (disc < 0f) return false;
            float s = (float)Math.Sqrt(disc);
            t = -b - s;
            if (t < 0f) t = -b + s;
            if (t < 0f) return false;
            normal = (local.GetPoint(t) - center).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds
        {
            get { Vector3 s = Vector3.one * radius * 2f; s[direction] = Math.Max(height, radius * 2f); return new Bounds(center, s); }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
        internal override bool LocalRaycast(Ray local, out float t, out Vector3 normal)
        {
            t = float.MaxValue; normal = Vector3.zero;
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.vertices; int[] tri = sharedMesh.triangles;
            bool any = false;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
                Vector3 p = Vector3.Cross(local.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-8f) continue;
                Vector3 s = local.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(local.direction, q) / det;
                if (w < 0f || u + w > 1f) continue;
                float d = Vector3.Dot(e2, q) / det;
                if (d >= 0f && d < t) { t = d; normal = Vector3.Cross(e1, e2).normalized; any = true; }
            }
            return any;
        }
    }

    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        // With no suspension simulated the wheel rests at its centre, turned by its steer angle.
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            Transform t = transform;
            pos = t != null ? t.TransformPoint(center) : center;
            quat = (t != null ? t.rotation : Quaternion.identity) * Quaternion.Euler(0f, steerAngle, 0f);
        }
    }


    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public Vector3 position { get => transform != null ? transform.position : Vector3.zero; set { if (transform != null) transform.position = value; } }
        public Quaternion rotation { get => transform != null ? transform.rotation : Quaternion.identity; set { if (transform != null) transform.rotation = value; } }
        public void MovePosition(Vector3 position) => this.position = position;
        public void MoveRotation(Quaternion rot) => rotation = rot;

        // Forces change the velocities at once (over one fixed step where the mode says so); nothing integrates them.
        Vector3 DeltaV(Vector3 f, ForceMode mode) => mode switch
        {
            ForceMode.Force => f / mass * Time.fixedDeltaTime,
            ForceMode.Acceleration => f * Time.fixedDeltaTime,
            ForceMode.Impulse => f / mass,
            _ => f,
        };
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += DeltaV(force, mode); }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += DeltaV(torque, mode); }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - this.position, force), mode);
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
    }
    public class FixedJoint : Joint { }
    public class CharacterJoint : Joint { }
    public class ConfigurableJoint : Joint { }

    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;
        public Vector3 point { get => m_Point; set => m_Point = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point;
        public Vector3 point => m_Point;
    }

    public class Collision
    {
        internal ContactPoint[] m_Contacts = Array.Empty<ContactPoint>();
        internal Collider m_Collider;
        public ContactPoint[] contacts => m_Contacts;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool autoSimulation { get; set; } = true;
        public static bool queriesHitTriggers { get; set; } = true;
        public static void SyncTransforms() { }

        // The trigger rule, run by the player loop at each fixed step after FixedUpdate: two enabled colliders on active objects,
        // one a trigger and one of them with a Rigidbody (not the same one), whose bounds begin to overlap each get OnTriggerEnter
        // with the other; when they stop overlapping, OnTriggerExit. A pair ended by a collider disabled, deactivated or
        // destroyed gets no exit, as in the engine.
        static List<(Collider, Collider)> s_overlaps = new List<(Collider, Collider)>();
        internal static void TriggerStep()
        {
            Collider.s_All.RemoveAll(c => c == null);
            var live = Collider.s_All.FindAll(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy);
            var bounds = live.ConvertAll(c => c.bounds);
            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (!(a.isTrigger || b.isTrigger) || (ra == null && rb == null) || ra == rb) continue;
                    Vector3 amin = bounds[i].min, amax = bounds[i].max, bmin = bounds[j].min, bmax = bounds[j].max;
                    if (amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z) now.Add((a, b));
                }
            foreach (var (a, b) in now)
                if (!s_overlaps.Contains((a, b))) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
            foreach (var (a, b) in s_overlaps)
                if (!now.Contains((a, b)) && live.Contains(a) && live.Contains(b)) { Send(a, "OnTriggerExit", b); Send(b, "OnTriggerExit", a); }
            s_overlaps = now;
        }
        // The message goes to every script on the collider's object (disabled ones too) and on its Rigidbody's object.
        static void Send(Collider self, string message, Collider other)
        {
            Rigidbody body = self.attachedRigidbody;
            foreach (GameObject go in body != null && body.gameObject != self.gameObject ? new[] { self.gameObject, body.gameObject } : new[] { self.gameObject })
                foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
                {
                    var m = Messages.Find(script.GetType(), message, 1);
                    if (m != null && script && script.m_awoken) Messages.Invoke(script, m, new object[] { other });
                }
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (direction == Vector3.zero) return hits;
            var ray = new Ray(origin, direction);
            Collider.s_All.RemoveAll(c => c == null);
            foreach (var c in Collider.s_All)
            {
                if (!c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) continue;
                if (c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var h = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = h.Count > 0 ? h[0] : default;
            return h.Count > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var h = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(h.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = h[i];
            return n;
        }
    }
}
