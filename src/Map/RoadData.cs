/*
 * Describes one road piece as a cubic Bezier curve with a width ratio and an easing at each end,
 * and samples it for positions, tangents and widths. RoadSegment keeps the curve and the end
 * settings serialized. Init scales the curve to tile scale and then builds the non-serialized
 * bounding sphere and the cached length. Flip, Rotate and Translate move the sphere along with the
 * curve once it exists, while Reverse swaps the end settings to follow the reversed curve.
 * RoadPointInfo bundles one sample so that callers can compare tangent directions.
 */
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Math.Curves;
using Assets.Code.Utils;
using UnityEngine;
using System;
namespace Assets.Code.Map
{
  public class RoadPointInfo
  {
    public readonly Vector3 m_pos;
    public readonly Vector3 m_tangeant;
    /// <summary>
    /// Holds the width ratio from GetRoadWidth, not a world-space width.
    /// </summary>
    public readonly float m_roadWidth;
    public RoadPointInfo(Vector3 pos, Vector3 tangeant, float roadWidth)
    {
      m_pos = pos;
      m_tangeant = tangeant;
      m_roadWidth = roadWidth;
    }
    public float GetAngleBetween2DTangents(RoadPointInfo o)
    {
      // Both tangents are projected onto the XZ plane first, so height changes do not affect the
      // angle.
      return Math.Vector2Utils.AngleBetween(m_tangeant.ToXZ(), o.m_tangeant.ToXZ());
    }
  }
  [Serializable]
  public class RoadSegment
  {
    [SerializeField] 
    private CurveBezierCubic m_curve;
    [SerializeField]
    private float m_startWidthRatio = 1f; // 0 to 1;
    [SerializeField]
    private float m_endWidthRatio = 1f; // 0 to 1
    [SerializeField] 
    private EaseType m_startEase;
    [SerializeField] 
    private EaseType m_endEase;

    /// <summary>
    /// Null until Init runs. The sphere query methods need Init to have run, while the transform
    /// methods skip the sphere with a null check.
    /// </summary>
    [NonSerialized]
    private Sphere m_curveBoundingSphere;
    /// <summary>
    /// -1 marks the length as not yet cached; GetRoadLength recomputes it on every call until Init
    /// runs.
    /// </summary>
    [NonSerialized]
    private float m_curveApproxLength = -1f;

    public RoadSegment(Vector3 start, Vector3 end, Vector3 ctrl1, Vector3 ctrl2)
    {
      m_curve = new CurveBezierCubic(start, end, ctrl1, ctrl2);
    }

    public void Init()
    {
      m_curve.Scale(GameConstants.TILE_SCALE);
      
      m_curveBoundingSphere = new Sphere(m_curve);
      // Padding by half of ROAD_SIZE and then scaling by 1.1 makes the sphere larger than the bare
      // curve.
      m_curveBoundingSphere.Pad(GameConstants.ROAD_SIZE * 0.5f);
      m_curveBoundingSphere.Scale(1.1f);
      m_curveApproxLength = m_curve.GetApproxLength();
    }

    public void Flip() 
    {
      // Flip leaves the width ratios and eases at their ends; only Reverse swaps them.
      m_curve.Flip();
      m_curveBoundingSphere?.Flip();
    }

    public void Rotate(RotationAngle angle) 
    {
      m_curve.Rotate(angle.angle_);
      m_curveBoundingSphere?.Rotate(angle.angle_);
    }

    /// <summary>
    /// Picks the width easing from which ends are LINEAR: both linear gives linear, otherwise the
    /// smoothing is applied at each non-linear end.
    /// </summary>
    public Func<float, float> GetEaseFunc()
    {
      if (m_startEase == EaseType.LINEAR)
      {
        if (m_endEase == EaseType.LINEAR)
        {
          return EaseUtils.Linear;
        }
        return EaseUtils.EaseSmooth2End;
      }
      if (m_endEase == EaseType.LINEAR)
      {
        return EaseUtils.EaseSmooth2Start;
      }

      return EaseUtils.EaseSmooth2StartEnd;
    }

    //same as flip only for roads
    public void Reverse()
    {
      m_curve.Reverse();
      (m_endEase, m_startEase) = (m_startEase, m_endEase);
      (m_endWidthRatio, m_startWidthRatio) = (m_startWidthRatio, m_endWidthRatio);
    }

    public bool IsWithinBoundingSphere(Vector3 pos)
    {
      return m_curveBoundingSphere.Contains(pos);
    }

    public bool IsCloserToSphereThan(Vector3 pos, float dist)
    {
      return m_curveBoundingSphere.IsCloserThan(pos, dist);
    }

    public float DistanceFromSphere(Vector3 pos)
    {
      return m_curveBoundingSphere.DistanceFromSphere(pos);
    }
    
