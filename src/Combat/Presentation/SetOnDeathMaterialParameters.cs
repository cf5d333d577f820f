/*
 * On enable, writes a base texture and a dissolve value of 1 into MaterialPropertyBlocks on every
 * Renderer under m_character. Renderers without a block get one shared cached block. Renderers
 * that already have a block keep their other properties, with only these two values overwritten.
 */
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class SetOnDeathMaterialParameters : MonoBehaviour
    {
        public GameObject m_character;
        
        /// <summary>
        /// Property IDs are looked up once and shared by all instances.
        /// </summary>
        private static int MATERIAL_BASE = Shader.PropertyToID("_Base");
        private static int MATERIAL_DISSOLVE = Shader.PropertyToID("_Dissolve");

        private float m_dissolve = 1.0f;
        public Texture m_baseTexture;
        private MaterialPropertyBlock m_PropertyBlock;
        private Renderer[] m_cachedRenderers;

        protected void OnEnable()
        {
            UpdateBlock ();
        }
        
        private void UpdateBlock ()
        {
            // The shared block is filled only when it is created, so it keeps the texture that
            // m_baseTexture held at the first enable.
            if (m_PropertyBlock == null)
            {
                m_PropertyBlock = new MaterialPropertyBlock();
                m_PropertyBlock.SetTexture(MATERIAL_BASE, m_baseTexture);
                m_PropertyBlock.SetFloat(MATERIAL_DISSOLVE, m_dissolve);
            }
            // Without a character nothing is applied, though the shared block is still built.
            if (m_character == null) return;

            // Renderers are gathered again on every enable, so children added later are included.
            m_cachedRenderers = m_character.GetComponentsInChildren<Renderer>();
                
            foreach (var renderer in m_cachedRenderers)
            {
                if (renderer == null) continue;
                if (!renderer.HasPropertyBlock())
                {
                    renderer.SetPropertyBlock(m_PropertyBlock);
                    continue;   
                }
                    
                // A fresh block is read back from the renderer so its existing values are merged,
                // not replaced.
                var propertyBlock = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(propertyBlock);
                    
                propertyBlock.SetTexture(MATERIAL_BASE, m_baseTexture);
                propertyBlock.SetFloat(MATERIAL_DISSOLVE, m_dissolve);
                    
                renderer.SetPropertyBlock(propertyBlock);
            }
        }
    }
}
