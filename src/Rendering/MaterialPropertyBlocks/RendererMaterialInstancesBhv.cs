/*
 * Renderer extension checks, plus a per-renderer component that keeps original, instanced and
 * unassigned material arrays. DoesSupportInstancing is false for ParticleSystemRenderer and for
 * renderers with a VisualEffect component, while DoesSupportMaterialPropertyOverrides rejects only
 * the VisualEffect case.
 */
using System.Collections.Generic;
using UnityEngine;
using Renderer = UnityEngine.Renderer;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    public static class RendererExtensions
    {
        public static bool DoesSupportInstancing(this Renderer renderer)
        {
            // Compares the exact runtime type, so only a renderer whose type is precisely
            // ParticleSystemRenderer matches.
            return renderer.GetType() != typeof(ParticleSystemRenderer) &&
                   !renderer.TryGetComponent(out UnityEngine.VFX.VisualEffect _);
        }

        public static bool DoesSupportMaterialPropertyOverrides(this Renderer renderer)
        {
            return !renderer.TryGetComponent(out UnityEngine.VFX.VisualEffect _);
        }
    }

    [ExecuteInEditMode]
    [RequireComponent(typeof(Renderer))]
    public class RendererMaterialInstancesBhv : MonoBehaviour
    {
        public static bool MaterialInstancingDisabled { get; set; }

        private enum DisabledModes
        {
            None,
            Disabled,
            DebugEnabled
        }

        public delegate void RenderMaterialInstancesEvent(RendererMaterialInstancesBhv instancesBhv);

        public static event RenderMaterialInstancesEvent OnMarkedToDestroy;

        public IReadOnlyList<Material> OriginalMaterials => m_OriginalMaterials;

        private Material[] m_OriginalMaterials;
        private Material[] m_InstancedMaterials;
        private Material[] m_UnassignedMaterials;
        private int[] m_OriginalMaterialsDirtyCount;
        private Renderer m_Renderer;
        private DisabledModes m_IsDisabledMode;

        /// <summary>
        /// Initialization is judged by the instanced array alone.
        /// </summary>
        private bool IsInitialized => m_InstancedMaterials != null;

        public bool IsDisabled => m_IsDisabledMode == DisabledModes.Disabled;

        public bool HasUnassignedMaterials => m_UnassignedMaterials != null;

        public bool MarkedToDestroy { get; private set; }

        /// <summary>
        /// Fetched lazily, and fetched again whenever the cached reference compares null in Unity's
        /// sense.
        /// </summary>
        private Renderer MyRenderer
        {
            get
            {
                if (m_Renderer == null)
                {
                    m_Renderer = GetComponent<Renderer>();
                }

                return m_Renderer;
            }
        }
    }
}