    //Setters and Getters
    public void SetStart(Vector3 start)
    {
      m_curve.SetStart(start);
    }
    public Vector3 GetStart()
    {
      return m_curve.GetStart();
    }
    public void SetStartWidthRatio(float ratio)
    {
      m_startWidthRatio = ratio;
    }
    public float GetStartWidthRatio()
    {
      return m_startWidthRatio;
    }
    public EaseType GetStartEaseType()
    {
      return m_startEase;
    }
    public void SetStartEaseType(EaseType easeType)
    {
      m_startEase = easeType;
    }
    public void SetEnd(Vector3 end)
    {
      m_curve.SetEnd(end);
    }
    public Vector3 GetEnd()
    {
      return m_curve.GetEnd();
    }
    public void SetEndWidthRatio(float ratio)
    {
      m_endWidthRatio = ratio;
    }
    public float GetEndWidthRatio()
    {
      return m_endWidthRatio;
    }
    public EaseType GetEndEaseType()
    {
      return m_endEase;
    }
    public void SetEndEaseType(EaseType easeType)
    {
      m_endEase = easeType;
    }
    public void SetCtrl1(Vector3 ctrl1)
    {
      m_curve.SetCtrl1(ctrl1);
    }
    public Vector3 GetCtrl1()
    {
      return m_curve.GetCtrl1();
    }
    public void SetCtrl2(Vector3 ctrl2)
    {
      m_curve.SetCtrl2(ctrl2);
    }
    public Vector3 GetCtrl2()
    {
      return m_curve.GetCtrl2();
    }

    public Vector3 GetValue(float t)
    {
      return m_curve.GetValue(t);
    }

    public Vector3 GetTangent(float t)
    {
      return m_curve.GetTangent(t);
    }

    public Vector3 GetClosestPoint(Vector3 point)
    {
      return m_curve.GetClosestValue(point);
    }

    public bool IsCloserToPointThan(Vector3 point, float dist)
    {
      // Uses the same sampling settings as GetClosestT, with a tolerance of 0.0001 of ROAD_SIZE.
      return m_curve.GetApproxIsCloserToPointThan(point, dist, 10, 2, 1, 2, GameConstants.ROAD_SIZE * 0.0001f);
    }

    public float GetClosestT(Vector3 point)
    {
      return m_curve.GetApproxClosestTOnCurve(point, 10, 2, 1, 2, GameConstants.ROAD_SIZE * 0.0001f);
    }
    public float GetRoadWidth(float t)
    {
      var ease = GetEaseFunc();
      // Interpolates between the ratios by the eased t: start 0.5, end 1 and an eased value of 0.5
      // give 0.75.
      return m_startWidthRatio + ((m_endWidthRatio - m_startWidthRatio) * ease(t));
    }

    public RoadPointInfo GetRoadPointInfo(float ratio)
    {
      return new RoadPointInfo(GetValue(ratio), GetTangent(ratio), GetRoadWidth(ratio));
    }

    //approx via curve sampling
    public float GetRoadLength()
    {
      // A length of 0 from Init also fails this test, so the curve is sampled again on every call.
      if (m_curveApproxLength <= 0)
      {
        return m_curve.GetApproxLength(); //expensive! should not be done often
      }
      return m_curveApproxLength;
    }

    public Vector3 GetSpherePos()
    {
      return m_curveBoundingSphere.GetPosition();
    }
    
    public float GetSphereRadius()
    {
      return m_curveBoundingSphere.GetRadius();
    }
    public void Translate(Vector3 distance)
    {
      m_curve.Translate(distance);
      m_curveBoundingSphere?.Translate(distance);
    }

    //we use a transition root to extend dirt out from intersections, this is bezier hack
    //where we slightly transition from dirt to stone covering the clamped ends.
    public bool IsValid()
    {
      // A zero or near-zero ratio at either end makes the segment invalid, while ratios of 1 and
      // 0.5 give a product of 0.5 and pass.
      return (m_startWidthRatio * m_endWidthRatio) > 1e-6f;
    }

    public void OnDrawGizmos()
    {
      
      var scale = GameConstants.ROAD_SIZE * 0.5f;
      GizmoUtils.DrawCurve(m_curve, scale * m_startWidthRatio, scale * m_endWidthRatio, GetEaseFunc());
      
      //draw start
      var pos = GetValue(0f);
      // The curve has already been drawn with the full half road size, so this scaling only
      // affects the start marker and its label.
      scale *= m_startWidthRatio;//for drawing the width
      var tan = GetTangent(0f);
      var normal = Math.Vector3Utils.PerpToUp(tan);
      Gizmos.DrawLine(pos + normal * scale, pos + normal * -scale);
      // The label rounds the start ratio to two decimals, so 0.756 shows as 0.76.
      GizmoUtils.DrawText(pos + normal * scale * 0.5f + tan, "w : " + Mathf.Round(m_startWidthRatio * 100f ) / 100.0f, color: Color.red);
    }
  }

}
