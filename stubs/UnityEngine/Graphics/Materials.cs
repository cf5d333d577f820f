// Stand-in for UnityEngine (CoreModule): shaders, materials and property blocks that keep their values by property id.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Values kept per property id: floats/ints, vectors/colours, textures, matrices.
    internal sealed class PropertyStore
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        internal bool IsEmpty => floats.Count == 0 && vectors.Count == 0 && textures.Count == 0 && matrices.Count == 0;
        internal bool Has(int id) => floats.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id) || matrices.ContainsKey(id);
        internal void Clear() { floats.Clear(); vectors.Clear(); textures.Clear(); matrices.Clear(); }
        internal void CopyFrom(PropertyStore o)
        {
            Clear();
            foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in o.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in o.matrices) matrices[kv.Key] = kv.Value;
        }
        internal float F(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        internal Vector4 V(int id) => vectors.TryGetValue(id, out var v) ? v : Vector4.zero;
        internal Texture T(int id) => textures.TryGetValue(id, out var v) ? v : null;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly PropertyStore s_Globals = new PropertyStore();
        static readonly HashSet<string> s_Keywords = new HashSet<string>();

        // Properties this shader declares (name and default value), in order.
        readonly List<string> m_PropNames = new List<string>();
        readonly List<Vector4> m_PropDefaults = new List<Vector4>();


        public static int PropertyToID(string name)
        {
            name ??= "";
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) { id = s_Names.Count; s_Ids[name] = id; s_Names.Add(name); }
                return id;
            }
        }
        internal static string IDToName(int id) { lock (s_Ids) return id >= 0 && id < s_Names.Count ? s_Names[id] : ""; }

        // Shaders are assets; a name asked for the first time makes its shader.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Unity's Shader.Find returns null for a name it has no shader for. Here every
            // non-empty name gets a shader, made on first request and kept in s_Shaders.
            if (!s_Shaders.TryGetValue(name, out var s) || s == null) { s = new Shader { name = name }; s_Shaders[name] = s; }
            return s;
        }

        /// <summary>
        /// Nothing adds to m_PropNames, so every name gives -1 here. In Unity the shader's declared
        /// properties give real indices. The default getters below, and Material's fallback to
        /// them, therefore always yield 0 or a zero vector.
        /// </summary>
        public int FindPropertyIndex(string propertyName) => m_PropNames.IndexOf(propertyName);
        public float GetPropertyDefaultFloatValue(int propertyIndex) => propertyIndex >= 0 && propertyIndex < m_PropDefaults.Count ? m_PropDefaults[propertyIndex].x : 0f;
        public Vector4 GetPropertyDefaultVectorValue(int propertyIndex) => propertyIndex >= 0 && propertyIndex < m_PropDefaults.Count ? m_PropDefaults[propertyIndex] : Vector4.zero;

        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) => s_Keywords.Contains(keyword);

        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) { s_Globals.floats[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals.vectors[nameID] = value; }
        public static void SetGlobalColor(string name, Color value) => SetGlobalVector(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => SetGlobalVector(nameID, value);
        public static void SetGlobalTexture(string name, Texture value) => SetGlobalTexture(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) { s_Globals.textures[nameID] = value; }
        public static float GetGlobalFloat(string name) => s_Globals.F(PropertyToID(name));
        public static Color GetGlobalColor(string name) => s_Globals.V(PropertyToID(name));
        public static Color GetGlobalColor(int nameID) => s_Globals.V(nameID);
        public static Texture GetGlobalTexture(string name) => s_Globals.T(PropertyToID(name));
    }

    public class Material : Object
    {
        internal readonly PropertyStore m_Props = new PropertyStore();
        readonly List<string> m_Keywords = new List<string>();
        Shader m_Shader;
        int m_RenderQueue = -1;

        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (source == null) return;
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public string[] shaderKeywords
        {
            get => m_Keywords.ToArray();
            set { m_Keywords.Clear(); if (value != null) foreach (var k in value) if (!m_Keywords.Contains(k)) m_Keywords.Add(k); }
        }
        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// With no shader properties, this is true only for ids set on this material. Unity answers
        /// from the shader, so a property the shader declares is found before anything is set.
        /// </summary>
        public bool HasProperty(int nameID) => m_Props.Has(nameID) || (m_Shader != null && m_Shader.FindPropertyIndex(Shader.IDToName(nameID)) >= 0);

        Vector4 Default(int id) => m_Shader != null ? m_Shader.GetPropertyDefaultVectorValue(m_Shader.FindPropertyIndex(Shader.IDToName(id))) : Vector4.zero;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) { m_Props.floats[nameID] = value; }
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) { m_Props.vectors[nameID] = value; }
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) { m_Props.vectors[nameID] = value; }
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) { m_Props.textures[nameID] = value; }

        public float GetFloat(int nameID) => m_Props.floats.TryGetValue(nameID, out var v) ? v : Default(nameID).x;
        public Color GetColor(string name) => GetVector(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => GetVector(nameID);
        public Vector4 GetVector(int nameID) => m_Props.vectors.TryGetValue(nameID, out var v) ? v : Default(nameID);
        public Texture GetTexture(int nameID) => m_Props.T(nameID);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            m_Props.CopyFrom(mat.m_Props);
            shaderKeywords = mat.shaderKeywords;
            m_RenderQueue = mat.m_RenderQueue;
        }
    }


    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore m_Props = new PropertyStore();

        public bool isEmpty => m_Props.IsEmpty;
        public void Clear() => m_Props.Clear();
        public void CopyFrom(MaterialPropertyBlock other) => m_Props.CopyFrom(other.m_Props);

        public void SetFloat(int nameID, float value) { m_Props.floats[nameID] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Props.vectors[nameID] = value; }
        public void SetColor(int nameID, Color value) => SetVector(nameID, value);
        public void SetTexture(int nameID, Texture value) { m_Props.textures[nameID] = value; }

        public Texture GetTexture(int nameID) => m_Props.T(nameID);
    }
}
