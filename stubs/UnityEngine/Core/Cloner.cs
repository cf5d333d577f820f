// Stand-in for UnityEngine (CoreModule): Instantiate as a deep copy of an object (and of a game object's children and components), references inside the copy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine
{
    internal sealed class Cloner
    {
        readonly Dictionary<Object, Object> m_map = new Dictionary<Object, Object>();
        readonly Dictionary<object, object> m_plain = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var c = new Cloner();
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = c.CloneAsset(original);
                copy.name = original.name + "(Clone)";
                copy.OnCloned(original);
                if (copy is ScriptableObject so) so.Created();
                return copy;
            }
            Loop.BeginDefer();
            try
            {
                var root = c.CloneTree(srcGo);
                root.name = srcGo.name + "(Clone)";
                foreach (var kv in new List<KeyValuePair<Object, Object>>(c.m_map))
                    if (kv.Key is Component sc && !(kv.Key is Transform)) c.CopyFields(sc, kv.Value, typeof(Component));
                foreach (var kv in new List<KeyValuePair<Object, Object>>(c.m_map)) kv.Value.OnCloned(kv.Key);
                var rt = root.transform;
                if (pos.HasValue)
                {
                    if (parent != null) rt.SetParent(parent, false);
                    rt.position = pos.Value; rt.rotation = rot.Value;
                }
                else if (parent != null)
                {
                    if (worldSpace) { rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; rt.localScale = srcGo.transform.lossyScale; }
                    rt.SetParent(parent, worldSpace);
                }
                if (root.m_activeSelf) Loop.DeferActivation(root);
                return c.m_map[original];
            }
            finally { Loop.EndDefer(); }
        }

        GameObject CloneTree(GameObject src)
        {
            var srcT = src.transform;
            var go = new GameObject(src.name, srcT is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag; go.layer = src.layer; go.hideFlags = src.hideFlags; go.isStatic = src.isStatic;
            m_map[src] = go;
            m_map[srcT] = go.transform;
            var t = go.transform;
            t.m_localPosition = srcT.m_localPosition; t.m_localRotation = srcT.m_localRotation; t.m_localScale = srcT.m_localScale;
            if (srcT is RectTransform) CopyFields(srcT, t, typeof(Transform));
            foreach (var sc in src.m_components)
            {
                if (sc is Transform || sc.m_destroyed) continue;
                Component.s_constructingFor = go;
                Component dc;
                try { dc = (Component)Activator.CreateInstance(sc.GetType(), true); }
                finally { Component.s_constructingFor = null; }
                dc.m_gameObject = go;
                dc.hideFlags = sc.hideFlags;
                if (sc is Behaviour sb) ((Behaviour)dc).m_enabled = sb.m_enabled;
                go.m_components.Add(dc);
                m_map[sc] = dc;
            }
            foreach (var child in srcT.m_children)
            {
                var cc = CloneTree(child.gameObject);
                SceneManagement.SceneRegistry.RemoveRoot(cc);
                cc.transform.m_parent = t;
                t.m_children.Add(cc.transform);
            }
            return go;
        }

        Object CloneAsset(Object src)
        {
            var type = src.GetType();
            Object dst;
            try { dst = (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { dst = (Object)RuntimeHelpers.GetUninitializedObject(type); dst.RegisterUninitialized(); }
            m_map[src] = dst;
            CopyFields(src, dst, typeof(Object));
            return dst;
        }

        // ---- fields ----
        static bool IsGameType(Type t) { var n = t.Assembly.GetName().Name; return n == "Assembly-CSharp" || n.Contains("Test"); }
        static FieldInfo[] Fields(Type type, Type stopAt)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != stopAt && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    bool game = IsGameType(t);
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Delegate).IsAssignableFrom(fi.FieldType) || fi.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (game)
                        {
                            bool serialized = (fi.IsPublic && !fi.IsInitOnly) || fi.IsDefined(typeof(SerializeField), false) || fi.IsDefined(typeof(SerializeReference), false);
                            if (!serialized) continue;
                        }
                        list.Add(fi);
                    }
                }
                f = list.ToArray();
                s_fields[type] = f;
                return f;
            }
        }

        // As the engine's copy goes through serialization, the source hears OnBeforeSerialize and the copy OnAfterDeserialize.
        void CopyFields(object src, object dst, Type stopAt)
        {
            if (src is ISerializationCallbackReceiver rs && !(src is UnityEventBase)) Guard(rs.OnBeforeSerialize);
            foreach (var fi in Fields(src.GetType(), stopAt))
            {
                object v = fi.GetValue(src);
                bool ok;
                object copy = CopyValue(v, fi.FieldType, IsGameType(fi.DeclaringType), out ok);
                if (ok) fi.SetValue(dst, copy);
            }
            if (dst is ISerializationCallbackReceiver rd && !(dst is UnityEventBase)) Guard(rd.OnAfterDeserialize);
        }
        static void Guard(Action a) { try { a(); } catch (Exception ex) { Debug.LogException(ex); } }

        object CopyValue(object v, Type declared, bool serializedOnly, out bool ok)
        {
            ok = true;
            if (v == null) return null;
            if (v is Object o) return m_map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate) { ok = false; return null; }
            if (t.IsValueType)
            {
                if (!NeedsDeepCopy(t)) return v;
                object box = v;
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(box, copy, typeof(ValueType));
                return copy;
            }
            if (m_plain.TryGetValue(v, out var done)) return done;
            if (v is UnityEventBase ue)
            {
                // Runtime listeners are not copied by the engine; persistent ones are, pointed at the copied objects.
                var copyEvent = (UnityEventBase)Activator.CreateInstance(t, true);
                foreach (var (target, method) in ue.m_persistent)
                    copyEvent.m_persistent.Add((target != null && m_map.TryGetValue(target, out var copied) ? copied : target, method));
                return m_plain[v] = copyEvent;
            }
            if (v is Array a)
            {
                var na = a.Rank == 1 ? Array.CreateInstance(t.GetElementType(), a.Length) : (Array)a.Clone();
                m_plain[v] = na;
                if (a.Rank == 1) for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), serializedOnly, out _), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                m_plain[v] = nl;
                foreach (var e in (IList)v) nl.Add(CopyValue(e, null, serializedOnly, out _));
                return nl;
            }
            if (serializedOnly && !t.IsDefined(typeof(SerializableAttribute), false)) { ok = false; return null; }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                m_plain[v] = nd;
                foreach (DictionaryEntry e in (IDictionary)v) nd[e.Key] = CopyValue(e.Value, null, serializedOnly, out _);
                return nd;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic" && v is IEnumerable)
            {
                // HashSet, Queue, Stack, LinkedList...: a new collection with the same elements.
                try { var nc = Activator.CreateInstance(t, v); return m_plain[v] = nc; } catch (MissingMethodException) { return v; }
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) return v;
            object n;
            try { n = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
            m_plain[v] = n;
            CopyFields(v, n, typeof(object));
            return n;
        }

        static readonly Dictionary<Type, bool> s_deep = new Dictionary<Type, bool>();
        static bool NeedsDeepCopy(Type t)
        {
            lock (s_deep)
            {
                if (s_deep.TryGetValue(t, out bool d)) return d;
                s_deep[t] = false;
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!fi.FieldType.IsPrimitive && !fi.FieldType.IsEnum && fi.FieldType != typeof(string) && (!fi.FieldType.IsValueType || NeedsDeepCopy(fi.FieldType))) { d = true; break; }
                s_deep[t] = d;
                return d;
            }
        }
    }
}
