using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor.ActorController;
using Assets.Code.Actor.Events;
using Assets.Code.Campaign;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Summon;
using Assets.Code.Combat.Test;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Token.Events;
using Assets.Code.Math;
using Assets.Code.Source;

namespace Assets.Code.Combat
{
  /// <summary>
  /// A side of the battle. Actor order in m_Actors is the team order, and most position and rank
  /// values are derived from it, so changes to the list are followed by a position recalculation.
  /// </summary>
  public class Team : IJsonSerializable
  {
    private const string JSON_KEY_ACTORS            = "actors";
    private const string JSON_KEY_SUMMON_CONTROLLER = "summon_controller";

    // Per field serialized to json
    public readonly int                                  m_TeamSize;
    public readonly int                                  m_TeamIndex;
    public readonly ActorControllerType                  m_ActorControllerType = ActorControllerType.COUNT;

    // Not serialized to json
    [DontSerializeToJson]
    private List<ActorInstance>                 m_Actors;

    // Per field serialized to json
    private BattleModifierDefinition            m_BattleModifier;
    private BattleAutomatedCoverageTestState    m_BattleAutomatedCoverageTestState;

    // Not directly serialized to json. Summon controller saved to json separately
    [DontSerializeToJson]
    private SummonController                    m_SummonController;

    // Locals
    private int                                 m_ActorsToAddToSummonQueueCount;
    /// <summary>
    /// Filled by RecordLockedTeamPositionInfos and emptied by ApplyLockedTeamPositionInfos. Calls
    /// must come in pairs; a second record before an apply appends a second snapshot and the
    /// indexes no longer line up with team positions.
    /// </summary>
    private List<LockedTeamPositionInfo>        m_RecordedLockedTeamPositionInfos;

    /// <summary>
    /// Snapshot of which actor stood at a team position and which locked containers it held, taken
    /// before the team is reordered.
    /// </summary>
    private class LockedTeamPositionInfo
    {
      public readonly uint                                                            m_SourceActorGuid;
      public readonly int                                                             m_SourceTeamPosition;
      public readonly IReadOnlyList<IActorContainerInstance>                          m_LockedTeamPositionActorContainerInstances;

      public LockedTeamPositionInfo(ActorInstance actor)
      {
        m_SourceActorGuid                           = actor.ActorGuid;
        m_SourceTeamPosition                        = actor.TeamPosition;
        // Keeps the container instances themselves, so they can be reattached to whichever actor
        // ends up at this position.
        m_LockedTeamPositionActorContainerInstances = actor.GetLockedTeamPositionActorContainerInstances();
      }
    }

    public Team()
    {
      m_Actors                          = new List<ActorInstance>();
      m_SummonController                = new SummonController(this);

      m_RecordedLockedTeamPositionInfos = new List<LockedTeamPositionInfo>();
    }

    /// <summary>
    /// Actors are not passed in; they are attached later through AddActor or FromJson.
    /// </summary>
    public Team(int teamSize, int teamIndex, ActorControllerType actorControllerType, SummonControllerConfigurationDefinition summonControllerConfiguration, BattleModifierDefinition battleModifier, BattleAutomatedCoverageTestState automatedTestState, List<string> additionalActorClassIds)
      : this()
    {
      m_TeamSize                        = teamSize;
      m_TeamIndex                       = teamIndex;
      m_ActorControllerType             = actorControllerType;
      m_BattleModifier                  = battleModifier;
      m_BattleAutomatedCoverageTestState= automatedTestState;

      // Every id in additionalActorClassIds is queued as a wave summon, so it only arrives once
      // the team is empty.
      m_SummonController.Init(summonControllerConfiguration, additionalActorClassIds);
    }

    public void PostCreate()
    {
      m_SummonController.PostCreate();
    }

    /// <summary>
    /// The summon controller is set to null here, so no summon call may be made on this team after
    /// Destroy.
    /// </summary>
    public void Destroy(bool destroyTeamActors, BattleResult battleResult)
    {
      m_SummonController.Destroy();
      m_SummonController = null;

      foreach (ActorInstance actor in m_Actors)
      {
        // Actors that belong to the campaign roster survive the battle unless destroyTeamActors is
        // set; all others are destroyed with the team.
        bool destroyTeamActor = destroyTeamActors || !SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetIsActorInRoster(actor.ActorGuid);

        // Removal from the team and the battle end notification come before Destroy, so the actor
        // is still whole when it handles them.
        actor.OnRemovedFromTeam();

        if (battleResult != null)
        {
          actor.OnBattleEnd(battleResult);
        }

        if (destroyTeamActor)
        {
          actor.Destroy();
        }
      }
      // The list is cleared even for actors that were kept, so the team holds none of them
      // afterwards.
      m_Actors.Clear();
    }

