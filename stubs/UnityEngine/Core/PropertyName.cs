// Stand-in for UnityEngine (CoreModule): PropertyName, a string key compared by an id taken from the string.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct PropertyName : IEquatable<PropertyName>
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_names = new List<string> { "" };
        internal int id;

        public PropertyName(string name)
        {
            name ??= "";
            lock (s_ids)
            {
                if (name.Length == 0) id = 0;
                else if (!s_ids.TryGetValue(name, out id)) { id = s_names.Count; s_names.Add(name); s_ids[name] = id; }
            }
        }
        public static bool operator ==(PropertyName lhs, PropertyName rhs) => lhs.id == rhs.id;
        public static bool operator !=(PropertyName lhs, PropertyName rhs) => lhs.id != rhs.id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is PropertyName p && p.id == id;
        public bool Equals(PropertyName other) => other.id == id;
        /// <summary>
        /// The stored name comes back here with no id; Unity's PropertyName.ToString appends a
        /// colon and the id to the name.
        /// </summary>
        public override string ToString() { lock (s_ids) return id >= 0 && id < s_names.Count ? s_names[id] : id.ToString(); }
    }
}
