/*
 * Keeps a static registry of enabled components for each subclass type T, so a caller can gather
 * the currently visible renderers of all of them in one call. Each instance fills its renderer
 * cache in Awake if it was not assigned, joins the registry in OnEnable and leaves it in
 * OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode][ExecuteAlways]
public class MonoBehaviourInstances<T> : MonoBehaviour where T : MonoBehaviour
{
    private const int INSTANCE_BUFFER_COUNT = 64;
    /// <summary>
    /// Static per closed generic type, so each subclass has its own list; 64 is only the initial
    /// capacity.
    /// </summary>
    public static List<MonoBehaviourInstances<T>> Instances { get; private set; } = new List<MonoBehaviourInstances<T>>(INSTANCE_BUFFER_COUNT);
    public Renderer MainRenderer;
    public Renderer[] CachedRenderers;

    /// <summary>
    /// Appends to the caller's list without clearing it.
    /// </summary>
    public static void GetVisibleRenderersFromInstances(ref List<Renderer> collection)
    {
        for (int i = 0; i < Instances.Count; i++)
        {
            Instances[i].GetVisibleRenderers(ref collection);
        }
    }

    void Awake()
    {
        if (MainRenderer == null)
        {
            MainRenderer = GetComponent<Renderer>();
        }
        // Filled only from children active at Awake; renderers activated later are not added.
        if (CachedRenderers == null || CachedRenderers.Length == 0)
        {
            CachedRenderers = GetComponentsInChildren<Renderer>(false);
        }
    }

    void OnEnable()
    {
        Instances.Add(this);
    }

    void OnDisable()
    {
        Instances.Remove(this);
    }

    public virtual void GetVisibleRenderers(ref List<Renderer> collection)
    {
        if (CachedRenderers != null)
        {
            for(int i = 0;i < CachedRenderers.Length;++i)
            {
                if(CachedRenderers[i].isVisible)
                {
                    collection.Add(CachedRenderers[i]);
                }
            }
        }
    }
}

public class OutlineInstance : MonoBehaviourInstances<OutlineInstance>
{
}
