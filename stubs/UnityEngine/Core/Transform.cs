// Stand-in for UnityEngine (CoreModule): the transform hierarchy: parenting, siblings, local and world pose composed through parents.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        internal Transform[] ChildrenSnapshot() => m_children.ToArray();
        internal void TakeOver(Transform old)
        {
            m_parent = old.m_parent;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
            foreach (var c in old.m_children) { c.m_parent = this; m_children.Add(c); }
            old.m_children.Clear();
            m_localPosition = old.m_localPosition; m_localRotation = old.m_localRotation; m_localScale = old.m_localScale;
        }

        public bool hasChanged { get; set; }

        // ---- local pose ----
        public virtual Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = Normalize(value); hasChanged = true; } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; hasChanged = true; } }

        static Quaternion Normalize(Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-12f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
        static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0f ? 0f : a.x / s.x, s.y == 0f ? 0f : a.y / s.y, s.z == 0f ? 0f : a.z / s.z);

        // ---- world pose ----
        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix { get { var m = Matrix4x4.TRS(localPosition, m_localRotation, m_localScale); return m_parent == null ? m : m_parent.localToWorldMatrix * m; } }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        // ---- point / vector conversion (each parent's scale, rotation, translation in turn) ----
        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t != null; t = t.m_parent) p = t.m_localRotation * Vector3.Scale(t.m_localScale, p) + t.localPosition;
            return p;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(m_localRotation) * (p - localPosition), m_localScale);
        }
        public Vector3 TransformVector(Vector3 v)
        {
            for (var t = this; t != null; t = t.m_parent) v = t.m_localRotation * Vector3.Scale(t.m_localScale, v);
            return v;
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (m_parent != null) v = m_parent.InverseTransformVector(v);
            return Div(Quaternion.Inverse(m_localRotation) * v, m_localScale);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        // ---- motion ----
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? TransformDirection(axis) : axis);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent || m_destroyed) return;
            if (p != null && (p == this || p.IsChildOf(this)))
            {
                Debug.LogError("Cannot set the parent of a transform to itself or to one of its children.");
                return;
            }
            var go = m_gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            var scene = go.SceneOf();
            var oldParent = m_parent;
            if (m_parent == null) SceneRegistry.RemoveRoot(go);
            else m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else { go.m_scene = scene; SceneRegistry.AddRoot(go); }
            if (worldPositionStays)
            {
                rotation = wr;
                localScale = m_parent == null ? ws : Div(ws, m_parent.lossyScale);
                position = wp;
            }
            OnParentChanged();
            hasChanged = true;
            bool nowActive = go.activeInHierarchy;
            if (!wasActive && nowActive) GameObject.ActivateTree(go);
            else if (wasActive && !nowActive) GameObject.DeactivateTree(go);
            if (!Loop.Deferring)
            {
                Notify(this, "OnTransformParentChanged", true);
                if (oldParent) Notify(oldParent, "OnTransformChildrenChanged", false);
                if (p) Notify(p, "OnTransformChildrenChanged", false);
            }
        }
        // The engine's transform messages, to the awake scripts of active objects.
        static void Notify(Transform t, string message, bool subtree)
        {
            if (!t.m_gameObject.activeInHierarchy) return;
            foreach (var c in t.m_gameObject.ComponentsSnapshot())
                if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Messages.Call(mb, message);
            if (subtree) foreach (var ch in t.ChildrenSnapshot()) Notify(ch, message, true);
        }
        internal virtual void OnParentChanged() { }
        internal void DetachFromParent()
        {
            if (m_parent != null) { m_parent.m_children.Remove(this); m_parent = null; }
        }
        public void DetachChildren() { foreach (var c in ChildrenSnapshot()) c.SetParent(null, true); }
        public bool IsChildOf(Transform parent)
        {
            if (parent == null) return false;
            for (var t = this; t != null; t = t.m_parent) if (t == parent) return true;
            return false;
        }
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                if (part == "..") next = cur.m_parent;
                else foreach (var c in cur.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
        List<Transform> Siblings => m_parent != null ? m_parent.m_children : SceneRegistry.RootTransforms(m_gameObject);
        public int GetSiblingIndex() { var s = Siblings; return s == null ? 0 : s.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) { SceneRegistry.SetRootIndex(m_gameObject, index); return; }
            var s = m_parent.m_children;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
            m_parent.OnChildrenReordered();
        }
        internal virtual void OnChildrenReordered() { }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        /// <summary>
        /// The loop walks a copy of the child list, so children added, removed or reordered during
        /// the loop do not change what it visits. Unity's enumerator reads the live children by
        /// index on each step.
        /// </summary>
        public IEnumerator GetEnumerator() => ChildrenSnapshot().GetEnumerator();
    }
}
