/*
 * Tracks which actor classes an automated coverage battle has used and feeds them into a team's
 * summon queue. The constructor collects every actor resource marked for automated tests, keeping
 * roster actors for the hero team and non-roster actors otherwise. Team.InitializeAutomatedTesting
 * marks the starting actors as used and queues the rest through AddUnusedActorsToSummonQueue.
 * After removals, Team calls AddUsedActorToSummonQueue, which cycles through the whole list. Both
 * paths go through Team.QueueSummon, so entries land in the team's ordinary queue at the back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.Combat.Test
{
  public class BattleAutomatedCoverageTestState
  {
    private class ActorData
    {
      public string   m_actorId;
      public bool     m_used;

      public ActorData(string actorId)
      {
        m_actorId = actorId;
        m_used    = false;
      }
    }

    private int m_NextActorForQueueingIndex;
    /// <summary>
    /// Kept in resource database order, which fixes the order in which actors are queued.
    /// </summary>
    private List<ActorData> m_ActorClasses = new List<ActorData>();
    
    public BattleAutomatedCoverageTestState(bool isHeroTeam)
    {
      int resourceCount = Singleton<ResourceDatabaseActors>.Instance.GetNumberOfResources();
      for (int actorIndex = 0; actorIndex < resourceCount; ++actorIndex)
      {
        ResourceActor actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResourceAtIndex(actorIndex);
        ActorDataClass actorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(actorResource.name);
        if (isHeroTeam)
        {
          // Hero and enemy lists split on IsPopulateInRoster; both require
          // m_IncludeInAutomatedTests.
          if (actorDataClass.IsPopulateInRoster && actorResource.m_IncludeInAutomatedTests)
          {
            m_ActorClasses.Add(new ActorData(actorResource.name));
          }
        }
        else
        {
          if (!actorDataClass.IsPopulateInRoster && actorResource.m_IncludeInAutomatedTests)
          {
            m_ActorClasses.Add(new ActorData(actorResource.name));
          }
        }
      }

      AutomatedTestTimeDisplayBhv.EnableAutomatedTestTimeDisplay();
    }

    public int GetActorCount()
    {
      return m_ActorClasses.Count;
    }

    public string GetActorAtIndex(int index)
    {
      if (index < m_ActorClasses.Count)
      {
        return m_ActorClasses[index].m_actorId;
      }
      return null;
    }

    /// <summary>
    /// Flags only the first entry with this id; an id not in the list is ignored.
    /// </summary>
    public void MarkActorAsUsed(string actorId)
    {
      for (int actorIndex = 0; actorIndex < m_ActorClasses.Count; ++actorIndex)
      {
        if (m_ActorClasses[actorIndex].m_actorId == actorId)
        {
          m_ActorClasses[actorIndex].m_used = true;
          break;
        }
      }
    }

    public void AddUnusedActorsToSummonQueue(Team summonQueueTeam)
    {
      foreach (ActorData actor in m_ActorClasses)
      {
        if (!actor.m_used)
        {
          summonQueueTeam.QueueSummon(actor.m_actorId, false);
        }
      }
    }

    /// <summary>
    /// Round-robin over all entries regardless of m_used: with three entries, successive calls
    /// queue indices 0, 1, 2, 0.
    /// </summary>
    public void AddUsedActorToSummonQueue(Team summonQueueTeam)
    {
      if (m_ActorClasses.Count > 0)
      {
        summonQueueTeam.QueueSummon(m_ActorClasses[m_NextActorForQueueingIndex].m_actorId, false);

        ++m_NextActorForQueueingIndex;
        if (m_NextActorForQueueingIndex >= m_ActorClasses.Count)
        {
          m_NextActorForQueueingIndex = 0;
        }
      }
    }

    public bool QueueEmptied { get; set; }

    /// <summary>
    /// Marks the entry at the shared cursor as used and returns it, advancing the same cursor that
    /// AddUsedActorToSummonQueue uses.
    /// </summary>
    public string PopActor()
    {
      m_ActorClasses[m_NextActorForQueueingIndex].m_used = true;

      return m_ActorClasses[m_NextActorForQueueingIndex++].m_actorId;
    }

    public void AddActor(string actorId)
    {
      m_ActorClasses.Add(new ActorData(actorId));
    }

    /// <summary>
    /// After this, AddUnusedActorsToSummonQueue would queue every entry again.
    /// </summary>
    public void ClearUsedFlags()
    {
      for (int actorIndex = 0; actorIndex < m_ActorClasses.Count; ++actorIndex)
      {
        m_ActorClasses[actorIndex].m_used = false;
      }
    }

    /// <summary>
    /// True when either coverage preference is on.
    /// </summary>
    public static bool IsRunningCoverageTest()
    {
      return (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_RUN_COVERAGE_TEST) ||
          TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS));
    }
  }
}
