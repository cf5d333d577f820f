// Stand-in for UnityEngine (JSONSerializeModule): JSON of the fields the engine serializes (public or [SerializeField]; arrays, lists, [Serializable] types, engine structs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || obj is IList) throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object o = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            // If the JSON at the top level is an array, string or number, the `as` cast gives
            // null, Apply does nothing and the new object keeps its defaults. Unity throws an
            // ArgumentException there because the JSON must represent an object.
            Apply(Parser.Parse(json) as Dictionary<string, object>, ref o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            object o = objectToOverwrite;
            Apply(Parser.Parse(json) as Dictionary<string, object>, ref o);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false)) continue;
                    if (!Serializable(f.FieldType)) continue;
                    yield return f;
                }
        }
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers pass this check. An array of arrays, a List of Lists or a List of
            // arrays all count as serializable here, while Unity's serializer skips such fields.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        // ---- writing ----
        static void Indent(StringBuilder sb, bool pretty, int depth) { if (pretty) { sb.Append('\n'); sb.Append(' ', depth * 4); } }
        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            if (obj is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            sb.Append('{');
            bool first = true;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                Indent(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) Indent(sb, pretty, depth);
            sb.Append('}');
        }
        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) { sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}'); return; }
            if (v == null)
            {
                if (t == typeof(string)) sb.Append("\"\"");
                else if (t.IsArray || typeof(IList).IsAssignableFrom(t)) sb.Append("[]");
                else sb.Append("{}");
                return;
            }
            switch (v)
            {
                case string s: WriteString(sb, s); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case float fl: sb.Append(fl.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case char c: sb.Append((int)c); return;
            }
            if (t.IsEnum || v.GetType().IsEnum) { sb.Append(System.Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (v.GetType().IsPrimitive) { sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (v is IList list)
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    Indent(sb, pretty, depth + 1);
                    WriteValue(sb, list[i], et, pretty, depth + 1);
                }
                if (list.Count > 0) Indent(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            WriteObject(sb, v, pretty, depth);
        }
        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: if (c < 32) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c); break;
                }
            }
            sb.Append('"');
        }

        // ---- reading ----
        static void Apply(Dictionary<string, object> data, ref object target)
        {
            if (data == null) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (!data.TryGetValue(f.Name, out var raw)) continue;
                f.SetValue(target, Convert(raw, f.FieldType, f.GetValue(target)));
            }
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
        }
        static object Convert(object raw, Type t, object existing)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (raw is Dictionary<string, object> d && d.TryGetValue("instanceID", out var id) && id is double n && n != 0)
                    foreach (var o in Object.LiveObjects()) if (o.GetInstanceID() == (int)n && t.IsInstanceOfType(o)) return o;
                return null;
            }
            if (t == typeof(string)) return raw as string ?? (raw == null ? "" : System.Convert.ToString(raw, CultureInfo.InvariantCulture));
            if (t.IsEnum) return Enum.ToObject(t, raw is double de ? (long)de : raw is string se && Enum.IsDefined(t, se) ? Enum.Parse(t, se) : 0L);
            if (t == typeof(bool)) return raw is bool b ? b : raw is double db && db != 0;
            if (t == typeof(char)) return raw is double dc ? (char)(int)dc : raw is string sc && sc.Length > 0 ? sc[0] : '\0';
            if (t.IsPrimitive) return System.Convert.ChangeType(raw is double dd ? dd : raw is bool bb ? (bb ? 1.0 : 0.0) : 0.0, t, CultureInfo.InvariantCulture);
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = raw as List<object> ?? new List<object>();
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(Convert(items[i], et, null), i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var it in items) l.Add(Convert(it, et, null));
                return l;
            }
            object o2 = existing ?? (t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true));
            Apply(raw as Dictionary<string, object>, ref o2);
            return o2;
        }

        sealed class Parser
        {
            readonly string s; int i;
            Parser(string s) { this.s = s; }
            internal static object Parse(string json)
            {
                var p = new Parser(json);
                var v = p.Value();
                p.Ws();
                if (p.i < p.s.Length) throw new ArgumentException("JSON parse error: unexpected content after the value.");
                return v;
            }
            void Ws() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
            Exception Err(string what) => new ArgumentException($"JSON parse error: {what} at {i}.");
            object Value()
            {
                Ws();
                if (i >= s.Length) throw Err("unexpected end");
                char c = s[i];
                if (c == '{')
                {
                    i++; var d = new Dictionary<string, object>();
                    Ws(); if (i < s.Length && s[i] == '}') { i++; return d; }
                    while (true)
                    {
                        Ws(); if (i >= s.Length || s[i] != '"') throw Err("expected a name");
                        string k = Str(); Ws();
                        if (i >= s.Length || s[i] != ':') throw Err("expected ':'");
                        i++; d[k] = Value(); Ws();
                        if (i < s.Length && s[i] == ',') { i++; continue; }
                        if (i < s.Length && s[i] == '}') { i++; return d; }
                        throw Err("expected ',' or '}'");
                    }
                }
                if (c == '[')
                {
                    i++; var l = new List<object>();
                    Ws(); if (i < s.Length && s[i] == ']') { i++; return l; }
                    while (true)
                    {
                        l.Add(Value()); Ws();
                        if (i < s.Length && s[i] == ',') { i++; continue; }
                        if (i < s.Length && s[i] == ']') { i++; return l; }
                        throw Err("expected ',' or ']'");
                    }
                }
                if (c == '"') return Str();
                if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
                if (s.Length - i >= 5 && string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
                if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
                int st = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                if (st == i || !double.TryParse(s.AsSpan(st, i - st), NumberStyles.Float, CultureInfo.InvariantCulture, out var num)) throw Err("bad value");
                return num;
            }
            string Str()
            {
                i++; var sb = new StringBuilder();
                while (i < s.Length && s[i] != '"')
                {
                    char c = s[i++];
                    if (c != '\\') { sb.Append(c); continue; }
                    if (i >= s.Length) break;
                    char e = s[i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u': sb.Append((char)System.Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                        default: sb.Append(e); break;
                    }
                }
                if (i >= s.Length) throw Err("unterminated string");
                i++;
                return sb.ToString();
            }
        }
    }
}