    /// <summary>
    /// Actors are saved only as guids and are resolved again through the actor library on load.
    /// Actors whose GetShouldSave is false are left out.
    /// </summary>
    public JToken ToJson()
    {
      JObject        json = JsonSerializationUtils.PerFieldToJson(this) as JObject;

      List<UInt32>   actorGuids = new List<UInt32>();
      foreach (ActorInstance actor in m_Actors)
      {
        if (actor != null && actor.GetShouldSave())
        {
          actorGuids.Add(actor.ActorGuid); 
        } 
      }

      json.Add(JSON_KEY_ACTORS, actorGuids.ToJson());
      json.Add(JSON_KEY_SUMMON_CONTROLLER, m_SummonController.SaveToJson());

      return json;
    }

    /// <summary>
    /// The actor instances must already be in the actor library, because only their guids are in
    /// the data. An unknown guid is logged and skipped, which shortens the team.
    /// </summary>
    public static Team FromJson(JToken data, BattleTeams battleTeams) 
    {
      // Create team
      Team    team      = JsonSerializationUtils.PerFieldFromJson<Team>(data);

      // Add actors from guids inside team
      foreach (UInt32 actorGuid in JsonSerializationUtils.FromJson<List<UInt32>>(data[JSON_KEY_ACTORS]))
      {
        // Find actorInstance in library and attach actor to team
        ActorInstance   actor           = SingletonMonoBehaviour<Library<UInt32, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
        if (actor != null)
        {
          ActorControllerBase   actorController = battleTeams.CreateActorController(actor, team);
          // Loads skip the locked position transfer, and isLoad is passed on so the actor can tell
          // a restore apart from a fresh summon.
          team.AddActor(actor, actorController, false, true);
        }
        else
        {
          Debug.LogErrorFormat("Team: Failed to load actor with guid: {0} not adding to team", actorGuid);
        }
      }

      // Load summon controller from json
      JObject summonControllerJson = data[JSON_KEY_SUMMON_CONTROLLER] as JObject;
      // The summon controller key may be absent, and then the queues stay as the constructor left
      // them.
      if (summonControllerJson != null)
      {
        team.m_SummonController.LoadFromJson(summonControllerJson);
      }

      return team;
    }

    // Actor management
    public void AddActor(ActorInstance actor, ActorControllerBase actorController, bool recordAndApplyLockedTeamPositionInfos, bool isLoad)
    {
      // Appends at the back of the team.
      AddActor(actor, m_Actors.Count, actorController, recordAndApplyLockedTeamPositionInfos, isLoad);
    }

    /// <summary>
    /// teamPosition must be between 0 and the actor count, as required by List.Insert. After
    /// insertion the team is sorted by target positions, so the final index can differ from
    /// teamPosition.
    /// </summary>
    public void AddActor(ActorInstance actor, int teamPosition, ActorControllerBase actorController, bool recordAndApplyLockedTeamPositionInfos, bool isLoad)
    {
      // If the new actor has locked team position actor containers, we need to keep track of the actors in the team. These actors might
      // be a little confusing, so lets run through an example.
      //
      // {A <- B <- C <- } + X ={A <- B <- X <- C <- }
      //
      // In this scenario, we have a team with 3 actors, in it A, B and C. A has a status effect containers, B has a token container 
      // locked to team position while C does not have a lock container.
      //
      // When X is summoned its setting locked containers to the team position it is at and wants to stay in the team with the 
      // status effect container attached, however there is no team position at that location. This means that we need to remove
      // the status effect container from A and reattach it to X.
      //
      // Now we have
      //
      // {A <- B <- X <- C} ={A <- B <- X <- C }
      //
      // However, now X holds the token from B, but team still has the token locked containers applied. This means we need to once again remove
      // the token container from B and reattach it to X.
      //
      // Now we have the final result of 
      //
      // {A <- B <- X <- C} = { A <- B <- X <- C}

      if (recordAndApplyLockedTeamPositionInfos)
      {
        RecordLockedTeamPositionInfos();
      }

      // The back rank comes from the last actor in front of the slot, plus one. For example, with
      // actors of back ranks 0 and 2 in front, the new actor starts at rank 3. At position 0 it
      // starts at rank 0.
      int addedActorBackRank = 0;
      for (int index = 0; index < teamPosition; ++index)
      {
        if (index < m_Actors.Count)
        {
          ActorInstance actorInFront = m_Actors[index];
          addedActorBackRank = actorInFront.GetBackRank() + 1;
        }
      }

      m_Actors.Insert(teamPosition, actor);
      actor.OnAddedToTeam(this, teamPosition, addedActorBackRank, actorController, isLoad);

      ProcessTargetTeamPositions();

      if (recordAndApplyLockedTeamPositionInfos)
      {
        ApplyLockedTeamPositionInfos();
      }
    }

