/*
 * Loads summon configuration and sequence definitions from text resources, and runs a team's
 * summon queues. A SummonController is built by its Team, given a configuration and wave actor ids
 * in Init, then subscribes to summon events and queries in PostCreate until Destroy unsubscribes.
 * Requests arrive from Init, the EventSummonQueueActor handler, Team.QueueSummon and the
 * configured sequence, and land in either an ordinary queue or a wave queue. Each Process call
 * first queues the sequence elements whose conditions hold, then drains both queues front to back
 * while the team has room, firing EventCreateActor for each summon and reporting whether anything
 * was summoned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Condition;
using Assets.Code.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Resource;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Combat.Summon
{
  public class LibrarySummonControllerConfiguration : Library<string, SummonControllerConfigurationDefinition>
  {
    [SerializeField]
    public ResourceDatabaseText   m_ResourceDatabase;

    /// <summary>
    /// Builds one definition per resource, in database order, and calls Init on each before adding
    /// it, so every definition in the library has been initialised.
    /// </summary>
    protected override void InitInternal()
    {
      int resourceCount = m_ResourceDatabase.GetNumberOfResources();
      for (int resourceIndex = 0; resourceIndex < resourceCount; ++resourceIndex)
      {
        ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
        SummonControllerConfigurationDefinition elementDefinition = new SummonControllerConfigurationDefinition(resourceText.m_Name, resourceText.m_Data);
        elementDefinition.Init();

        AddLibraryElement(elementDefinition);
      }
    }

    public override IResourceDatabase GetResourceDatabase()
    {
      return m_ResourceDatabase;
    }
  }

  public class LibrarySummonSequenceElement : Library<string, SummonSequenceElementDefinition>
  {
    [SerializeField]
    public ResourceDatabaseText   m_ResourceDatabase;

    /// <summary>
    /// Same per-resource loading as LibrarySummonControllerConfiguration, producing sequence
    /// element definitions instead.
    /// </summary>
    protected override void InitInternal()
    {
      int resourceCount = m_ResourceDatabase.GetNumberOfResources();
      for (int resourceIndex = 0; resourceIndex < resourceCount; ++resourceIndex)
      {
        ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
        SummonSequenceElementDefinition elementDefinition = new SummonSequenceElementDefinition(resourceText.m_Name, resourceText.m_Data);
        elementDefinition.Init();

        AddLibraryElement(elementDefinition);
      }
    }

    public override IResourceDatabase GetResourceDatabase()
    {
      return m_ResourceDatabase;
    }
  }

  public class SummonController
  {
    /// <summary>
    /// Excluded from JSON; the owning Team passes itself to the constructor, and LoadFromJson
    /// applies saved fields onto this existing instance, so the link survives a load.
    /// </summary>
    [DontSerializeToJson]
    private Team                            m_Team;
    private SummonControllerConfigurationDefinition m_SummonControllerConfiguration;

    /// <summary>
    /// Ordinary summons, drained first in each pass and not gated on the team being empty.
    /// </summary>
    private List<SummonQueueElement>        m_Queue;
    /// <summary>
    /// Wave summons, drained only when the team's total actor size is zero at the moment the wave
    /// queue gets its turn.
    /// </summary>
    private List<SummonQueueElement>        m_WaveQueue;

    public SummonController(Team team)
    {
      m_Queue                    = new List<SummonQueueElement>();
      m_WaveQueue                = new List<SummonQueueElement>();
      m_Team                     = team;
    }

    /// <summary>
    /// Every wave id is queued at the BACK with removeAfterProcess false, so it stays queued until
    /// summoned; each Queue call also lets the Team react through OnQueueSummon.
    /// </summary>
    public void Init(SummonControllerConfigurationDefinition summonControllerConfiguration, IReadOnlyList<string> waveQueueActorClassIds)
    {
      m_SummonControllerConfiguration = summonControllerConfiguration;
      foreach (string actorClassId in waveQueueActorClassIds)
      {
        Queue(actorClassId, true);
      }
    }

    /// <summary>
    /// Pair with Destroy, which removes the same two handlers added here.
    /// </summary>
    public void PostCreate()
    {
      AddEventListeners();
    }

    public void Destroy()
    {
      RemoveEventListeners();
    }

    public JToken SaveToJson()
    {
      return JsonSerializationUtils.PerFieldToJson(this);
    }

    public void LoadFromJson(JObject data)
    {
      JsonSerializationUtils.PerFieldApplyTo(this, data);
    }

    public void AddEventListeners()
    {
      EventManager.AddListener<EventSummonQueueActor>(HandleEventSummonQueueActor);
      EventManager.AddListener<QuerySummonController>(HandleQuerySummonController);
    }

    public void RemoveEventListeners()
    {
      EventManager.RemoveListener<EventSummonQueueActor>(HandleEventSummonQueueActor);
      EventManager.RemoveListener<QuerySummonController>(HandleQuerySummonController);
    }

    /// <summary>
    /// Each registered controller receives the event; only the one whose team index matches queues
    /// the actor, keeping the event's location type and removal flag.
    /// </summary>
    private void HandleEventSummonQueueActor(EventSummonQueueActor summonQueueActorEvent)
    {
      if (m_Team != null && m_Team.m_TeamIndex == summonQueueActorEvent.m_TeamIndex)
      {
        SummonQueueElement summonQueueElement = new SummonQueueElement(summonQueueActorEvent.m_ActorClassId, summonQueueActorEvent.m_LocationType, summonQueueActorEvent.m_RemoveAfterProcess);
        Queue(summonQueueElement, summonQueueActorEvent.m_IsWave);
      }
    }

    /// <summary>
    /// Answers only for its own team index; without a configuration, m_ShowWaveProgress keeps
    /// whatever value the query already held.
    /// </summary>
    private void HandleQuerySummonController(QuerySummonController query)
    {
      if (m_Team == null)
      {
        Debug.LogError("Missing m_Team for QuerySummonController handler.");
        return;
      }

      if (m_Team.m_TeamIndex != query.m_TeamIndex)
      {
        return;
      }

      query.m_HasWaveQueue = (m_WaveQueue.Count > 0);

      if (m_SummonControllerConfiguration != null)
      {
        query.m_ShowWaveProgress = m_SummonControllerConfiguration.m_ShowWaveProgress;
      }
    }

    /// <summary>
    /// Appends to the back of the chosen queue, then calls Team.OnQueueSummon, which triggers
    /// replace events for summon-replaceable actors when the new actor's size exceeds the room
    /// left.
    /// </summary>
    private void Queue(SummonQueueElement summonQueueElement, bool isWave)
    {
      if (isWave)
      {
        m_WaveQueue.Add(summonQueueElement);
      }
      else
      {
        m_Queue.Add(summonQueueElement);
      }

      m_Team.OnQueueSummon(summonQueueElement);
    }

    /// <summary>
    /// Plain requests are placed at the BACK with the removal flag off.
    /// </summary>
    public void Queue(string actorClassId, bool isWave)
    {
      SummonQueueElement summonQueueElement = new SummonQueueElement(actorClassId, SummonLocationType.BACK, false);
      Queue(summonQueueElement, isWave);
    }

    /// <summary>
    /// The sequence runs before the queues so elements it adds can be summoned in the same pass;
    /// the result is true only if at least one actor was summoned from either queue.
    /// </summary>
    public bool Process()
    {
      ProcessSequence();
      return ProcessQueues();
    }

    /// <summary>
    /// Re-evaluates every sequence element on each call with an empty condition input, so an
    /// element whose conditions keep holding is queued again every pass. Its m_IfRoom becomes the
    /// removal flag: if it is still queued after this pass, it is dropped rather than kept.
    /// </summary>
    private void ProcessSequence()
    {
      if (m_SummonControllerConfiguration != null)
      {
        foreach (SummonSequenceElementDefinition element in m_SummonControllerConfiguration.Sequence)
        {
          if (element != null)
          {
            bool isValid = true;

            ConditionCalculation.Input input = new ConditionCalculation.Input();
            isValid &= ConditionCalculation.IsAnyConditionsMet(element.AnyConditions, input);
            isValid &= ConditionCalculation.IsAllConditionsMet(element.AllConditions, input);

            if (isValid)
            {
              SummonQueueElement summonQueueElement = new SummonQueueElement(element.m_ActorClassId, element.m_LocationType, element.m_IfRoom);
              Queue(summonQueueElement, false);
            }
          }
        }
      }
    }

    /// <summary>
    /// Uses |= rather than || so the wave queue is still processed after the ordinary queue summons
    /// something.
    /// </summary>
    private bool ProcessQueues()
    {
      bool updated = false;
      updated |= ProcessQueue(m_Queue, false);
      updated |= ProcessQueue(m_WaveQueue, true);
      return updated;
    }

    /// <summary>
    /// Drains from the front while the team has room for the front actor's size; the first element
    /// that does not fit stops the loop, so smaller actors behind it wait. An element that fits is
    /// popped whether or not its summon conditions hold, so failing conditions discard it.
    /// </summary>
    private bool ProcessQueue(List<SummonQueueElement> summonQueue, bool isWave)
    {
      bool RemovePredicate(SummonQueueElement summonQueueElement)
      {
        return summonQueueElement.m_RemoveAfterProcess;
      }

      bool updated = false;
      bool processQueue = true;
      // Next free front index: FRONT summons take it and bump it, so two FRONT summons in one pass
      // land at 0 then 1 and keep their queue order.
      int  resetFrontLocationCounter = 0;

      if (isWave)
      {
        // Decided once, after the ordinary queue has been processed in the same pass.
        processQueue = (m_Team.GetActorsSize() == 0);
      }

      while (summonQueue.Count > 0 && processQueue)
      {
        if (summonQueue.Count > 0)
        {
          int teamSize = m_Team.GetActorsSize();
          if (teamSize < m_Team.m_TeamSize)
          {
            SummonQueueElement summonQueueElement = summonQueue.First();

            ActorDataClass actorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(summonQueueElement.m_ActorClassId);
            // Unknown class ids count as size 1 and skip the summon condition check.
            int actorSize = 1;
            if (actorDataClass != null)
            {
              actorSize = actorDataClass.m_Size;
            }

            // Example: team size 4 with actors totalling 3 leaves room 1, so a size 2 actor stops
            // the loop and stays queued.
            if (m_Team.m_TeamSize - teamSize >= actorSize)
            {
              bool conditionsMet = true;
              if (actorDataClass != null)
              {
                ConditionCalculation.Input input = new ConditionCalculation.Input();
                conditionsMet &= ConditionCalculation.IsAnyConditionsMet(actorDataClass.SummonAnyConditions, input);
                conditionsMet &= ConditionCalculation.IsAllConditionsMet(actorDataClass.SummonAllConditions, input);
              }

              if (conditionsMet)
              {
                int summonIndex = 0;
                switch (summonQueueElement.m_LocationType)
                {
                  case SummonLocationType.FRONT:
                    summonIndex = resetFrontLocationCounter;
                    break;
                  case SummonLocationType.BACK:
                    summonIndex = m_Team.GetNumberOfActors();
                    break;
                  case SummonLocationType.RANDOM:
                    // The FRONT counter is the lower bound and the current actor count the upper
                    // bound.
                    summonIndex = RandomContainer.Range(RandomIdentifier.SUMMON, resetFrontLocationCounter, m_Team.GetNumberOfActors());
                    break;
                }

                // A BACK or RANDOM summon that lands on the counter also advances it, so a later
                // FRONT summon goes after it.
                if (summonIndex == resetFrontLocationCounter)
                {
                  ++resetFrontLocationCounter;
                }

                // Creation goes through EventCreateActor; this method does not touch the team's
                // actor list itself.
                EventCreateActor.Trigger(m_Team.m_TeamIndex, summonIndex, summonQueueElement.m_ActorClassId, false, true, isWave);
                updated = true;
              }

              summonQueue.PopFront();
            }
            else
            {
              processQueue = false;
            }
          }
          else
          {
            processQueue = false;
          }
        }
        else
        {
          processQueue = false;
        }
      }

      // Leftover elements flagged m_RemoveAfterProcess, such as sequence elements with m_IfRoom
      // set, are discarded; unflagged elements wait for the next pass.
      if (summonQueue.Count > 0)
      {
        summonQueue.RemoveAll(RemovePredicate);
      }

      // Fired at most once per queue per pass, and only when something was summoned.
      if (updated)
      {
        EventSummonProcessed.Trigger(isWave);
      }

      return updated;
    }

    /// <summary>
    /// False when no configuration was given.
    /// </summary>
    public bool ShowWaveProgress()
    {
      return m_SummonControllerConfiguration != null &&
        m_SummonControllerConfiguration.m_ShowWaveProgress == true;
    }

    /// <summary>
    /// Team reads this to tell whether any summon is still pending in either queue.
    /// </summary>
    public bool IsQueuesEmpty
    {
      get { return (m_Queue.Count == 0 && m_WaveQueue.Count == 0); }
    }
  }
}
