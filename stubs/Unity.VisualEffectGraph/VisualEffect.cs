// Stand-in for Unity.VisualEffectGraph: VisualEffect keeps the exposed property values set on it by name and simulates no particles.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector3> m_vector3s = new Dictionary<string, Vector3>();
        private readonly Dictionary<string, Vector4> m_vector4s = new Dictionary<string, Vector4>();

        public bool HasVector3(string name) => name != null && m_vector3s.ContainsKey(name);

        public void SetFloat(string name, float f) { if (name != null) m_floats[name] = f; }
        public void SetVector3(string name, Vector3 v) { if (name != null) m_vector3s[name] = v; }
        public void SetVector4(string name, Vector4 v) { if (name != null) m_vector4s[name] = v; }

    }
}