    public int GetNumberOfActors()
    {
      return m_Actors.Count;
    }

    public IReadOnlyList<ActorInstance> Actors
    {
      get { return m_Actors; } 
    }

    /// <summary>
    /// Returns null past the end. A negative index is not checked.
    /// </summary>
    public ActorInstance GetActorAtIndex(int index)
    {
      ActorInstance actor = null;
      if (index < m_Actors.Count)
      {
        actor = m_Actors[index];
      }
      return actor;
    }

    public ActorInstance GetActorFromGuid(UInt32 guid)
    {
      ActorInstance actorInstance = null;
      int           actorsCount   = m_Actors.Count;
      for(int actorsIndex = 0; actorsIndex < actorsCount; ++actorsIndex)
      {
        ActorInstance searchActorInstance = m_Actors[actorsIndex];
        if(searchActorInstance.m_ActorGuid == guid)
        {
          actorInstance = searchActorInstance;
          break;
        }
      }
      return actorInstance;
    }

    public bool GetHasActor(UInt32 guid)
    {
      return GetActorFromGuid(guid) != null;
    }

    /// <summary>
    /// Sums the space the actors take rather than counting them; an actor of Size 2 counts twice.
    /// </summary>
    public int GetActorsSize()
    {
      int size = 0;
      foreach (ActorInstance actor in m_Actors)
      {
        if (actor != null)
        {
          size += actor.Size;
        }
      }
      return size;
    }

    public BattleModifierDefinition BattleModifier
    {
      get { return m_BattleModifier; } 
    }

    // Processing
    // The order of the calls inside these functions are very important to the dependent calculations.
    private void ProcessDestroyActors()
    {
      // This event should only be used by the statuseffects that were marked to destroy.
      EventBattleTeamBeforeProcessDestroyActors.Trigger(m_TeamIndex);

      foreach (ActorInstance actor in m_Actors)
      {
        if (actor.GetShouldDestroy())
        {
          actor.Destroy();
        }
      }
    }

    private void ProcessRemoveActors()
    {
      // The removed actors are collected first so the list is not changed while it is being
      // searched. OnRemovedFromTeam is called only after they have left the list.
      IReadOnlyList<ActorInstance> removedActors = m_Actors.FindAll(actor => actor.GetShouldRemoveFromTeam());
      m_Actors.RemoveMultiple(removedActors);

      foreach (ActorInstance actor in removedActors)
      {
        actor.OnRemovedFromTeam();
      }

      // During a coverage run, every free slot created by a removal is refilled with the next
      // actor type in the cycle, one per slot. The counter is decremented for each slot and can
      // drop below zero.
      if (AutomatedTestInProgress() && m_ActorsToAddToSummonQueueCount > 0 && removedActors.Count > 0
        && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS))
      {
        int spaceToGenerateCharacter = m_TeamSize - m_Actors.Count;
        for (int index = 0; index < spaceToGenerateCharacter; ++index)
        {
          m_BattleAutomatedCoverageTestState.AddUsedActorToSummonQueue(this);
          --m_ActorsToAddToSummonQueueCount;
        }
      }
    }

    private void ProcessSummonController()
    {
      if (m_SummonController.Process())
      {
        // Team positions are recalculated only when a summon actually created an actor.
        ActorTeamPositionCalculation.SetActorTeamPositions(m_Actors, false, false);
      }
    }

    public bool IsSummonControllerQueuesEmpty()
    {
      return m_SummonController.IsQueuesEmpty;
    }

