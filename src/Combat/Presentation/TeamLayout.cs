/*
 * Holds the two placement layouts of one team in the combat scene: a line layout and a zoom-in
 * layout, chosen by PositionType. GetElement maps an actor's team rank to a slot in the chosen
 * layout. CleanUp resets both layout areas, destroys every actor object under this component, and
 * empties the camera zoom-in target group.
 */
using Assets.Code.Actor;
using Assets.Code.Animation.Tweens;
using Assets.Code.Utils;
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
  /// <summary>
  /// The required TweenGroup is what ZoomTweenGroup fetches lazily with GetComponent.
  /// </summary>
  [RequireComponent(typeof(TweenGroup))]
  public class TeamLayout : MonoBehaviour
  {
    private TweenGroup m_zoomTweenGroup;

    [SerializeField]
    private ActorSpacingLayout m_lineLayoutParent;

    [SerializeField]
    private ActorSpacingLayout m_zoomInLayoutParent;

    [SerializeField]
    private int m_TeamIndex;

    [SerializeField]
    private CinemachineTargetGroup m_CameraZoomInGroup;

    public int TeamIndex
    {
      get
      {
        return m_TeamIndex;
      }
    }

    public enum PositionType
    {
      InLine,
      ZoomIn
    }

    public ActorSpacingLayout InlineLayout
    {
      get
      {
        return m_lineLayoutParent;
      }
    }

    public ActorSpacingLayout ZoomInLayout
    {
      get
      {
        return m_zoomInLayoutParent;
      }
    }

    /// <summary>
    /// Cached on first read so later reads skip the component lookup.
    /// </summary>
    public TweenGroup ZoomTweenGroup
    {
      get
      {
        if (m_zoomTweenGroup == null)
        {
          m_zoomTweenGroup = GetComponent<TweenGroup>();
        }

        return m_zoomTweenGroup;
      }
    }

    public void CleanUp()
    {
      m_lineLayoutParent.Area.CleanUp();
      m_zoomInLayoutParent.Area.CleanUp();

      // Passing true includes inactive children, so hidden actors are destroyed too.
      ActorBhv[] actorBhvs = GetComponentsInChildren<ActorBhv>(true);
      for (int i = actorBhvs.Length - 1; i > -1; --i)
      {
        // Destroy is deferred and meant for play mode; outside play mode DestroyImmediate is used
        // so the objects are removed at once in the editor.
        if (Application.isPlaying)
        {
          Destroy(actorBhvs[i].gameObject);
        }
        else
        {
          DestroyImmediate(actorBhvs[i].gameObject);
        }
      }

      if (m_CameraZoomInGroup != null && !ListUtils.IsEmpty(m_CameraZoomInGroup.m_Targets))
      {
        // Assigns a new empty array rather than editing the existing one.
        m_CameraZoomInGroup.m_Targets = new CinemachineTargetGroup.Target[0];
      }
    }

    public ActorSpacingElement GetElement(CombatActorBhv actor, PositionType positionType)
    {
      ActorSpacingLayout spacingLayout = null;
      switch (positionType)
      {
        case PositionType.InLine:
          spacingLayout = m_lineLayoutParent;
          break;
        case PositionType.ZoomIn:
          spacingLayout = m_zoomInLayoutParent;
          break;
        default:
          Debug.LogError($"{positionType} not implemented.");
          break;
      }

      // The actor's team rank selects the slot, so the same rank maps to matching slots in both
      // layouts.
      return spacingLayout.Area.GetElement(actor.ActorTeamRank);
    }
  }
}
