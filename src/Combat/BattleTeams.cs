/*
 * Keeps the list of teams for one battle and answers actor and team lookups for the rest of combat
 * through EventManager listeners. Create builds each team from Parameters, fetching actors from
 * the actor library, giving each a controller and applying the configured effects. PostCreate then
 * registers the listeners and lets each team finish setup, and Destroy removes the listeners,
 * tears the teams down and empties the list. SaveToJson and LoadFromJson write and read the team
 * list under a single array. GetTeam and GetRankFromActor index m_Teams directly by team index, so
 * list position and team index are expected to match, as Create arranges.
 */
using Assets.Code.Actor;
using ActorController = Assets.Code.Actor.ActorController;
using Assets.Code.Actor.ActorController;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Campaign;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Queries;
using Assets.Code.Combat.Summon;
using Assets.Code.Combat.Test;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using RedExternal;
using System;
using System.Collections.Generic;

namespace Assets.Code.Combat
{
  public class BattleTeams : IBattleSystem
  {
    /// <summary>
    /// Input for Create: one TeamParameters entry per team, and the order of m_TeamParameters
    /// decides each team's index, so the first entry becomes team 0, the hero team.
    /// </summary>
    public class Parameters
    {
      public class TeamParameters
      {
        /// <summary>
        /// Every list starts empty rather than null, so Create can test Count on each one without a
        /// null check.
        /// </summary>
        public TeamParameters() 
        {
          m_Guids = new List<uint>();
          m_BattleconfigurationEffects = new List<SourceDefinition<EffectDefinition>>();
          m_TeamStoryEffectGroups = new List<EffectGroup<StoryDataEffectType>>();
          m_SelectionActorStoryEffectGroups = new List<EffectGroup<StoryDataEffectType>>();
          m_AdditionalActorClassIds = new List<string>();
        }

        /// <summary>
        /// Actor guids looked up in the actor library when the team is built; a guid with no
        /// library entry is logged as an error and skipped, so the team can end up with fewer
        /// actors than guids.
        /// </summary>
        public List<uint> m_Guids;

        // Controller
        public ActorControllerType m_ActorControllertype;
        /// <summary>
        /// Passed unchanged to the Team constructor together with the controller type, which
        /// CreateActorController later reads back as the team's default.
        /// </summary>
        public SummonControllerConfigurationDefinition m_SummonControllerConfiguration;

        // Effects
        public List<SourceDefinition<EffectDefinition>> m_BattleconfigurationEffects;
        /// <summary>
        /// Story effect groups applied to every actor added to this team.
        /// </summary>
        public List<EffectGroup<StoryDataEffectType>> m_TeamStoryEffectGroups;
        /// <summary>
        /// Guid of the one actor that also gets m_SelectionActorStoryEffectGroups; if it matches no
        /// actor in m_Guids, those groups are never applied.
        /// </summary>
        public uint m_SelectionStoryChoiceActorGuid;
        public List<EffectGroup<StoryDataEffectType>> m_SelectionActorStoryEffectGroups;

        // Size
        public int m_TeamSize;

        // Coverage tests
        public BattleAutomatedCoverageTestState m_AutomatedTestState;
        /// <summary>
        /// Handed straight to the Team constructor along with m_AutomatedTestState.
        /// </summary>
        public List<string> m_AdditionalActorClassIds;
      }

      public Parameters()
      {
        m_TeamParameters = new List<TeamParameters>();
      }

      public List<TeamParameters> m_TeamParameters;
    } // class Parameters

    /// <summary>
    /// Team 0 is treated as the hero side: Destroy passes false for it, the friendly query collects
    /// only this team, and GetDefaultActorControllerType gives it INPUT.
    /// </summary>
    public const int HERO_TEAM_INDEX = 0;
    public const int ENEMY_TEAM_INDEX = 1;

    public const int DEFAULT_TEAM_SIZE = 4;

    public const string JSON_ID = "teams";
    public const string JSON_KEY_TEAMS = "teams";

    /// <summary>
    /// Excluded from automatic serialization; SaveToJson writes the teams itself through
    /// Team.ToJson.
    /// </summary>
    [DontSerializeToJson]
    private List<Team> m_Teams;

    public BattleTeams()
    {
      m_Teams = new List<Team>();
    }

