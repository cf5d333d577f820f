/*
 * Layers named material property overrides onto the renderers under this object, mostly through
 * per-material MaterialPropertyBlocks. It also inherits overrides from the nearest ancestor
 * component of the same type unless m_IgnoreParentOverrides is set. Callers add, reweight or drop
 * overrides through AddOverride, SetOverrideWeight and RemoveOverride, which only store
 * MaterialPropertyData and raise dirty flags; the real work happens in the render pipeline's
 * beginFrameRendering callback, at most once per rendered frame. That callback re-applies to all
 * owned renderers when this component, its parent or pending removals call for it, and otherwise
 * only catches up renderers that were invisible and have become visible. Renderers owned by a
 * nested component of this type are left out of this one's list, and applied removals stay
 * readable through RemovedProperties until the next frame begins.
 */
using System;
using System.Collections.Generic;

using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Utils;

using UnityEngine;
using UnityEngine.Rendering;

using Profiler = Unity.Profiling.ProfilerMarker;
using ProfilerCategory = Unity.Profiling.ProfilerCategory;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class MaterialPropertyBhv : MonoBehaviour
{
    /// <summary>
    /// Kind of value an override carries; in this class only KEYWORD is examined, both to gate
    /// keyword writes and to decide whether the material array is written back to the renderer.
    /// </summary>
    public enum MaterialPropertyType
    {
        FLOAT,
        VECTOR4,
        COLOR,
        TEXTURE,
        KEYWORD,
        BOOLEAN,
        POSITION,
    }

    /// <summary>
    /// When false, KEYWORD data is skipped in ApplyMPBToRenderer while every other kind still
    /// applies.
    /// </summary>
    private bool m_KeywordChangesEnabled = true;

    /// <summary>
    /// Checked by DoesFilterMatch in AddOverride, so overrides that fail it are never stored, and
    /// also passed to every MaterialPropertyData.Apply call.
    /// </summary>
    public string m_filter;

    /// <summary>
    /// When set, the parent's overrides, removals and dirty state are all ignored and this
    /// component acts as a root.
    /// </summary>
    [SerializeField]
    private bool m_IgnoreParentOverrides;
    /// <summary>
    /// Only forwarded to MaterialPropertyData.Apply; this class does not read it otherwise.
    /// </summary>
    [SerializeField]
    private bool m_fixColorTruncation;

    /// <summary>
    /// One MaterialPropertyData per property name; every override for that name, with its priority
    /// and weight, is handed to the same entry.
    /// </summary>
    private Dictionary<string, MaterialPropertyData> m_propertyOverrideData = new Dictionary<string, MaterialPropertyData>();
    /// <summary>
    /// Per renderer in play mode, the array that overrides are written into: the renderer's
    /// instanced materials if it supports instancing, otherwise its shared array. Filled lazily by
    /// Apply(Renderer, bool) and reused by ClearRenderer.
    /// </summary>
    private Dictionary<Renderer, Material[]> m_materialInstancesCache = new Dictionary<Renderer, Material[]>();
    /// <summary>
    /// Shared materials captured the first time a renderer is touched in play mode, before reading
    /// materials instances them, so ClearRenderer can put the originals back.
    /// </summary>
    private Dictionary<Renderer, IReadOnlyList<Material>> m_materialSharedCache = new Dictionary<Renderer, IReadOnlyList<Material>>();

    /// <summary>
    /// Renderers currently carrying this component's overrides; only these are restored when they
    /// go invisible or when Clear runs.
    /// </summary>
    private HashSet<Renderer> m_PreviouslyApplied = new HashSet<Renderer>();
    /// <summary>
    /// Mirrors m_CurrentRenderersList so IsRendererControlled can answer for other components
    /// without scanning the list.
    /// </summary>
    private HashSet<Renderer> m_CurrentRenderersSet = new HashSet<Renderer>();
    private List<Renderer> m_CurrentRenderersList = new List<Renderer>();
    /// <summary>
    /// Renderers skipped by the last full Apply because they were not visible; polled on quiet
    /// frames and applied one by one once visible.
    /// </summary>
    private List<Renderer> m_PreviouslyInvisibleRenderers = new List<Renderer>();

    /// <summary>
    /// Keys of m_propertyOverrideData kept in ordinal order; also used to tell which parent
    /// properties this component overrides itself.
    /// </summary>
    private List<string> m_RegisteredPropertyNames = new List<string>();

    /// <summary>
    /// Removals since the last apply; the next frame callback forces a full apply, then moves them
    /// to m_PrepertiesPreviouslyRemoved, which is cleared when the following frame begins.
    /// </summary>
    private List<MaterialPropertyData> m_PropertiesToRemove = new List<MaterialPropertyData>();
    private List<MaterialPropertyData> m_PrepertiesPreviouslyRemoved = new List<MaterialPropertyData>();

    /// <summary>
    /// True from OnEnable until the first frame callback finishes; during that frame visibility
    /// comes from the main camera frustum and property blocks are cleared before writing.
    /// </summary>
    private bool m_FirstActiveFrame;
    private bool m_ModifiedPropertyDataDirty;
    private bool m_RenderersAreDirty;
    private bool m_MaterialsInstanced;
    
    /// <summary>
    /// Rendered frame of the last callback, so repeat callbacks within one frame do nothing.
    /// </summary>
    private int m_LastFrameUpdated = -1;
    /// <summary>
    /// Rendered frame of the last full Apply; children compare it with the current frame to follow
    /// a parent's full apply.
    /// </summary>
    private int m_LastFrameModifiedRenderer = -1;

    /// <summary>
    /// Nearest component of this type on an ancestor, looked up only in OnEnable.
    /// </summary>
    private MaterialPropertyBhv m_Parent;
    /// <summary>
    /// Scratch block reused for every renderer and slot: loaded from the renderer, rebuilt, then
    /// written back.
    /// </summary>
    private MaterialPropertyBlock m_PropertyBlock = null;

    private static readonly Profiler s_ProfilerMarker_CheckInvisibleRenderers = new Profiler(ProfilerCategory.Scripts, "MaterialPropertyBhv.CheckInvisibleRenderers");
    private static readonly Profiler s_ProfilerMarker_ApplyOverrides = new Profiler(ProfilerCategory.Scripts, "MaterialPropertyBhv.ApplyOverride");
    
    private bool IsInitialized => m_CurrentRenderersList != null;

    /// <summary>
    /// True if a full apply ran in the current rendered frame or if any change is still pending.
    /// </summary>
    public bool ModifiedThisFrame => m_LastFrameModifiedRenderer == Time.renderedFrameCount || IsDataDirty();

    /// <summary>
    /// Returns removals still waiting for the next apply, or once those are applied, the ones
    /// applied so far this frame; children read it to undo removed parent properties.
    /// </summary>
    public List<MaterialPropertyData> RemovedProperties => m_PropertiesToRemove.Count > 0 ? m_PropertiesToRemove : m_PrepertiesPreviouslyRemoved;

    public bool EnableKeywordChanges
    {
        get => m_KeywordChangesEnabled;
        set
        {
            // Turning on changes nothing directly: the dirty flag makes the next frame callback
            // run a full Apply, which includes KEYWORD data again.
            if (value)
            {
                m_KeywordChangesEnabled = true;

                // Just flag that there are changes to recalculate. This will handle renderers materials being updated...
                m_ModifiedPropertyDataDirty = true;
            }
            else
            {
                m_KeywordChangesEnabled = false;

                // Need to reset the material instances on the renderers.
                foreach (Renderer renderer in m_CurrentRenderersList)
                {
                    RemoveMaterialInstance(renderer);
                }
            }
        }
    }

    private void Init()
    {
        if (IsInitialized)
            return;

        RefreshRenderers();
    }

    /// <summary>
    /// Resets per-enable state so the next frame callback runs a full Apply with frustum-based
    /// visibility, and empties the shared-material cache so originals are captured afresh.
    /// </summary>
    private void OnEnable()
    {
        if (transform.parent != null)
            m_Parent = transform.parent.GetComponentInParent<MaterialPropertyBhv>();

        m_PropertyBlock = new MaterialPropertyBlock();

        m_FirstActiveFrame = true;

        m_materialSharedCache.Clear();

        RefreshRenderers();

        RenderPipelineManager.beginFrameRendering += RenderPipelineManagerOnbeginFrameRendering;
    }

    /// <summary>
    /// Restores the owned renderers already applied to, then stops listening for frames.
    /// </summary>
    private void OnDisable()
    {
        Clear();

        RenderPipelineManager.beginFrameRendering -= RenderPipelineManagerOnbeginFrameRendering;
    }

    /// <summary>
    /// The dirty flags are checked before the loop, so an empty override dictionary still reports
    /// them.
    /// </summary>
    private bool IsDataDirty()
    {
        if (m_ModifiedPropertyDataDirty || m_RenderersAreDirty)
            return true;

        // Beyond the flags, any property data reporting ArePropertiesDirty makes the whole
        // component dirty.
        foreach (KeyValuePair<string, MaterialPropertyData> kvp in m_propertyOverrideData)
        {
            if (m_ModifiedPropertyDataDirty
                || m_RenderersAreDirty
                || kvp.Value.ArePropertiesDirty())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Any KEYWORD override makes Apply(Renderer, bool) assign the material array back to the
    /// renderer, since keywords live on materials and not in property blocks.
    /// </summary>
    public bool HasKeywordOverride()
    {
        foreach (MaterialPropertyData data in m_propertyOverrideData.Values)
        {
            if (data.PropertyType == MaterialPropertyType.KEYWORD)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clearing last frame's removals before updating means RemovedProperties only reports removals
    /// applied in this frame.
    /// </summary>
    private void RenderPipelineManagerOnbeginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
    {
        if (Time.renderedFrameCount == m_LastFrameUpdated)
            return;

        m_PrepertiesPreviouslyRemoved.Clear();

        UpdateIfNeeded();

        m_FirstActiveFrame = false;
        m_LastFrameUpdated = Time.renderedFrameCount;
    }

    /// <summary>
    /// Picks a full Apply or a cheap catch-up pass. A full apply runs on the first frame, on own
    /// dirty data or renderers, on pending removals, or, unless the parent is ignored, when the
    /// parent is dirty, has pending removals or did a full apply this frame.
    /// </summary>
    private void UpdateIfNeeded()
    {
        if (m_FirstActiveFrame
            || IsDataDirty()
            // Need to make sure this runs for the frame that properties have just been removed
            || m_PropertiesToRemove.Count > 0
            || (m_Parent != null && !m_IgnoreParentOverrides
                                 && (m_Parent.IsDataDirty()
                                     || m_Parent.m_PropertiesToRemove.Count > 0
                                     || m_Parent.m_LastFrameModifiedRenderer == Time.renderedFrameCount)))
        {
            Apply();

            m_ModifiedPropertyDataDirty = false;
            m_RenderersAreDirty = false;
            
            // Removals must stay in m_PropertiesToRemove while Apply runs, because Apply reads
            // them; moving them afterwards keeps them visible to children through
            // RemovedProperties.
            if (m_PropertiesToRemove.Count > 0)
            {
                m_PrepertiesPreviouslyRemoved.AddRange(m_PropertiesToRemove);
                m_PropertiesToRemove.Clear();
            }
        }
        else
        {
            // Catch-up pass walks backwards so RemoveAt keeps indices valid; destroyed renderers
            // are dropped, and a renderer that became visible gets the overrides with its blocks
            // cleared first.
            for (int i = m_PreviouslyInvisibleRenderers.Count - 1; i > -1; i--)
            {
                if (!m_PreviouslyInvisibleRenderers[i])
                {
                    m_PreviouslyInvisibleRenderers.RemoveAt(i);
                    continue;
                }
                
                if (m_PreviouslyInvisibleRenderers[i].isVisible)
                {
                    Apply(m_PreviouslyInvisibleRenderers[i], true);
                    m_PreviouslyInvisibleRenderers.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Full pass over owned renderers: visible ones get overrides, invisible ones lose any they had
    /// and are queued for the catch-up pass.
    /// </summary>
    private void Apply()
    {
        Init();

        m_PreviouslyInvisibleRenderers.Clear();

        Plane[] frustumPlanes = null;
        // Without a main camera frustumPlanes stays null, so even the first frame falls back to
        // isVisible.
        if (m_FirstActiveFrame && Camera.main != null)
        {
            frustumPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
        }
        
        for (int i = 0; i < m_CurrentRenderersList.Count; i++)
        {
            Renderer renderer = m_CurrentRenderersList[i];
            
            if (!renderer)
            {
                m_CurrentRenderersList.RemoveAt(i);
                continue;
            }

            // Skip SpriteRenderer here since we apply properties on a shared MaterialPropertyBlock on the SpriteRenderer
            if (renderer is SpriteRenderer)
            {
                continue;
            }
           
            bool shouldApply = false;
            
            // attempt to determine aspects of visibility during first active frame
            // don't think we want to assume visibility except in this case though as frame rate could mean some
            // visible renderers will be incorrectly not visible, and if this were hidden it would cause a brief bright pop
            if (m_FirstActiveFrame && frustumPlanes != null)
            {
                if (renderer.enabled
                    && renderer.gameObject.activeInHierarchy
                    && GeometryUtility.TestPlanesAABB(frustumPlanes, renderer.bounds))
                {
                    shouldApply = true;
                }
            }
            else
            {
                shouldApply = renderer.isVisible;
            }
            
            if (shouldApply)
            {
                // On the first frame clearMPB is true, so blocks left over from earlier state are
                // discarded before writing.
                Apply(renderer, m_FirstActiveFrame);
            }
            else
            {
                // An invisible renderer that was applied before is restored to its original
                // materials and blocks, then waits in the invisible list.
                if (m_PreviouslyApplied.Contains(renderer))
                {
                    ClearRenderer(renderer);
                }
                
                m_PreviouslyInvisibleRenderers.Add(renderer);
            }
        }

        // Recorded even when no renderer was visible, so children still follow this full apply.
        m_LastFrameModifiedRenderer = Time.renderedFrameCount;
    }
    
    /// <summary>
    /// Applies to each renderer under target on active objects, whether or not this component owns
    /// it, with no visibility check.
    /// </summary>
    public void Apply(GameObject target)
    {
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in renderers)
        {
            Apply(renderer, m_FirstActiveFrame);
        }
    }

    // Removed properties aren't inherited
    // Removed properties for current will be applied
    // Removed properties for parent will not be applied (technically will replace with value from parent, but all other removed properties still happen)
    
    public void Apply(Renderer r, bool clearMPB)
    {
        // Renderers that cannot take overrides or carry the DisableMaterialPropertyChanges tag are
        // left untouched and not recorded as applied.
        if (!r.DoesSupportMaterialPropertyOverrides())
            return;

        if (r.CompareTag("DisableMaterialPropertyChanges"))
            return;
        
        IReadOnlyList<Material> sharedMaterials = null;
        Material[] materialInstances = null;

        // In play mode both arrays are cached per renderer so the originals and the working copies
        // are fetched once; in edit mode both come from the renderer's shared materials and
        // nothing is cached.
        bool isPlaying = Application.IsPlaying(r);
        if (isPlaying)
        {
            if (!m_materialSharedCache.TryGetValue(r, out sharedMaterials))
            {
                sharedMaterials = r.sharedMaterials;
                m_materialSharedCache.Add(r, sharedMaterials);
            }

            if (!m_materialInstancesCache.TryGetValue(r, out materialInstances))
            {
                // Reading materials makes Unity create per-renderer copies; renderers without
                // instancing support keep working on the shared array.
                if (Application.IsPlaying(r) && r.DoesSupportInstancing())
                {
                    materialInstances = r.materials;
                }
                else
                {
                    materialInstances = r.sharedMaterials;
                }

                m_materialInstancesCache.Add(r, materialInstances);
            }
        }
        else
        {
            if (sharedMaterials == null)
            {
                sharedMaterials = r.sharedMaterials;
            }

            materialInstances = r.sharedMaterials;
        }

        // inherited removals (do not removal parent opacity if self handles it)
        if (m_Parent != null && !m_IgnoreParentOverrides)
        {            
            // A parent removal is undone here only if this component does not register the same
            // property itself.
            foreach (var property in m_Parent.RemovedProperties)
            {
                if (!m_RegisteredPropertyNames.Contains(property.PropertyName))
                {
                    property.Remove(r, materialInstances, sharedMaterials);
                }
            }
        }
        
        // apply own removes
        for (int i = 0; i < m_PropertiesToRemove.Count; i++)
        {
            // Here, apply removing the property if it doesn't override another of its kind,
            // otherwise remove this controller as one of its overrides
            // NOTE: purposely removing property if count is 1, since the base will always be considered an override
            if(m_PropertiesToRemove[i].NumOverrides < 2)
                m_PropertiesToRemove[i].Remove(r, materialInstances, sharedMaterials);
        }

        // Each material slot gets its own block; the renderer's current block is loaded so values
        // set elsewhere survive, unless it has none or clearMPB asks for a fresh one. Null slots
        // keep whatever block they had.
        for (int i = 0; i < materialInstances.Length; i++)
        {
            Material material = materialInstances[i];
            if (material == null)
                continue;

            if (r.HasPropertyBlock())
            {
                r.GetPropertyBlock(m_PropertyBlock, i);
            }
            else
            {
                m_PropertyBlock.Clear();
            }

            if (clearMPB)
            {
                m_PropertyBlock.Clear();
            }

            ApplyMPBToRenderer(r, m_PropertyBlock, materialInstances, sharedMaterials, i);
        }
        
        // Keyword overrides change the material objects themselves, so the working array is
        // assigned back, to materials in play mode and sharedMaterials in edit mode.
        if (HasKeywordOverride() && r.DoesSupportInstancing())
        {
            if (Application.IsPlaying(r))
            {
                r.materials = materialInstances;
            }
            else
            {
                r.sharedMaterials = materialInstances;
            }
        }

        m_PreviouslyApplied.Add(r);
    }
    
    /// <summary>
    /// Builds one slot's block: own overrides first, then parent overrides only for names this
    /// component does not register, so a child's value for a name is never overwritten by the
    /// parent's.
    /// </summary>
    private void ApplyMPBToRenderer(Renderer r, MaterialPropertyBlock mpb, Material[] materialInstances, IReadOnlyList<Material> sharedMaterials, int materialIndex)
    {
        // Need to clear the MPB before applying, since there could be removes
        if (m_PropertiesToRemove.Count > 0 || (m_Parent != null && !m_IgnoreParentOverrides && m_Parent.RemovedProperties.Count > 0))
        {
            mpb.Clear();
        }

        bool isPS = r is ParticleSystemRenderer;

        var rendererTransform = r.transform;
            
        foreach (KeyValuePair<string,MaterialPropertyData> kvp in m_propertyOverrideData)
        {
            // Keywords are only applied when keyword changes are enabled.
            if (EnableKeywordChanges
                || kvp.Value.PropertyType != MaterialPropertyType.KEYWORD)
            {
                kvp.Value.Apply(mpb, r, rendererTransform, materialInstances, sharedMaterials, materialIndex, isPS, m_filter, m_fixColorTruncation);
            }
        }

        // Non-overriden parent properties
        if (m_Parent != null && !m_IgnoreParentOverrides)
        {
            foreach (KeyValuePair<string, MaterialPropertyData> kvp in m_Parent.m_propertyOverrideData)
            {
                if (!m_RegisteredPropertyNames.Contains(kvp.Key))
                    kvp.Value.Apply(mpb, r, rendererTransform, materialInstances, sharedMaterials, materialIndex, isPS, m_filter, m_fixColorTruncation);
            }
        }

        // An empty block is stored as null so the slot ends up with no block; index 0 goes through
        // the renderer-wide overload rather than the per-material one.
        if (mpb.isEmpty)
        {
            // Clear the MPB for this material on this renderer
            if (materialIndex == 0)
            {
                r.SetPropertyBlock(null);
            }
            else
            {
                r.SetPropertyBlock(null, materialIndex);
            }
        }
        else
        {
            if (materialIndex == 0)
            {
                r.SetPropertyBlock(mpb);
            }
            else
            {
                r.SetPropertyBlock(mpb, materialIndex);
            }
        }
    }

    /// <summary>
    /// Walks owned renderers backwards so removing destroyed ones keeps indices valid; live
    /// renderers that were applied to are restored, then the applied set and scratch block are
    /// emptied.
    /// </summary>
    public void Clear()
    {
        for (int i = m_CurrentRenderersList.Count - 1; i > -1; i--)
        {
            if (m_PreviouslyApplied.Contains(m_CurrentRenderersList[i]))
            {
                if (m_CurrentRenderersList[i] != null)
                {
                    ClearRenderer(m_CurrentRenderersList[i]);
                    RemoveMaterialInstance(m_CurrentRenderersList[i]);
                }
                else
                {
                    m_CurrentRenderersList.RemoveAt(i);
                }
            }
        }

        m_PreviouslyApplied.Clear();

        // Clear out the property block
        m_PropertyBlock.Clear();
    }

    /// <summary>
    /// Undoes this component's and the inherited parent's overrides on one renderer: drops its
    /// property blocks, lets each property data remove itself from the materials, then restores the
    /// shared materials captured in play mode.
    /// </summary>
    private void ClearRenderer(Renderer renderer)
    {
        IReadOnlyList<Material> materialsToApply;
        Material[] currentMaterials;

        // Cached arrays are preferred so removal acts on the same arrays that were written to;
        // uncached ones are read fresh.
        if (Application.IsPlaying(renderer))
        {
            if (!m_materialSharedCache.TryGetValue(renderer, out materialsToApply))
            {
                materialsToApply = renderer.sharedMaterials;
            }

            if (!m_materialInstancesCache.TryGetValue(renderer, out currentMaterials))
            {
                currentMaterials = Application.IsPlaying(this) ? renderer.materials : renderer.sharedMaterials;
            }
        }
        else
        {
            materialsToApply = renderer.sharedMaterials;
            currentMaterials = renderer.sharedMaterials;
        }

        // Reset the property block on this
        renderer.SetPropertyBlock(null);
        // Slot 0 is handled by the renderer-wide call above, matching how ApplyMPBToRenderer
        // writes it, so this loop starts at 1.
        for (int i = 1; i < currentMaterials.Length; i++)
        {
            renderer.SetPropertyBlock(null, i);
        }

        // reset materials to be properly shared
        foreach (MaterialPropertyData data in m_propertyOverrideData.Values)
        {
            data.Remove(renderer, currentMaterials, materialsToApply);
            // Listing each data as previously removed lets it show up in RemovedProperties for
            // children.
            m_PrepertiesPreviouslyRemoved.Add(data);
        }

        if (m_Parent != null && !m_IgnoreParentOverrides)
        {
            foreach (KeyValuePair<string, MaterialPropertyData> kvp in m_Parent.m_propertyOverrideData)
            {
                // Parent properties this component registers itself were not applied from the
                // parent, so they are not removed through the parent here.
                if (!m_RegisteredPropertyNames.Contains(kvp.Key))
                {
                    kvp.Value.Remove(renderer, currentMaterials, materialsToApply);
                }
            }
        }

        if (Application.IsPlaying(renderer))
        {
            renderer.materials = materialsToApply as Material[];
        }

        // Dropping the cache entry after restoring means the next apply captures the originals
        // again.
        if (m_materialSharedCache.TryGetValue(renderer, out var materials))
        {
            renderer.sharedMaterials = materials as Material[];

            m_materialSharedCache.Remove(renderer);
        }

        m_PreviouslyApplied.Remove(renderer);
    }

    // priority must be > 0
    public void AddOverride(
        MaterialPropertyOverride propertyOverride,
        uint priority,
        float weight = 1f,
        UnityEngine.Object sourceObject = null,
        int secondaryInstanceId = -1)
    {
        // do not add overrides that do not pass our filter
        if (!propertyOverride.DoesFilterMatch(m_filter))
        {
            return;
        }
        
        // priority must be greater than 0 as 0 is undefined
        if(priority == 0)
        {
            Debug.LogError("Tried to add a property override of '" + propertyOverride.PropertyName + "' with a priority of 0, this is required to be set higher", sourceObject);

            return;
        }
        
        if(m_propertyOverrideData.TryGetValue(propertyOverride.PropertyName, out MaterialPropertyData data) == true)
        {
            // add or update override with the given priority and weight
            // priority controls how we position the overdata into the data's priority stash
            data.AddOverride(propertyOverride, priority, weight, sourceObject, secondaryInstanceId);
        }
        else
        {
            // create new property data for the first time with this override info
            data = new MaterialPropertyData(propertyOverride, priority, weight, sourceObject, this, secondaryInstanceId);
            m_propertyOverrideData.Add(propertyOverride.PropertyName, data);

            // always add property names to our string list, needs to be in sorted order since this
            // can be iterated in order to apply properties independently of the dictionary
            bool wasPlaced = false;
            // Insertion step keeping ordinal order: the name goes before the first existing name
            // that compares greater, e.g. adding "_B" to ["_A", "_C"] gives ["_A", "_B", "_C"]; if
            // none is greater it is appended.
            for(int i = 0; i < m_RegisteredPropertyNames.Count; ++i)
            {
                if (String.Compare(m_RegisteredPropertyNames[i], propertyOverride.PropertyName, StringComparison.Ordinal) > 0)
                {
                    m_RegisteredPropertyNames.Insert(i, propertyOverride.PropertyName);
                    wasPlaced = true;
                    break;
                }
            }
            
            if(wasPlaced == false)
            {
                m_RegisteredPropertyNames.Add(propertyOverride.PropertyName);
            }
        }
        
        // Marked dirty even when an existing entry was only updated, so the next frame does a full
        // apply.
        m_ModifiedPropertyDataDirty = true;
    }

    /// <summary>
    /// Used during an ancestor's RefreshRenderers to drop renderers this component already owns.
    /// </summary>
    public bool IsRendererControlled(Renderer renderer)
    {
        return m_CurrentRenderersSet.Contains(renderer);
    }

    public void RemoveOverride(
        MaterialPropertyOverride propertyOverride,
        UnityEngine.Object sourceObject,
        int secondaryInstanceId = -1)
    {
        RemoveOverride(propertyOverride.PropertyName, sourceObject, secondaryInstanceId);
    }

    /// <summary>
    /// A name with no stored data is ignored and nothing is marked dirty. Otherwise the data is
    /// always queued for removal so the next apply runs its Remove path, and the entry and its name
    /// are dropped once fewer than two overrides remain.
    /// </summary>
    public void RemoveOverride(
        string propertyName,
        UnityEngine.Object sourceObject,
        int secondaryInstanceId = -1)
    {
        if (m_propertyOverrideData.TryGetValue(propertyName, out MaterialPropertyData data))
        {
            data.RemoveOverride(sourceObject, secondaryInstanceId);
            
            // possibly fully remove this from our dictionary props and lists for property names
            if(data.NumOverrides < 2)
            {
                m_propertyOverrideData.Remove(propertyName);
                m_RegisteredPropertyNames.Remove(propertyName);
            }
            
            m_ModifiedPropertyDataDirty = true;
            m_PropertiesToRemove.Add(data);
        }
    }

    private void RemoveMaterialInstance(Renderer renderer)
    {
    }

    /// <summary>
    /// Only stored properties can be reweighted; an unknown name logs a warning and changes no
    /// state.
    /// </summary>
    public void SetOverrideWeight(
        MaterialPropertyOverride propertyOverride, 
        UnityEngine.Object sourceObject, 
        float weight, 
        int secondaryInstanceId = -1)
    {
        if(m_propertyOverrideData.TryGetValue(propertyOverride.PropertyName, out MaterialPropertyData data) == true)
        {
            data.SetWeight(sourceObject, weight, secondaryInstanceId);
            m_ModifiedPropertyDataDirty = true;
        }
        else
        {
            Debug.LogWarning("Tried to set weight for a " + propertyOverride.PropertyName + " that is not registered", gameObject);
        }
    }

    /// <summary>
    /// Rebuilds the owned list from all descendants, inactive ones included, minus those owned by
    /// any nested component of this type; each nested component refreshes its own list first so
    /// that check uses current data.
    /// </summary>
    public void RefreshRenderers()
    {
        m_CurrentRenderersSet.Clear();
        m_CurrentRenderersList = new List<Renderer>(gameObject.GetComponentsInChildren<Renderer>(true));

        MaterialPropertyBhv[] propertyBehaviours = gameObject.GetComponentsInChildren<MaterialPropertyBhv>(true);
        foreach (MaterialPropertyBhv propertyBehaviour in propertyBehaviours)
        {
            if (propertyBehaviour == this)
                continue;
            
            propertyBehaviour.UpdateRenderersLocalOnly();

            // Remove children that are controlled elsewhere.
            for (int i = m_CurrentRenderersList.Count - 1; i > -1; i--)
            {
                if (propertyBehaviour.IsRendererControlled(m_CurrentRenderersList[i]))
                {
                    m_CurrentRenderersList.RemoveAt(i);
                }
            }
        }

        // bandaid to fix equality/hash difference Unity's deep compare has
        ListUtils.AddRange(m_CurrentRenderersSet, m_CurrentRenderersList);

        // Forces a full apply on the next frame so newly found renderers get overrides.
        m_RenderersAreDirty = true;
    }

    // should be called instead of RefreshRenderers() when we know that other material property behaviour scripts already have their own list of renderers up to date
    public void UpdateRenderersLocalOnly()
    {
        m_CurrentRenderersSet.Clear();
        m_CurrentRenderersList = new List<Renderer>(gameObject.GetComponentsInChildren<Renderer>(true));

        MaterialPropertyBhv[] propertyBehaviours = gameObject.GetComponentsInChildren<MaterialPropertyBhv>(true);
        // This loop also visits this component, whose set was just cleared, so it removes nothing;
        // nested components' lists are used as they stand.
        foreach (MaterialPropertyBhv propertyBehaviour in propertyBehaviours)
        {
            // Remove children that are controlled elsewhere.
            for (int i = m_CurrentRenderersList.Count - 1; i > -1; i--)
            {
                if (propertyBehaviour.IsRendererControlled(m_CurrentRenderersList[i]))
                {
                    m_CurrentRenderersList.RemoveAt(i);
                }
            }
        }

        // bandaid to fix equality/hash difference Unity's deep compare has
        ListUtils.AddRange(m_CurrentRenderersSet, m_CurrentRenderersList);

        m_RenderersAreDirty = true;
    }

    // Property Overrides
    public IReadOnlyList<string> GetPropertyOverrideNames()
    {
        // Returns the live sorted list rather than a copy, so callers see later additions and
        // removals.
        return m_RegisteredPropertyNames;
    }

    public bool TryGetPropertyDataByName(string propertyName, out MaterialPropertyData materialPropertyData)
    {
        if (m_propertyOverrideData.TryGetValue(propertyName, out materialPropertyData))
        {
            return true;
        }

        return false;
    }
}
