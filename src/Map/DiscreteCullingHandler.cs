/*
 * Tracks LOD groups for each registered Transform and forces them to a low detail level when their
 * reference value fails a visibility test. The generic base owns the Transform-keyed dictionary
 * and the register, unregister and reset calls. The point subclass tests a stored Vector2 against
 * an IShape, and the bounds subclass tests stored Bounds against a camera frustum. Both Cull
 * methods switch between ForceLOD(-1), which hands LOD choice back to Unity, and ForceLOD(2).
 * Registration must not change during Cull, because Cull enumerates the dictionary with foreach.
 */
using Assets.Code.Math;

using UnityEngine;
using System.Collections.Generic;

namespace Assets.Code.Map
{
  public class DiscreteCullingHandler<T>
  {
    protected Dictionary<Transform, CullableObject> m_Dictionary;
    protected static readonly bool k_LogMetrics = false;
    protected const int k_NoForcedLOD = -1;
    protected const int k_CulledLODLevel = 2;

    public DiscreteCullingHandler(int capacity)
    {
      m_Dictionary = new Dictionary<Transform, CullableObject>(capacity);
    }

    /// <summary>
    /// Returns false and keeps the existing entry when the Transform is already registered; a null
    /// lodGroups array is accepted but makes both Cull methods skip the object.
    /// </summary>
    public bool Register(Transform key, T value, LODGroup[] lodGroups)
    {
      if (m_Dictionary.ContainsKey(key))
      {
        return false;
      }
      m_Dictionary.Add(key, new CullableObject(key, lodGroups, value));
      return true;
    }

    public bool UnRegister(Transform key)
    {
      return m_Dictionary.Remove(key);
    }

    public void Reset()
    {
      m_Dictionary.Clear();
    }

    protected class CullableObject
    {
      public T Value { get; protected set; }
      public LODGroup[] LODGroups { get; protected set; }
      public bool HasLODGroups => LODGroups != null;
      public Transform Key { get; private set; }
      /// <summary>
      /// Starts true, so the point handler makes no ForceLOD call for a newly registered object
      /// until it first falls outside the shape.
      /// </summary>
      public bool IsVisible { get; set; } = true;
      public CullableObject(Transform key, LODGroup[] lodGroups, T cullingReferenceValue)
      {
        Value = cullingReferenceValue;
        LODGroups = lodGroups;
        Key = key;
      }
    }
  }

  public class DiscretePointCullingHandler : DiscreteCullingHandler<Vector2>
  {

    public DiscretePointCullingHandler(int capacity) : base(capacity)
    {
    }

    public void Cull(IShape shape)
    {
      foreach (var c in m_Dictionary.Values)
      {
        if (!c.HasLODGroups)
        {
          continue;
        }
        // Only changes of state call ForceLOD: entering the shape clears forcing and leaving it
        // forces level 2. The flag flips even when every group is disabled.
        var visible = shape.Contains(c.Value);
        if (visible)
        {
          if (!c.IsVisible)
          {
            for (var j = 0; j < c.LODGroups.Length; j++)
            {
              if (c.LODGroups[j].enabled)
              {
                c.LODGroups[j].ForceLOD(k_NoForcedLOD);
              }
            }
            c.IsVisible = !c.IsVisible;
          }
        }
        else
        {
          if (c.IsVisible)
          {
            for (var j = 0; j < c.LODGroups.Length; j++)
            {
              if (c.LODGroups[j].enabled)
              {
                c.LODGroups[j].ForceLOD(k_CulledLODLevel);
              }
            }
            c.IsVisible = !c.IsVisible;
          }
        }
      }
    }
  }

  public class DiscreteBoundsCullingHandler : DiscreteCullingHandler<Bounds>
  {
    private Plane[] m_FrustumPlanes = new Plane[6];

    public DiscreteBoundsCullingHandler(int capacity) : base(capacity)
    {
    }

    public void Cull(Camera camera)
    {
      // An absent or inactive camera leaves every LOD group in its last forced state.
      if (camera == null || !camera.isActiveAndEnabled)
      {
        return;
      }

      GeometryUtility.CalculateFrustumPlanes(camera, m_FrustumPlanes);

      foreach (var c in m_Dictionary.Values)
      {
        if (!c.HasLODGroups)
        {
          continue;
        }
        // Bounds is a struct, so moving this copy's center into world space leaves the registered
        // value unchanged.
        var bounds = c.Value;
        bounds.center = c.Key.TransformPoint(bounds.center);

        c.IsVisible = GeometryUtility.TestPlanesAABB(m_FrustumPlanes, bounds);

        foreach (var lodG in c.LODGroups)
        {
          if (!lodG.enabled)
          {
            continue;
          }
          lodG.ForceLOD(c.IsVisible ? k_NoForcedLOD : k_CulledLODLevel);
        }
      }
    }
  }
}
