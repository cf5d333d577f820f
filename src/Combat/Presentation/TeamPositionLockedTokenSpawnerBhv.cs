/*
 * Keeps the visual effects of tokens locked to a team position in step with the player team's four
 * positions during combat. Listeners are registered when combat is entered and removed when it is
 * exited; add, remove and negate events only mark the state dirty, and Update then runs
 * RefreshTokens, which compares each actor's current locked tokens with m_tokenIdsByTeamPosition,
 * spawning effects for new ids and despawning those for vanished ones. Replace events act at once
 * and reuse effects shared by both tokens. Effects spawned before the presentation leaves its
 * intro state start muted and are unmuted on that transition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Token.Events;
using Assets.Code.Gfx;
using Assets.Code.Utils;

namespace Assets.Code.Combat.Presentation
{
  public class TeamPositionLockedTokenSpawnerBhv : MonoBehaviour, IGameModeEnterComplete, IGameModeExitComplete
  {
    /// <summary>
    /// Only the player team is handled; every spawn and despawn here uses this index.
    /// </summary>
    private const int TEAM_INDEX_PLAYER = 0;
    /// <summary>
    /// Size of the per-position array; valid positions are 0 to 3 and every team position passed in
    /// must fall in that range.
    /// </summary>
    private const int NUM_TEAM_POSITIONS = 4;

    private void AddListeners()
    {
      EventManager.AddListener<EventCombatPresentationStateChanged>(HandleCombatPresentationStateChanged);
      EventManager.AddListener<EventTokenAdded>(HandleTokenAdded);
      EventManager.AddListener<EventTokenNegated>(HandleTokenNegated);
      EventManager.AddListener<EventTokenRemoved>(HandleTokenRemoved);
      EventManager.AddListener<EventTokenReplaced>(HandleTokenReplaced);
      EventManager.AddListener<EventClearLockedTeamPosition>(HandleClearLockedTeamPosition);
    }

    private void RemoveListeners()
    {
      EventManager.RemoveListener<EventCombatPresentationStateChanged>(HandleCombatPresentationStateChanged);
      EventManager.RemoveListener<EventTokenAdded>(HandleTokenAdded);
      EventManager.RemoveListener<EventTokenNegated>(HandleTokenNegated);
      EventManager.RemoveListener<EventTokenRemoved>(HandleTokenRemoved);
      EventManager.RemoveListener<EventTokenReplaced>(HandleTokenReplaced);
      EventManager.RemoveListener<EventClearLockedTeamPosition>(HandleClearLockedTeamPosition);
    }

    /// <summary>
    /// Effects spawned by a full refresh during intro start muted; they are unmuted once the intro
    /// state is left.
    /// </summary>
    private void HandleCombatPresentationStateChanged(EventCombatPresentationStateChanged evt)
    {
      // Unmutes the effects of every tracked token at every position; setting m_hasLeftIntro first
      // makes later refreshes spawn unmuted.
      if (evt.m_FromState == CombatPresentationState.INTRO)
      {
        m_hasLeftIntro = true;
        foreach (HashSet<string> tokenIds in m_tokenIdsByTeamPosition)
        {
          foreach (string tokenId in tokenIds)
          {
            ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId, true);
            SpawnVfxData[] spawnVfxsDatas = resourceToken.m_SpawnVfxData;
            foreach (SpawnVfxData spawnVfxData in spawnVfxsDatas)
            {
              spawnVfxData.UnmuteAnimators();
            }
          }
        }
      }
    }

    /// <summary>
    /// Add, remove and negate handlers only set the dirty flag, so several events in one frame cost
    /// a single refresh in Update; events for tokens not locked to a position, or coming from a
    /// LOCKED_TEAM_POSITION_TRANSFER source, are ignored.
    /// </summary>
    private void HandleTokenAdded(EventTokenAdded evt)
    {
      if (!evt.m_IsLockedTeamPosition)
      {
        return;
      }

      if (evt.m_SourceType == SourceType.LOCKED_TEAM_POSITION_TRANSFER)
      {
        return;
      }

      m_tokensNeedRefresh = true;
    }

    private void HandleTokenRemoved(EventTokenRemoved evt)
    {
      if (!evt.IsLockedTeamPosition)
      {
        return;
      }

      if (evt.Source == SourceType.LOCKED_TEAM_POSITION_TRANSFER)
      {
        return;
      }

      m_tokensNeedRefresh = true;
    }

    private void HandleTokenNegated(EventTokenNegated evt)
    {
      if (!evt.m_IsLockedTeamPosition)
      {
        return;
      }

      if (evt.m_SourceType == SourceType.LOCKED_TEAM_POSITION_TRANSFER)
      {
        return;
      }

      m_tokensNeedRefresh = true;
    }

    private void HandleTokenReplaced(EventTokenReplaced evt)
    {
      if (!evt.m_IsLockedTeamPosition)
      {
        return;
      }

      if (evt.m_SourceType == SourceType.LOCKED_TEAM_POSITION_TRANSFER)
      {
        return;
      }

      // Replacement is applied at once instead of through a refresh, using the actor's
      // TeamPosition as the index into the per-position sets.
      ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid);
      ReplaceTokenAtTeamPosition(actor.TeamPosition, evt.m_ReplaceAddTokenId, evt.m_ReplaceRemoveTokenId);
    }

    private void HandleClearLockedTeamPosition(EventClearLockedTeamPosition evt)
    {
      // We're only concerned with player's team.
      if (evt.m_TeamIndex != TEAM_INDEX_PLAYER)
      {
        return;
      }

      // The event's position indexes the array directly; its tracked ids are left as they are,
      // only their effects are despawned.
      HashSet<string> tokenIds = m_tokenIdsByTeamPosition[evt.m_TeamPosition];
      foreach (string tokenId in tokenIds)
      {
        ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId, true);
        SpawnVfxData[] spawnVfxsDatas = resourceToken.m_SpawnVfxData;
        foreach (SpawnVfxData spawnVfxData in spawnVfxsDatas)
        {
          spawnVfxData.Despawn(evt.m_TeamIndex, evt.m_TeamPosition, true);
        }
      }
    }

    private void Start()
    {
      // Allocates one empty id set per position; every handler and refresh indexes this array, so
      // it must exist before they run.
      m_tokenIdsByTeamPosition = new HashSet<string>[NUM_TEAM_POSITIONS];
      for (int i = 0; i < NUM_TEAM_POSITIONS; ++i)
      {
        m_tokenIdsByTeamPosition[i] = new HashSet<string>();
      }
    }

    private void Update()
    {
      // RefreshTokens clears the flag when it finishes, so one refresh per dirty period.
      if (m_tokensNeedRefresh)
      {
        RefreshTokens();
      }
    }

    private void RefreshTokens()
    {
      // The list index of each actor guid is taken as the team position; positions beyond the
      // list's count get an empty current set, so all their tracked tokens are despawned.
      QueryTeamActors query = QueryTeamActors.Trigger(TEAM_INDEX_PLAYER, true);
      for (int teamPosition = 0; teamPosition < NUM_TEAM_POSITIONS; ++teamPosition)
      {
        // Scratch set reused for each position to hold the ids the actor has right now.
        m_CurrentTokenIds.Clear();

        if (teamPosition < query.m_TeamActorGuids.Count)
        {
          uint actorGuid = query.m_TeamActorGuids[teamPosition];
          ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
          if (actor != null)
          {
            // Example: position 1 tracks {A, B} and the actor now holds {B, C};
            // SpawnTokenAtTeamPosition skips B as already tracked and spawns C, the loop below
            // despawns A, and the set ends as {B, C}.
            IEnumerable<TokenInstance> tokenInstances = actor.TokenContainer.GetInstances(tokenInstance => tokenInstance.IsLockedTeamPosition);
            foreach (TokenInstance tokenInstance in tokenInstances)
            {
              // Spawned muted during intro; they are unmuted when the combat presentation leaves intro.
              SpawnTokenAtTeamPosition(actor.TeamPosition, tokenInstance.Definition.Id, !m_hasLeftIntro);
              m_CurrentTokenIds.Add(tokenInstance.Definition.Id);
            }
          }
        }
        
        foreach (string tokenId in m_tokenIdsByTeamPosition[teamPosition])
        {
          // Check for token id that we want to remove
          if (m_CurrentTokenIds.Contains(tokenId))
          {
            continue;
          }

          RemoveTokenAtTeamPosition(teamPosition, tokenId);
        }

        // RemoveTokenAtTeamPosition does not touch the set, so this overwrite is what drops ids
        // whose effects were despawned above.
        m_tokenIdsByTeamPosition[teamPosition].Clear();
        m_tokenIdsByTeamPosition[teamPosition].UnionWith(m_CurrentTokenIds);
      }

      m_tokensNeedRefresh = false;
    }

    /// <summary>
    /// Resolves the actor by guid and spawns unmuted at its current team position.
    /// </summary>
    private void AddToken(uint actorGuid, string tokenId)
    {
      ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
      SpawnTokenAtTeamPosition(actor.TeamPosition, tokenId, false);
    }

    private void RemoveToken(uint actorGuid, string tokenId)
    {
      ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
      RemoveTokenAtTeamPosition(actor.TeamPosition, tokenId);
    }

    /// <summary>
    /// Does nothing when the id is not tracked at this position or has no resource; it despawns
    /// every effect of the token but leaves the tracked set to the caller.
    /// </summary>
    private void RemoveTokenAtTeamPosition(int teamPosition, string tokenId)
    {
      HashSet<string> tokenIds = m_tokenIdsByTeamPosition[teamPosition];
      if (!tokenIds.Contains(tokenId))
      {
        return;
      }

      ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId, true);
      if (resourceToken == null)
      {
        return;
      }
      SpawnVfxData[] spawnVfxsDatas = resourceToken.m_SpawnVfxData;
      foreach (SpawnVfxData spawnVfxData in spawnVfxsDatas)
      {
        spawnVfxData.Despawn(TEAM_INDEX_PLAYER, teamPosition, true);
      }
    }

    /// <summary>
    /// When the old token is not tracked here, this falls back to a plain spawn of the new one.
    /// Otherwise effects whose prefab AssetGUID appears on both tokens are transferred instead of
    /// respawned. Example: old prefabs {P, Q}, new {P, R}: P is transferred and notified, R is
    /// spawned, Q is despawned.
    /// </summary>
    private void ReplaceTokenAtTeamPosition(int teamPosition, string addedTokenId, string replacedTokenId)
    {
      HashSet<string> currentTokenIds = m_tokenIdsByTeamPosition[teamPosition];
      if (!currentTokenIds.Contains(replacedTokenId))
      {
        SpawnTokenAtTeamPosition(teamPosition, addedTokenId, false);
        return;
      }

      ResourceToken addTokenResource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(addedTokenId, true);
      ResourceToken replaceTokenResource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(replacedTokenId, true);
      // A missing resource aborts the whole replacement, leaving effects and the tracked set
      // unchanged.
      if (addTokenResource == null || replaceTokenResource == null)
      {
        return;
      }

      // Prefab GUIDs carried over to the new token, so the second loop does not despawn them.
      HashSet<string> reusedSpawnVfxGuids = new HashSet<string>();
      SpawnVfxData[] spawnVfxsDatas = addTokenResource.m_SpawnVfxData;
      foreach (SpawnVfxData spawnVfxData in spawnVfxsDatas)
      {
        // Entries without a valid runtime key are neither spawned nor counted as reused.
        if (!spawnVfxData.Prefab.RuntimeKeyIsValid())
        {
          continue;
        }

        // Attempt to find matching spawn vfx data on replace token.
        SpawnVfxData foundMatchingSpawnVfxData = null;
        foreach (SpawnVfxData replaceSpawnVfxData in replaceTokenResource.m_SpawnVfxData)
        {
          if (spawnVfxData.Prefab.AssetGUID == replaceSpawnVfxData.Prefab.AssetGUID)
          {
            foundMatchingSpawnVfxData = replaceSpawnVfxData;
            break;
          }
        }

        if (foundMatchingSpawnVfxData == null)
        {
          // The spawn vfx data on the new token must be unique.
          spawnVfxData.Spawn(TEAM_INDEX_PLAYER, teamPosition, null);
          continue;
        }

        reusedSpawnVfxGuids.Add(spawnVfxData.Prefab.AssetGUID);
        spawnVfxData.TransferFrom(TEAM_INDEX_PLAYER, teamPosition, foundMatchingSpawnVfxData);

        GameObject spawnedVfx = null;
        // Listeners are told about the swap only when an instance exists at this position after
        // the transfer.
        if (spawnVfxData.TryGetInstanceForTeamPosition(TEAM_INDEX_PLAYER, teamPosition, out spawnedVfx))
        {
          ITokenChange[] tokenChanges = spawnedVfx.GetComponentsInChildren<ITokenChange>();
          foreach (ITokenChange tokenChange in tokenChanges)
          {
            tokenChange.OnTokenReplaced(addedTokenId, replacedTokenId);
          }
        }
      }

      foreach (SpawnVfxData spawnVfxData in replaceTokenResource.m_SpawnVfxData)
      {
        if (reusedSpawnVfxGuids.Contains(spawnVfxData.Prefab.AssetGUID))
        {
          continue;
        }

        // Despawn everything that wasn't transfered.
        spawnVfxData.Despawn(TEAM_INDEX_PLAYER, teamPosition, true);
      }

      // Replace in hash set.
      m_tokenIdsByTeamPosition[teamPosition].Remove(replacedTokenId);
      m_tokenIdsByTeamPosition[teamPosition].Add(addedTokenId);
    }

    /// <summary>
    /// No-op when the id is already tracked here or has no resource. The id is recorded right after
    /// the spawns are requested, so a later refresh will not spawn it again; the delegate handles
    /// each spawned instance, muting it when asked and sending OnTokenAdded to every ITokenChange
    /// under it.
    /// </summary>
    private void SpawnTokenAtTeamPosition(int teamPosition, string tokenId, bool muteAnimator)
    {
      HashSet<string> tokenIds = m_tokenIdsByTeamPosition[teamPosition];
      if (tokenIds.Contains(tokenId))
      {
        return;
      }

      ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId, true);
      if (resourceToken == null)
      {
        return;
      }

      SpawnVfxData[] spawnVfxsDatas = resourceToken.m_SpawnVfxData;
      for (int i = 0; i < spawnVfxsDatas.Length; ++i)
      {
        // The per-iteration local is what the delegate captures, so each callback works on its own
        // spawn data.
        SpawnVfxData spawnVfxData = spawnVfxsDatas[i];
        spawnVfxData.Spawn(TEAM_INDEX_PLAYER, teamPosition, delegate (GameObject spawnedVfx)
        {
          if (muteAnimator)
          {
            spawnVfxData.MuteAnimators();
          }

          ITokenChange[] tokenChanges = spawnedVfx.GetComponentsInChildren<ITokenChange>();
          foreach (ITokenChange tokenChange in tokenChanges)
          {
            tokenChange.OnTokenAdded(tokenId);
          }
        });
      }

      m_tokenIdsByTeamPosition[teamPosition].Add(tokenId);
    }

    /// <summary>
    /// Despawns the rank-locked instances of every tracked token and empties each set, so a later
    /// refresh starts from nothing; used on combat exit and when disabled.
    /// </summary>
    private void DespawnAll()
    {
      foreach (HashSet<string> idSet in m_tokenIdsByTeamPosition)
      {
        foreach (string id in idSet)
        {
          ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(id, true);
          SpawnVfxData[] spawnVfxsDatas = resourceToken.m_SpawnVfxData;
          foreach (SpawnVfxData spawnVfxData in spawnVfxsDatas)
          {
            spawnVfxData.DespawnRankLockedInstances();
          }
        }
        idSet.Clear();
      }
    }

    /// <summary>
    /// Listeners exist only while in combat. When the mode was entered by loading, a refresh runs
    /// at once to rebuild effects for tokens already present.
    /// </summary>
    public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
    {
      if (enteringGameMode == GameModeType.COMBAT)
      {
        AddListeners();
        if (isLoad)
        {
          RefreshTokens();
        }
      }
    }

    public void OnGameModeExitComplete(GameModeType exitingGameMode)
    {
      if (exitingGameMode == GameModeType.COMBAT)
      {
        RemoveListeners();
        // Resetting m_hasLeftIntro makes the next combat's first spawns start muted again.
        DespawnAll();
        m_hasLeftIntro = false;
      }
    }

    private void OnDisable()
    {
      DespawnAll();
    }

    /// <summary>
    /// Token ids whose effects are spawned, one set per team position, indexed 0 to 3.
    /// </summary>
    private HashSet<string>[] m_tokenIdsByTeamPosition;
    /// <summary>
    /// Set by the add, remove and negate handlers; read and cleared in Update through
    /// RefreshTokens.
    /// </summary>
    private bool m_tokensNeedRefresh;
    /// <summary>
    /// False until the presentation leaves INTRO; while false, refreshes spawn muted effects.
    /// </summary>
    private bool m_hasLeftIntro;
    /// <summary>
    /// Scratch set refilled for each position in RefreshTokens to avoid allocating one per call.
    /// </summary>
    private HashSet<string> m_CurrentTokenIds = new HashSet<string>();
  }
}