    /// <summary>
    /// Appends one team per parameter entry, so two entries on an empty list give teams 0 and 1.
    /// Because it appends, a second call without Destroy continues numbering from the current
    /// count.
    /// </summary>
    public void Create(Parameters battleTeamsParameters, BattleModifierDefinition battleModifier)
    {
      foreach (Parameters.TeamParameters teamParameters in battleTeamsParameters.m_TeamParameters)
      {
        // add new team
        int teamIndex = m_Teams.Count;
        // The index is the count before the add, which keeps team index equal to position in
        // m_Teams.
        Team newTeam = new Team(teamParameters.m_TeamSize, teamIndex, teamParameters.m_ActorControllertype, teamParameters.m_SummonControllerConfiguration, battleModifier, teamParameters.m_AutomatedTestState, teamParameters.m_AdditionalActorClassIds);

        List<uint> actorGuids = teamParameters.m_Guids;
        for (int actorIndex = 0, count = actorGuids.Count; actorIndex < count; actorIndex++)
        {
          // Actors must already exist in the actor library; this method only looks them up and
          // attaches them.
          ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuids[actorIndex]);
          if (actor != null)
          {
            // add actor
            ActorController.ActorControllerBase actorController = CreateActorController(actor, newTeam);
            // The actor is added before any effects are applied, so each effect application sees
            // an actor already placed on a team.
            newTeam.AddActor(actor, actorController, false, false);

            // apply effects
            if (teamParameters.m_BattleconfigurationEffects.Count > 0)
            {
              // Effects are applied once per actor, so three actors with two configuration effects
              // means three Apply calls, each carrying both effects.
              EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(teamParameters.m_BattleconfigurationEffects, actor));
            }
            if (teamParameters.m_TeamStoryEffectGroups.Count > 0)
            {
              EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(actor), teamParameters.m_TeamStoryEffectGroups);
            }

            // Only the actor whose guid equals the selection choice guid gets the extra story
            // groups, and only when that list is non-empty.
            if (teamParameters.m_SelectionStoryChoiceActorGuid == actor.ActorGuid &&
                teamParameters.m_SelectionActorStoryEffectGroups.Count > 0)
            {
              EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(actor), teamParameters.m_SelectionActorStoryEffectGroups);
            }
          }
          else
          {
            UnityEngine.Debug.LogErrorFormat("BattleTeams: Cant create actor because no actor exists with actor guid: {0}", actorGuids[actorIndex]);
          }
        }
        // Automated testing is set up after all actors are added, and the team joins m_Teams only
        // afterwards, so lookups through this class cannot see a team while it is still being
        // built.
        newTeam.InitializeAutomatedTesting();
        m_Teams.Add(newTeam);
      }
    }

    /// <summary>
    /// Listeners are registered here rather than in Create, so queries and events are handled only
    /// between PostCreate and Destroy.
    /// </summary>
    public void PostCreate(BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad)
    {
      AddEventListeners();
      foreach (Team team in m_Teams)
      {
        team.PostCreate();
      }
    }

    /// <summary>
    /// Tears down in the reverse order of setup: listeners go first, so no event reaches a team
    /// that is being destroyed.
    /// </summary>
    public void Destroy(BattleResult battleResult)
    {
      RemoveEventListeners();
      foreach (Team team in m_Teams)
      {
        // The first argument is true for every team except the hero team.
        team.Destroy(team.m_TeamIndex != HERO_TEAM_INDEX, battleResult);
      }
      // Clearing the list lets a later Create number its teams from 0 again.
      m_Teams.Clear();
    }

    public string GetJsonId()
    {
      return JSON_ID;
    }

    /// <summary>
    /// Produces an object with one array under JSON_KEY_TEAMS, holding one entry per team in list
    /// order; LoadFromJson reads the same shape.
    /// </summary>
    public JToken SaveToJson()
    {
      JObject jObject = new JObject();
      JArray jTeamArray = new JArray();
      foreach(Team team in m_Teams)
      {
        jTeamArray.Add(team.ToJson());
      }
      jObject[JSON_KEY_TEAMS] = jTeamArray;
      return jObject;
    }

    /// <summary>
    /// Expects an array under JSON_KEY_TEAMS and appends the decoded teams to m_Teams in array
    /// order; entries for which Team.FromJson returns null are skipped.
    /// </summary>
    public void LoadFromJson(JObject data)
    {
      JArray teamArray = data[JSON_KEY_TEAMS] as JArray;
      for(int index = 0; index < teamArray.Count; ++index)
      {
        Team team = Team.FromJson(teamArray[index], this);
        if (team != null)
        {
          m_Teams.Add(team);
        }
      }
    }

    /// <summary>
    /// The set of handlers registered here has to stay identical to the set removed in
    /// RemoveEventListeners, or a handler would keep answering after Destroy.
    /// </summary>
    private void AddEventListeners()
    {
      EventManager.AddListener<EventCreateActor>(HandleEventCreateActor);
      EventManager.AddListener<EventActorDeath>(HandleEventActorDeath);

      EventManager.AddListener<Actor.Events.EventDebugUpdateEnemyTeamControllers>(HandleEventDebugUpdateEnemyTeamControllers);

      // queries
      EventManager.AddListener<UI.Queries.QueryCurrentActors>(HandleQueryCurrentActors);
      EventManager.AddListener<QueryActorTeamInfo>(HandleQueryActorTeamInfo);
      EventManager.AddListener<QueryActorValidShuffleRank>(HandleQueryActorValidShuffleRank);
      EventManager.AddListener<QueryActorValidSortTeamPosition>(HandleQueryActorValidSortTeamPosition);
      EventManager.AddListener<QueryTeamActors>(HandleQueryTeamActors);
      EventManager.AddListener<QueryFriendlyTeamActors>(HandleQueryFriendlyTeamActors);
      EventManager.AddListener<QueryEnemyTeamActors>(HandleQueryEnemyTeamActors);
      EventManager.AddListener<QueryRandomTeamActorGuids>(HandleQueryRandomTeamActorGuids);
    }

    private void RemoveEventListeners()
    {
      EventManager.RemoveListener<EventCreateActor>(HandleEventCreateActor);
      EventManager.RemoveListener<Actor.Events.EventActorDeath>(HandleEventActorDeath);

      EventManager.RemoveListener<Actor.Events.EventDebugUpdateEnemyTeamControllers>(HandleEventDebugUpdateEnemyTeamControllers);

      // queries
      EventManager.RemoveListener<UI.Queries.QueryCurrentActors>(HandleQueryCurrentActors);
      EventManager.RemoveListener<QueryActorTeamInfo>(HandleQueryActorTeamInfo);
      EventManager.RemoveListener<QueryActorValidShuffleRank>(HandleQueryActorValidShuffleRank);
      EventManager.RemoveListener<QueryActorValidSortTeamPosition>(HandleQueryActorValidSortTeamPosition);
      EventManager.RemoveListener<QueryTeamActors>(HandleQueryTeamActors);
      EventManager.RemoveListener<QueryFriendlyTeamActors>(HandleQueryFriendlyTeamActors);
      EventManager.RemoveListener<QueryEnemyTeamActors>(HandleQueryEnemyTeamActors);
      EventManager.RemoveListener<QueryRandomTeamActorGuids>(HandleQueryRandomTeamActorGuids);
    }

    /// <summary>
    /// Appends, across every team, the guid of each non-null actor that is not flagged for
    /// destruction; the query's list is added to, not replaced.
    /// </summary>
    private void HandleQueryCurrentActors(UI.Queries.QueryCurrentActors currentActorsQuery)
    {
      for (int teamIndex = 0, teamIndexCount = m_Teams.Count; teamIndex < teamIndexCount; teamIndex++)
      {
        Team team = m_Teams[teamIndex];
        for (int actorIndex = 0, actorIndexCount = team.GetNumberOfActors(); actorIndex < actorIndexCount; actorIndex++)
        {
          ActorInstance currentActor = team.GetActorAtIndex(actorIndex);
          if(currentActor != null && !currentActor.GetShouldDestroy())
          {
            currentActorsQuery.m_CurrentActorGuids.Add(currentActor.m_ActorGuid);
          }          
        }
      }
    }

    /// <summary>
    /// For an unknown guid this reports team 0 and rank -1, because of the fallbacks in
    /// GetTeamIndexFromActorGuid and GetRankFromActorGuid.
    /// </summary>
    private void HandleQueryActorTeamInfo(QueryActorTeamInfo actorTeamInfoQuery)
    {
      actorTeamInfoQuery.m_TeamIndex = GetTeamIndexFromActorGuid(actorTeamInfoQuery.m_ActorGuid);
      actorTeamInfoQuery.m_Rank = GetRankFromActorGuid(actorTeamInfoQuery.m_ActorGuid);
    }

    /// <summary>
    /// Picks a random new team position for an actor. The candidates are the positions of its
    /// teammates, minus positions teammates are already headed to. With an actor at 1, teammates at
    /// 0, 2 and 3, and the one at 3 targeting 0, the candidates are 2 and 3. When no candidates
    /// remain, the actor keeps its own position.
    /// </summary>
    private void HandleQueryActorValidShuffleRank(QueryActorValidShuffleRank actorValidShuffleRankQuery)
    {
      // Returns 0 for an empty list, but it is only called after the caller has checked that
      // candidates remain.
      int GetRandomShuffleTeamPosition(List<int> shuffleTeamPositions)
      {
        int randomShuffleTeamPosition = 0;
        if (shuffleTeamPositions.Count > 0)
        {
          // randomly choose a rank from remaining valid positions
          int randomShuffleTeamPositionIndex = RandomContainer.UpTo(RandomIdentifier.COMBAT, shuffleTeamPositions.Count);
          randomShuffleTeamPosition = shuffleTeamPositions[randomShuffleTeamPositionIndex];
        }
        return randomShuffleTeamPosition;
      }

      Team team = GetTeamFromActorGuid(actorValidShuffleRankQuery.m_ActorGuid);
      if (team != null)
      {
        int teamPosition = GetTeamPositionFromActorGuid(actorValidShuffleRankQuery.m_ActorGuid);
        RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"Shuffle: Calculating for Actor:{actorValidShuffleRankQuery.m_ActorGuid} at team position {teamPosition}");
        List<int> possibleShuffleTeamPositions = new List<int>();
        List<int> actorTargetTeamPositionOffsets = new List<int>();
        // The loop index is taken as the team position, which relies on GetActorAtIndex being
        // ordered by team position.
        for (int teamPositionIndex = 0; teamPositionIndex < team.GetNumberOfActors(); teamPositionIndex++)
        {
          ActorInstance teamActor = team.GetActorAtIndex(teamPositionIndex);
          if (teamActor != null && 
              teamActor.m_ActorGuid != actorValidShuffleRankQuery.m_ActorGuid)
          {
            possibleShuffleTeamPositions.Add(teamPositionIndex);
            if (teamActor.GetHasTargetTeamPositionOffset())
            {
              actorTargetTeamPositionOffsets.Add(teamActor.TargetTeamPosition);
            }
          }
        }
        // The positions other actors are already heading to are passed to RemoveRange to drop them
        // from the candidates.
        possibleShuffleTeamPositions.RemoveRange(actorTargetTeamPositionOffsets);

        RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, "Shuffle: Ideal team positions " + possibleShuffleTeamPositions.ToSeparatedString(", "));
        if (possibleShuffleTeamPositions.Count > 0)
        {
          // randomly choose a rank from remaining valid positions
          actorValidShuffleRankQuery.m_ShuffleTargetTeamPosition = GetRandomShuffleTeamPosition(possibleShuffleTeamPositions);
        }
        else
        {
          actorValidShuffleRankQuery.m_ShuffleTargetTeamPosition = teamPosition;
        }

        RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"Shuffle: Setting target team position for Actor:{actorValidShuffleRankQuery.m_ActorGuid} from {teamPosition} to {actorValidShuffleRankQuery.m_ShuffleTargetTeamPosition}");
      }
    }

    /// <summary>
    /// Finds where the actor would land if its team were sorted by name or class data id. With
    /// names Cara, Abe and Bo, the sorted order is Abe, Bo, Cara, so Bo's target position is 1. If
    /// no actor matches, the query output is left untouched.
    /// </summary>
    private void HandleQueryActorValidSortTeamPosition(QueryActorValidSortTeamPosition actorValidSortTeamPositionQuery)
    {
      Team team = GetTeamFromActorGuid(actorValidSortTeamPositionQuery.m_ActorGuid);
      if (team != null)
      {
        List<ActorInstance> teamActors = new List<ActorInstance>();
        for (int teamActorIndex = 0; teamActorIndex < team.GetNumberOfActors(); teamActorIndex++)
        {
          teamActors.Add(team.GetActorAtIndex(teamActorIndex));
        }
        teamActors.Sort((ActorInstance actorA, ActorInstance actorB) =>
        {
          string actorAValue = "";
          string actorBValue = "";
          // Any sort type not handled here leaves both strings empty, so every comparison returns
          // 0 and the order is whatever List.Sort leaves, which is not guaranteed to be stable.
          switch (actorValidSortTeamPositionQuery.m_ActorSortType)
          {
            case ActorSortType.NAME:
              {
                actorAValue = actorA.ActorName;
                actorBValue = actorB.ActorName;
              }
              break;
            case ActorSortType.CLASS_NAME:
              {
                actorAValue = actorA.ActorDataId;
                actorBValue = actorB.ActorDataId;
              }
              break;
          }

          // string.CompareTo is culture-sensitive, so the order follows the current culture's
          // rules, not ordinal character codes.
          return actorAValue.CompareTo(actorBValue);
        });

        for (int teamPositionIndex = 0; teamPositionIndex < teamActors.Count; teamPositionIndex++)
        {
          if (teamActors[teamPositionIndex].ActorGuid == actorValidSortTeamPositionQuery.m_ActorGuid)
          {
            actorValidSortTeamPositionQuery.m_SortTargetTeamPosition = teamPositionIndex;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Adds a freshly created actor at the position carried by the event. An event with a team
    /// index past the end of m_Teams is ignored without logging, while a guid missing from the
    /// library is logged.
    /// </summary>
    private void HandleEventCreateActor(EventCreateActor createActorEvent)
    {
      Team team = GetTeam(createActorEvent.m_TeamIndex);
      if (team != null)
      {
        ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(createActorEvent.m_CreatedActorGuid);
        if (actor != null)
        {
          ActorController.ActorControllerBase actorController = CreateActorController(actor, team);
          team.AddActor(actor, createActorEvent.m_TeamPosition, actorController, createActorEvent.m_RecordAndApplyLockedTeamPositionInfos, false);
        }
        else
        {
          UnityEngine.Debug.LogErrorFormat("BattleTeams: Cant create actor because no actor exists with actor guid: {0}", createActorEvent.m_CreatedActorGuid);
        }
      }
    }

    /// <summary>
    /// Acts only while the team's automated test is running and the configuration coverage
    /// preference is off. When this team has no queued summons but some team does, it asks this
    /// team to queue a replacement for the removed actor.
    /// </summary>
    private void HandleEventActorDeath(EventActorDeath deadActorEvent)
    {
      Team team = GetTeam(deadActorEvent.m_DyingActorTeamIndex);
      if (team != null)
      {
        if (team.AutomatedTestInProgress() && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS) == false)
        {
          // Check if the team has any summons to perform
          if(team.IsSummonControllerQueuesEmpty())
          {
            // check if any other teams have summons
            bool otherTeamHasSummonsToPerform = false;
            // The dying team is included in this scan, but its queues were just found empty, so
            // only another team can set the flag.
            foreach(Team battleTeamToCheck in m_Teams)
            {
              if(battleTeamToCheck.IsSummonControllerQueuesEmpty() == false)
              {
                otherTeamHasSummonsToPerform = true;
                break;
              }
            }

            // If a team has summons to perform then add to this team to replace the currently performed actor
            if (otherTeamHasSummonsToPerform)
            {
              team.AddToSummonQueueOnActorRemoval();
            }
          }
        }
      }
    }

    /// <summary>
    /// The condition parses as (index matches) == m_IsSameTeam. With m_TeamIndex 1 and m_IsSameTeam
    /// false, it collects every team except team 1; with true, only team 1.
    /// </summary>
    private void HandleQueryTeamActors(QueryTeamActors teamActorsQuery)
    {
      foreach (Team team in m_Teams)
      {
        if (team.m_TeamIndex == teamActorsQuery.m_TeamIndex == teamActorsQuery.m_IsSameTeam)
        {
          for (int actorIndex = 0; actorIndex < team.GetNumberOfActors(); actorIndex++)
          {
            teamActorsQuery.m_TeamActorGuids.Add(team.GetActorAtIndex(actorIndex).m_ActorGuid);
          }
        }
      }
    }

    /// <summary>
    /// Only the hero team passes the check, so this returns the hero actors and the hero team's
    /// size, or leaves the query unchanged if no teams exist.
    /// </summary>
    private void HandleQueryFriendlyTeamActors(QueryFriendlyTeamActors friendlyTeamActorsQuery)
    {
      for (int teamIndex = 0; teamIndex < GetNumberOfTeams(); teamIndex++)
      {
        if (teamIndex == HERO_TEAM_INDEX)
        {
          Team team = GetTeam(teamIndex);
          if (team != null)
          {
            for (int actorIndex = 0; actorIndex < team.GetNumberOfActors(); actorIndex++)
            {
              friendlyTeamActorsQuery.m_FriendlyActorGuids.Add(team.GetActorAtIndex(actorIndex).m_ActorGuid);
            }
            friendlyTeamActorsQuery.m_TeamSize = team.m_TeamSize;
          }
        }
      }
    }

    /// <summary>
    /// Collects actors from every non-hero team; m_TeamSize is overwritten per team and ends up
    /// holding the last non-hero team's size.
    /// </summary>
    private void HandleQueryEnemyTeamActors(QueryEnemyTeamActors enemyTeamActorsQuery)
    {
      for (int teamIndex = 0; teamIndex < GetNumberOfTeams(); teamIndex++)
      {
        if (teamIndex != HERO_TEAM_INDEX)
        {
          Team team = GetTeam(teamIndex);
          if (team != null)
          {
            for (int actorIndex = 0; actorIndex < team.GetNumberOfActors(); actorIndex++)
            {
              enemyTeamActorsQuery.m_EnemyActorGuids.Add(team.GetActorAtIndex(actorIndex).m_ActorGuid);
            }
            enemyTeamActorsQuery.m_TeamSize = team.m_TeamSize;
          }
        }
      }
    }

    /// <summary>
    /// For each team, draws one random actor, never the source actor. On the source's own team the
    /// pick becomes the friendly result, and on any other team it becomes the enemy result. With
    /// several enemy teams, the last one with a candidate wins. If the source is alone on its team,
    /// the friendly result is left unset.
    /// </summary>
    public void HandleQueryRandomTeamActorGuids(QueryRandomTeamActorGuids randomTeamActorGuidsQuery)
    {
      foreach (Team team in m_Teams)
      {
        // flags
        bool actorIsOnSourceTeam = false;
        Bag<uint> randomActorGuids = new Bag<uint>();

        // add actors to random list, excluding the source actor
        foreach (ActorInstance actor in team.Actors)
        {
          if (actor != null)
          {
            if (actor.ActorGuid == randomTeamActorGuidsQuery.m_SourceActorGuid)
            {
              actorIsOnSourceTeam = true;
            }
            else
            {
              randomActorGuids.AddValue(actor.ActorGuid);
            }
          }
        }

        // if we can get a random guid, assign output
        if (randomActorGuids.CanGetRandomValue())
        {
          uint randomActorGuid = randomActorGuids.GetRandomValue(RandomIdentifier.COMBAT);
          if (actorIsOnSourceTeam)
          {
            randomTeamActorGuidsQuery.m_RandomFriendlyTeamActorGuid = randomActorGuid;
          }
          else
          {
            randomTeamActorGuidsQuery.m_RandomEnemyTeamActorGuid = randomActorGuid;
          }
        }
      }
    }

    /// <summary>
    /// Debug hook that swaps the controllers of every actor on the non-hero teams. INPUT and TEST
    /// are built directly. Any other requested type falls back to CreateActorController, which
    /// picks from the actor's class or team rather than from the requested type.
    /// </summary>
    private void HandleEventDebugUpdateEnemyTeamControllers(EventDebugUpdateEnemyTeamControllers obj)
    {
      for (int teamIndex = 0; teamIndex < GetNumberOfTeams(); teamIndex++)
      {
        if (teamIndex != HERO_TEAM_INDEX)
        {
          Team team = GetTeam(teamIndex);
          if (team != null)
          {
            for (int actorIndex = 0; actorIndex < team.GetNumberOfActors(); actorIndex++)
            {
              ActorInstance actor = team.GetActorAtIndex(actorIndex);
              if (obj.m_actorControllerType == ActorControllerType.INPUT)
              {
                actor.SetActorController(new ActorControllerInput(this));
              }
              else if (obj.m_actorControllerType == ActorControllerType.TEST)
              {
                actor.SetActorController(new ActorControllerTest(this));
              }
              else
              {
                ActorController.ActorControllerBase actorController = CreateActorController(actor, team);
                actor.SetActorController(actorController);
              }
            }
          }
        }
      }
    }

    public void SetEnemyTeamInputControllers(bool inputActive)
    {
    }

    public int GetNumberOfTeams()
    {
      return m_Teams.Count;
    }

    /// <summary>
    /// Returns null when the index is at or past the end of the list.
    /// </summary>
    public Team GetTeam(int index)
    {
      Team selectedTeam = null;
      if (index < m_Teams.Count)
      {
        selectedTeam = m_Teams[index];
      }
      return selectedTeam;
    }

    /// <summary>
    /// Returns team instance containing specified actor guid
    /// </summary>
    /// <param name="actorGuid"></param>
    /// <returns></returns>
    public Team GetTeamFromActorGuid(uint actorGuid)
    {
      Team selectedTeam = null;
      for (int teamIter = 0, teamCount = m_Teams.Count; teamIter < teamCount; teamIter++)
      {
        if (m_Teams[teamIter].GetActorFromGuid(actorGuid) != null)
        {
          selectedTeam = m_Teams[teamIter];
          break;
        }
      }
      return selectedTeam;
    }

    /// <summary>
    /// Falls back to 0, the hero team index, when no team holds the guid.
    /// </summary>
    public int GetTeamIndexFromActorGuid(uint actorGuid)
    {
      int teamIndex = 0;
      Team team = GetTeamFromActorGuid(actorGuid);
      if (team != null)
      {
        teamIndex = team.m_TeamIndex;
      }
      return teamIndex;
    }

    public ActorInstance GetActorFromActorGuid(uint actorGuid)
    {
      ActorInstance selectedActor = null;
      for (int teamIter = 0, teamCount = m_Teams.Count; teamIter < teamCount; teamIter++)
      {
        selectedActor = m_Teams[teamIter].GetActorFromGuid(actorGuid);
        if (selectedActor != null)
        {
          break;
        }
      }
      return selectedActor;

    }

    /// <summary>
    /// Compares the fallback indices too, so two unknown guids, or an unknown guid paired with a
    /// hero, count as the same team.
    /// </summary>
    public bool GetIsActorsOnTheSameTeam(uint actorAGuid, uint actorBGuid)
    {
      return GetTeamIndexFromActorGuid(actorAGuid) == GetTeamIndexFromActorGuid(actorBGuid);
    }

    /// <summary>
    /// Without a skill, actors on the source's own team are returned.
    /// </summary>
    public IReadOnlyList<ActorInstance> GetFriendlyActors(ActorInstance sourceActor)
    {
      return GetFriendlyActors(sourceActor, true);
    }

    /// <summary>
    /// A null skill counts as not friendly, so it returns actors on the other teams.
    /// </summary>
    public IReadOnlyList<ActorInstance> GetFriendlyActors(ActorInstance sourceActor, ActorDataSkill actorDataSkill)
    {
      return GetFriendlyActors(sourceActor, actorDataSkill != null ? actorDataSkill.m_IsFriendly : false);
    }

    /// <summary>
    /// Despite the list's name, passing false returns every non-null actor on every other team. For
    /// a source on team 0 with teams 0, 1 and 2, true gives team 0's actors and false gives those
    /// of teams 1 and 2.
    /// </summary>
    public IReadOnlyList<ActorInstance> GetFriendlyActors(ActorInstance sourceActor, bool isFriendly)
    {
      List<ActorInstance> friendlyActors = new List<ActorInstance>();
      foreach (Team team in m_Teams)
      {
        // if our team index is same to source actors team, our actor is a friend, if not we are foe
        if ((team.m_TeamIndex == sourceActor.TeamIndex) == isFriendly)
        {
          for (int actorIndex = 0, actorCount = team.GetNumberOfActors(); actorIndex < actorCount; actorIndex++)
          {
            ActorInstance actor = team.GetActorAtIndex(actorIndex);
            if (actor != null)
            {
              friendlyActors.Add(actor);
            }
          }
        }
      }
      return friendlyActors.AsReadOnly();
    }

    /// <summary>
    /// Returns -1 when no team holds the guid.
    /// </summary>
    private int GetTeamPositionFromActorGuid(uint actorGuid)
    {
      int actorTeamPosition = -1;
      ActorInstance actor = GetActorFromActorGuid(actorGuid);
      if (actor != null)
      {
        actorTeamPosition = actor.TeamPosition;
      }
      return actorTeamPosition;
    }

    /// <summary>
    /// Returns -1 for an unknown guid, while GetRankFromActor itself falls back to 0.
    /// </summary>
    private int GetRankFromActorGuid(uint actorGuid)
    {
      int actorRank = -1;
      ActorInstance actor = GetActorFromActorGuid(actorGuid);
      if (actor != null)
      {
        actorRank = GetRankFromActor(actor);
      }
      return actorRank;
    }

    /// <summary>
    /// Uses the actor's own TeamIndex to index m_Teams directly, finds the actor's slot by guid,
    /// and converts that slot to a rank through the team. It returns 0 when the index is out of
    /// range or the actor is not on that team.
    /// </summary>
    public int GetRankFromActor(ActorInstance actor)
    {
      // calculate current rank, or 0 if can't be determined
      int actorRank = 0;
      int teamIndex = actor.TeamIndex;
      if (teamIndex < m_Teams.Count)
      {
        Team team = m_Teams[teamIndex];
        for (int teamActorIndex = 0, teamActorCount = team.GetNumberOfActors(); teamActorIndex < teamActorCount; teamActorIndex++)
        {
          ActorInstance teamActor = team.GetActorAtIndex(teamActorIndex);
          if (teamActor != null)
          {
            uint teamActorGuid = teamActor.m_ActorGuid;
            uint actorGuid = actor.m_ActorGuid;
            if (teamActorGuid == actorGuid)
            {
              actorRank = team.GetRankAtTeamPosition(teamActorIndex);
              break;
            }
          }
        }
      }
      return actorRank;
    }

    /// <summary>
    /// Forwards both flags to each team in list order, so teams apply their queued changes one
    /// after another, lowest index first.
    /// </summary>
    public void ProcessQueueNextStateChanges(bool processMovement, bool processAddRemove)
    {
      for (int teamIndex = 0, teamCount = m_Teams.Count; teamIndex < teamCount; teamIndex++)
      {
        Team team = m_Teams[teamIndex];
        if (team != null)
        {
          team.ProcessQueueNextStateChanges(processMovement, processAddRemove);
        }
      }
    }

    /// <summary>
    /// True as soon as any actor on any team is in the campaign party roster. inBattle is
    /// reassigned for each actor, but the breaks stop at the first match, so it acts as an
    /// any-match.
    /// </summary>
    public bool GetIsPartyInBattle()
    {
      bool inBattle = false;
      IReadOnlyList<uint> partyActorGuids = Campaign.CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
      for (int teamIndex = 0, teamCount = m_Teams.Count; teamIndex < teamCount; teamIndex++)
      {
        Team team = m_Teams[teamIndex];
        if (team != null)
        {
          for (int teamActorIndex = 0, teamActorCount = team.GetNumberOfActors(); teamActorIndex < teamActorCount; teamActorIndex++)
          {
            ActorInstance teamActor = team.GetActorAtIndex(teamActorIndex);
            if (teamActor != null)
            {
              inBattle = partyActorGuids.Contains(teamActor.ActorGuid);
            }
            if (inBattle)
            {
              break;
            }
          }
        }
        if (inBattle)
        {
          break;
        }
      }
      return inBattle;
    }

    /// <summary>
    /// Hero team actors default to player input, and every other team defaults to the random
    /// controller.
    /// </summary>
    public static ActorControllerType GetDefaultActorControllerType(int teamIndex)
    {
      ActorControllerType actorControllerType = ActorControllerType.RANDOM;
      if (teamIndex == BattleTeams.HERO_TEAM_INDEX)
      {
        actorControllerType = ActorControllerType.INPUT;
      }
      return actorControllerType;
    }

    /// <summary>
    /// The actor's class controller type takes priority unless the test preference disables
    /// overrides. COUNT marks that no override was chosen, in which case the team's type is used.
    /// For a class with COUNT on a RANDOM team, this gives ActorControllerRandom. A type not
    /// handled by the switch, or COUNT with a null team, returns null.
    /// </summary>
    public ActorController.ActorControllerBase CreateActorController(ActorInstance actor, Team team)
    {
      ActorController.ActorControllerBase actorController = null;
      ActorControllerType overrideActorControllerType = ActorControllerType.COUNT;
      if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_DISABLE_ACTOR_CONTROLLER_OVERRIDES))
      {
        if (actor.ActorDataClass != null)
        {
          overrideActorControllerType = actor.ActorDataClass.m_ActorControllerType;
        }
      }
      if (overrideActorControllerType == ActorControllerType.COUNT)
      {
        if (team != null)
        {
          overrideActorControllerType = team.m_ActorControllerType;
        }
      }

      switch (overrideActorControllerType)
      {
        case ActorControllerType.INPUT:
          {
            actorController = new ActorControllerInput(this);
          }
          break;

        case ActorControllerType.RANDOM:
          {
            actorController = new ActorControllerRandom(this);
          }
          break;

        case ActorControllerType.TEST:
          {
            actorController = new ActorControllerTest(this);
          }
          break;

        case ActorControllerType.SEQUENTIAL_SKILL_TEST:
          {
            actorController = new ActorControllerSequentialSkillTest(this);
          }
          break;
      }
      return actorController;
    }
  }
}