    /// <summary>
    /// Called for every queued summon. If the team lacks room for the new actor's size, replaceable
    /// actors from the front are asked to leave until enough size has been freed. For example, with
    /// a size 3 summon and 1 free slot, size 2 must be freed, so two size 1 actors are replaced.
    /// </summary>
    public void OnQueueSummon(SummonQueueElement summonQueueElement)
    {
      ActorDataClass actorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(summonQueueElement.m_ActorClassId);
      if (actorDataClass != null)
      {
        int sizeAvailableToReplace = actorDataClass.m_Size - GetRoomInTeam();
        int actorCount = GetNumberOfActors();
        for (int index = 0; index < actorCount; ++index)
        {
          if (sizeAvailableToReplace > 0)
          {
            ActorInstance actor = GetActorAtIndex(index);
            if (actor != null && !actor.GetShouldDestroy() && !actor.GetIsDestroyed() && actor.ActorDataClass != null && actor.ActorDataClass.m_IsSummonReplacable)
            {
              sizeAvailableToReplace -= actor.Size;
              EventSummonReplace.Trigger(actor.ActorGuid);
            }
          }
        }
      }
    }

    public void QueueSummon(string actorDataClassId, bool isWave)
    {
      m_SummonController.Queue(actorDataClassId, isWave);
    }

    /// <summary>
    /// Can go negative when the actors take more space than m_TeamSize.
    /// </summary>
    public int GetRoomInTeam()
    {
      int roomLeft = m_TeamSize;
      foreach (ActorInstance actor in m_Actors)
      {
        roomLeft -= actor.Size;
      }
      return roomLeft;
    }

    /// <summary>
    /// Unlike AddActor's back rank, this sums the sizes of the actors in front of the position. For
    /// example, sizes 1 and 2 give rank 3 for position 2.
    /// </summary>
    public int GetRankAtTeamPosition(int teamPosition)
    {
      int addedActorBackRank = 0;
      for (int index = 0; index < teamPosition; ++index)
      {
        if (index < m_Actors.Count)
        {
          ActorInstance actor = m_Actors[index];
          addedActorBackRank = addedActorBackRank + actor.Size;
        }
      }

      return addedActorBackRank;
    }

    /// <summary>
    /// The order is applied only when every guid is found in the team. Any guid missing from the
    /// team leaves the current order in place. Team actors that are absent from the list are
    /// dropped from it.
    /// </summary>
    public void ProcessOrderedTeamPositions(IReadOnlyList<UInt32> orderedActorGuids)
    {
      List<ActorInstance> updatedOrderedActors = new List<ActorInstance>();

      bool allActorsFound = true;
      foreach (UInt32 actorGuid in orderedActorGuids)
      {
        ActorInstance actor = GetActorFromGuid(actorGuid);
        if (actor != null)
        {
          updatedOrderedActors.Add(actor);
        }
        else
        {
          Debug.LogError("Team: Trying to order actor that does not exist in team, not setting order, game likely desynced");
          allActorsFound = false;
        }
      }

      if (allActorsFound)
      {
        m_Actors = updatedOrderedActors;

        ActorTeamPositionCalculation.SetActorTeamPositions(m_Actors, true, true);
      }
    }

    // Traverses all the actors and checks to see if they all are valid to be ordered at their team positions.
    // Then recalculates their per rank team position for the target team positions.
    private void ProcessTargetTeamPositions()
    {
      m_Actors = ActorTeamPositionCalculation.SortActorsByTargetTeamPositions(m_Actors);
      ActorTeamPositionCalculation.SetActorTeamPositions(m_Actors, true, true);
    }

    /// <summary>
    /// The whole team dies only when every actor allows team death. An actor without a data class
    /// blocks it. An empty team does not die, because it has no actors to kill.
    /// </summary>
    private void ProcessTeamDeath()
    {
      bool shouldTeamDie = true;
      foreach (ActorInstance actor in m_Actors)
      {
        bool isDeathValid = false;
        if (actor.ActorDataClass != null)
        {
          isDeathValid = actor.ActorDataClass.IsTeamDeathValid;
        }
        shouldTeamDie &= isDeathValid;
      }

      foreach (ActorInstance actor in m_Actors)
      {
        if (shouldTeamDie)
        {
          actor.Kill(DeathType.TEAM, SourceType.COMBAT, null, 0, actor.m_ActorGuid);
        }
      }
    }

