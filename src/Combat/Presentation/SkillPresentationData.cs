/*
 * Collects what a combat presentation needs to show one skill use: the performer, the affected
 * actors, the per-actor results, the skill resource and the timeline track it plays on. An
 * instance starts with exactly one performer and empty lists, then is filled through AddResult,
 * AddAdditionalResult, AddTarget and AddAdditionalTarget, while readers see only read-only views
 * of those lists. Where an additional result lands depends on the skill resource's ZoomIn flag.
 * SetActivationSkill stamps the frame time at which the skill activated.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Actor;
using static Assets.Code.Skill.SkillCalculation;

namespace Assets.Code.Combat.Presentation
{
  public class SkillPresentationData
  {
    private List<CombatActorBhv> m_Performers = new List<CombatActorBhv>(1);
    private List<CombatActorBhv> m_Targets = new List<CombatActorBhv>(4);
    private List<CombatActorBhv> m_AdditionalTargets = new List<CombatActorBhv>();
    //One performer might perform two results, one including
    //extra results
    public bool IsDebug { get; private set; }
    /// <summary>
    /// Index 0 always exists because the constructor adds the performer, so this is the first and
    /// normally only performer.
    /// </summary>
    public CombatActorBhv Performer { get { return m_Performers[0]; } }
    public CombatTimelineUtils.TrackType TrackType { get; private set; }
    public IReadOnlyList<CombatActorBhv> Performers { get { return m_Performers; } }
    public IReadOnlyList<CombatActorBhv> TargetActors { get { return m_Targets; } }
    public IReadOnlyList<CombatActorBhv> AdditionalTargets { get { return m_AdditionalTargets; } }
    private List<ActorResult> m_SkillResults;
    public IReadOnlyList<ActorResult> SkillResults { get { return m_SkillResults; } }
    private List<ActorResult> m_AdditionalSkillResults;
    public IReadOnlyList<ActorResult> AdditionalSkillResults { get { return m_AdditionalSkillResults; } }
    public ResourceSkillBase SkillResource { get; private set; }
    public string SkillId { get; private set; }
    /// <summary>
    /// Read through Performer on every access, so it follows the first entry of m_Performers.
    /// </summary>
    public uint PerformerGuid { get { return Performer.GetActorGuid(); } }
    public int PresentationIndex { get; private set; }

    /// <summary>
    /// Stays null until SetActivationSkill is called, which lets readers tell an activated skill
    /// from a pending one.
    /// </summary>
    public float? ActivationTime { get; private set; }

    public SkillPresentationData(
      CombatActorBhv performer,
      int presentationIndex,
      string skillId,
      ResourceSkillBase resourceSkill,
      CombatTimelineUtils.TrackType trackType)
    {
      SkillResource = resourceSkill;
      PresentationIndex = presentationIndex;
      SkillId = skillId;
      TrackType = trackType;
      m_Performers.Add(performer);
      m_SkillResults = new List<ActorResult>();
      m_AdditionalSkillResults = new List<ActorResult>();
      m_AdditionalTargets = new List<CombatActorBhv>();
    }

    /// <summary>
    /// The result is stored even when the target is null; only the target registration is skipped
    /// in that case.
    /// </summary>
    public void AddResult(ActorResult result, CombatActorBhv targetActorBhv)
    {
      m_SkillResults.Add(result);
      if (targetActorBhv == null)
        return;
      AddTarget(targetActorBhv);
    }

    /// <summary>
    /// For ZoomIn skills extra results are kept apart in AdditionalSkillResults; for any other
    /// skill they are merged into SkillResults and are not told apart from normal results.
    /// </summary>
    public void AddAdditionalResult(ActorResult additionalResult)
    {
      if (SkillResource.ZoomIn)
      {
        m_AdditionalSkillResults.Add(additionalResult);
        return;
      }
      m_SkillResults.Add(additionalResult);
    }

    public void AddTarget(CombatActorBhv targetActorBhv)
    {
      // Deduplicates, so an actor hit by several results appears once in TargetActors.
      if (m_Targets.Contains(targetActorBhv)) return;
      m_Targets.Add(targetActorBhv);
    }

    public void AddAdditionalTarget(CombatActorBhv otherActor)
    {
      // Unlike AddTarget this does no duplicate check, so the same actor can be listed more than
      // once.
      m_AdditionalTargets.Add(otherActor);
    }

    public void SetActivationSkill()
    {
      // Time.time is the start time, in seconds, of the current frame.
      ActivationTime = Time.time;
    }

  }
}
