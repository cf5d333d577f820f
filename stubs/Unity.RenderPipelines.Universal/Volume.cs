// Stand-in for Unity.RenderPipelines.Universal (render-pipeline core): volumes, their profiles and components; the values are kept and nothing is blended or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();



        public bool Has(Type type) => components.Exists(c => c != null && c.GetType() == type);

        public bool TryGet<T>(Type type, out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c != null && c.GetType() == type) { component = (T)c; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        [Range(0f, 1f)] public float weight = 1f;
        [SerializeField] private VolumeProfile m_SharedProfile;
        private VolumeProfile m_InternalProfile;

        public VolumeProfile sharedProfile
        {
            get => m_SharedProfile;
            set { m_SharedProfile = value; m_InternalProfile = null; }
        }

        /// <summary>This volume's own copy of the shared profile, made on first use, so changing it leaves the shared one as it was.</summary>
        public VolumeProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = ScriptableObject.CreateInstance<VolumeProfile>();
                    if (m_SharedProfile != null)
                    {
                        m_InternalProfile.name = m_SharedProfile.name;
                        foreach (var item in m_SharedProfile.components)
                        {
                            if (item == null) continue;
                            // Each copy takes only active and name, where URP instantiates the
                            // whole component with its parameters.
                            var copy = (VolumeComponent)ScriptableObject.CreateInstance(item.GetType());
                            copy.active = item.active;
                            copy.name = item.name;
                            m_InternalProfile.components.Add(copy);
                        }
                    }
                }
                return m_InternalProfile;
            }
            set => m_InternalProfile = value;
        }
    }
}
