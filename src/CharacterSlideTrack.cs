/*
 * Timeline track that accepts only CharacterSlidePlayableAsset clips. In the inspector it stores a
 * target team, a performer index and a presentation index. Whenever a clip's playable is built,
 * the track hands itself to that clip's asset, which can then read these settings through the
 * read-only properties.
 */
using Assets.Code.Combat.Presentation;
using Assets.Code.Gfx.Timeline;
using Assets.Code.Utils.Attributes;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

//================================================================
//================================================================
[ExcludeFromPreset]
[TrackColor(1.0f, 0.5f, 0.0f)]
[Serializable]
[TrackClipType(typeof(CharacterSlidePlayableAsset))]
public class CharacterSlideTrack : TrackAsset
{
  //================================================================
  //================================================================
  [SerializeField]
  private TeamType m_TargetTeam;

  //================================================================
  /// Which team is this track targeting?
  //================================================================
  public TeamType TargetTeam => m_TargetTeam;

  /// <summary>
  /// The inspector draws this field only while m_TargetTeam equals TeamType.Performer; it defaults
  /// to -1.
  /// </summary>
  [SerializeField, Tooltip("Which performer will be affected? -1 will affect all performers"), Conditional("m_TargetTeam", ComparisonType.EQUALS, TeamType.Performer, DisablingType.DONT_DRAW, false)]
  private int m_PerformerTargetIndex = -1;

  //================================================================
  //================================================================
  public int PerformerTargetIndex => m_PerformerTargetIndex;

  /// <summary>
  /// Also defaults to -1 and is drawn regardless of team.
  /// </summary>
  [SerializeField, Tooltip("Which performer's ResourceZoomInSkill data will be reference?")]
  private int m_PresentationIndex = -1;

  //================================================================
  //================================================================
  public int PresentationIndex => m_PresentationIndex;

  //================================================================
  //================================================================
  protected override Playable CreatePlayable(PlayableGraph graph, GameObject gameObject, TimelineClip clip)
  {
    // The cast below assumes the clip's asset is a CharacterSlidePlayableAsset, which
    // TrackClipType enforces for clips added in the editor; any other asset throws
    // InvalidCastException. SetTrack is repeated every time a playable is created for the clip.
    Playable playable = base.CreatePlayable(graph, gameObject, clip);
    ((CharacterSlidePlayableAsset)clip.asset).SetTrack(this);

    return playable;
  }
}
