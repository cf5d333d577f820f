/*
 * Registers renderers with the shared instance registry and, when asked for visible ones, leaves
 * out sprites whose alpha is at or below a threshold.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class WriteToDepthInstance : MonoBehaviourInstances<WriteToDepthInstance>
{
    /// <summary>
    /// E.g. at 0.5 a sprite with alpha 0.5 is dropped while one at 0.51 is kept.
    /// </summary>
    [Range(0,1)]
    [SerializeField]
    private float m_alphaThreshold;

    void Start()
    {
        RemoveNullRenderers();
    }

    [ContextMenu("Remove Null Renderers")]
    public void RemoveNullRenderers()
    {
        // Unity's overloaded comparison treats destroyed renderers as null, so these are dropped
        // as well.
        CachedRenderers = CachedRenderers.Where(r => r != null).ToArray();
    }
    
    public override void GetVisibleRenderers(ref System.Collections.Generic.List<Renderer> collection)
    {
        if (CachedRenderers != null)
        {
            for(int i = 0;i < CachedRenderers.Length;++i)
            {
                if(CachedRenderers[i].isVisible)
                {
                    var spr = CachedRenderers[i] as SpriteRenderer;
                    // Renderers that are not sprites fail the cast and are added whenever visible.
                    if (spr != null && spr.color.a <= m_alphaThreshold)
                    {
                        continue;
                    }
                    
                    collection.Add(CachedRenderers[i]);
                }
            }
        }
    }
}