    //ProcessQueueNextStateChanges will record team position information, process all the changes, and then applies the recorded information
    //A lot of the code relies on ActorContainer.UpdateActorPreviousTurnState to call ActorController.SetBulletinBoard. Since the actors do not
    //move on pre apply, locked containers will not change, so we must check to reapply the controller bulletin board information to the actors.
    public void ProcessPreApplyChanges(IReadOnlyList<UInt32> preCalculatedPostMoveActorGuids)
    {
      if (preCalculatedPostMoveActorGuids != null)
      {
        // The snapshot is taken before reordering so the locked containers stay with the positions
        // and not with the actors.
        RecordLockedTeamPositionInfos();

        ProcessOrderedTeamPositions(preCalculatedPostMoveActorGuids);

        ApplyLockedTeamPositionInfos();
      }
    }

    /// <summary>
    /// Team death is decided before the snapshot, so dying actors still hand their locked
    /// containers to any actor that takes their place. The snapshot is taken before destroy,
    /// remove, summon and move run, and applied after all of them, so the containers are
    /// transferred once for the net change in positions.
    /// </summary>
    public void ProcessQueueNextStateChanges(bool processMovement, bool processAddRemove)
    {
      if (processAddRemove)
      {
        ProcessTeamDeath();
      }

      RecordLockedTeamPositionInfos();

      if (processAddRemove)
      {
        ProcessDestroyActors();
        ProcessRemoveActors();
        ProcessSummonController();
      }

      if (processMovement)
      {
        ProcessTargetTeamPositions();
      }

      ApplyLockedTeamPositionInfos();
    }

    public void RecordLockedTeamPositionInfos()
    {
      foreach (ActorInstance actor in m_Actors)
      {
        LockedTeamPositionInfo lockedInfo = new LockedTeamPositionInfo(actor);
        m_RecordedLockedTeamPositionInfos.Add(lockedInfo);
      }
    }

    public void ApplyLockedTeamPositionInfos()
    {
      int actorsCount                      = m_Actors.Count;
      int recordedLockedTeamPositionsCount = m_RecordedLockedTeamPositionInfos.Count;
      // Runs over the longer of the current team and the snapshot, so positions that were added or
      // vacated are handled as well.
      for (int actorIndex = 0; actorIndex < actorsCount || actorIndex < recordedLockedTeamPositionsCount; ++actorIndex)
      {
        ActorInstance      actor                = null;
        if (actorIndex < m_Actors.Count)
        {
          actor                = m_Actors[actorIndex];
        }

        LockedTeamPositionInfo recordedLockedInfo   = null;
        if (actorIndex < m_RecordedLockedTeamPositionInfos.Count)
        {
          recordedLockedInfo   = m_RecordedLockedTeamPositionInfos[actorIndex];
        }

        if (actor != null && recordedLockedInfo != null)
        {
          // A different actor now stands at this position, so it drops its own locked containers
          // and takes over the ones recorded for that position.
          if (actor.ActorGuid != recordedLockedInfo.m_SourceActorGuid)
          {
            actor.RemoveLockedTeamPositionActorContainerInstances(true);

            foreach (IActorContainerInstance lockedTeamPosActorContainerInstance in recordedLockedInfo.m_LockedTeamPositionActorContainerInstances)
            {
              actor.AddActorContainerInstance(lockedTeamPosActorContainerInstance, 
                true, SourceType.LOCKED_TEAM_POSITION_TRANSFER, null, true);
            }

            EventRankLockedTokensChanged.Trigger(actor.ActorGuid);
          }
        }
        else if (actor != null)
        {
          // A position that is new since the snapshot has no recorded containers, so the actor's
          // locked containers are removed.
          actor.RemoveLockedTeamPositionActorContainerInstances(false);
        }
        else if (recordedLockedInfo != null)
        {
          // The position no longer has an actor, so listeners are told to clear what was locked to
          // it.
          EventClearLockedTeamPosition.Trigger(m_TeamIndex, recordedLockedInfo.m_SourceTeamPosition);
        }
      }

      m_RecordedLockedTeamPositionInfos.Clear();
    }

    public void InitializeAutomatedTesting()
    {
      if (m_BattleAutomatedCoverageTestState != null && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS))
      {
        foreach (ActorInstance actor in m_Actors)
        {
          m_BattleAutomatedCoverageTestState.MarkActorAsUsed(actor.ActorDataId);
        }
        m_BattleAutomatedCoverageTestState.AddUnusedActorsToSummonQueue(this);
      }
    }

    public bool AutomatedTestInProgress()
    {
      return m_BattleAutomatedCoverageTestState != null;
    }

    public void AddToSummonQueueOnActorRemoval()
    {
      ++m_ActorsToAddToSummonQueueCount;
    }
  }
}
