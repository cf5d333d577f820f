/*
 * Turns gameplay, profile and game-mode events into achievement unlocks and progress reports for
 * the platform storefront. Listeners for profile, game-over, run start and run end stay registered
 * for the manager's whole life, and run start adds a second set of gameplay listeners that run end
 * removes again. Every handler builds a list of string tags or a predicate and passes it to
 * Process. Process checks each achievement of the matching type, reports its progress and queues
 * an unlock when the predicate passes. Unlocks are marked on the current profile at once and also
 * added to a storefront queue, which LateUpdate sends to the platform one at a time under a time
 * throttle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Affinity;
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Combat;
using BattleConfiguration = Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Game.StageCoach;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Math;
using Assets.Code.Memory;
using Assets.Code.Platform;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Quest;
using Assets.Code.Quest.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Skill;
using Assets.Code.Skill.Events;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.Stress;
using Assets.Code.Unlock;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using RedExternal;
using UnityEngine;
using LibraryAchievement = Assets.Code.Library.Library<string, Assets.Code.Achievements.AchievementDefinition>;
using LibraryActor = Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>;
using LibraryActorDataSkill = Assets.Code.Library.Library<string, Assets.Code.Actor.ActorDataSkill>;
using LibraryBiome = Assets.Code.Library.Library<string, Assets.Code.Map.Generation.Biome.BiomeDefinition>;
using LibraryBossDefinition = Assets.Code.Library.Library<string, Assets.Code.Boss.BossDefinition>;
using LibraryQuest = Assets.Code.Library.Library<string, Assets.Code.Quest.QuestDefinition>;
using LibraryStoryChoiceDefinition = Assets.Code.Library.Library<string, Assets.Code.Story.StoryChoiceDefinition>;
using LibraryUnlock = Assets.Code.Library.Library<string, Assets.Code.Unlock.UnlockDefinition>;

namespace Assets.Code.Achievements {
  /// <summary>
  /// Singleton that receives game-mode entry callbacks through IGameModeEnterStart. Its list of
  /// achievement instances holds one entry per library definition and is sorted by definition id.
  /// </summary>
  public class AchievementsMgr : SingletonMonoBehaviour<AchievementsMgr>, IGameModeEnterStart {
    public const string SAVE_PREFIX = "achievements";
    public const string SAVE_SUFFIX = ".json";
    
    /// <summary>
    /// Full save file name, built from the prefix and suffix constants, which LoadFromJson looks
    /// for inside a load folder.
    /// </summary>
    public static string JsonFilename => SAVE_PREFIX + SAVE_SUFFIX;
    
    /// <summary>
    /// Read-only view of the instance list, which is created in Initialize and set to null in
    /// DoShutdown.
    /// </summary>
    public IReadOnlyList<AchievementInstance> Achievements => m_achievementInsts;
    public AchievementSaveInstance SaveInst => m_saveInst;

    /// <summary>
    /// LateUpdate compares this against the time of the previous platform unlock. With the default
    /// of 0.33, an unlock sent at 10.00 seconds of unscaled time lets the next one go at 10.33 or
    /// later.
    /// </summary>
    [SerializeField][Tooltip("Seconds to wait between achievement unlocks to reduce network traffic.")][Range(0.05f, 2f)]
    private float m_unlockThrottleSeconds = 0.33f;
    
    // achievements unlocked locally but not yet unlocked on the storefront
    private List<string> m_storefrontUnlockQueue;
    /// <summary>
    /// Unscaled time of the last unlock sent to the platform. It starts at negative infinity so the
    /// first queued unlock passes the throttle at once.
    /// </summary>
    private float m_prevUnlockTime;
    
    /// <summary>
    /// Month and day are compared with the local clock in HandleReleaseAnniversary, and the year
    /// must be strictly earlier than the current year.
    /// </summary>
    [SerializeField]
    private ReleaseAnniversaryDate m_releaseAnniversaryDate;
    
    /// <summary>
    /// Builds state only while the game is playing, so edit-mode loads of this component allocate
    /// nothing and register no listeners. Fields are created before PopulateAchievementInstances,
    /// which fills m_achievementInsts, and before the listeners that may call Process on that list.
    /// </summary>
    [SystemStart(null)][RunInMainThread]
    protected override void Initialize() {
      base.Initialize();

      // Only initialize if we are playing game
      if (!Application.IsPlaying(gameObject)) {
        return;
      }

      m_achievementInsts = new List<AchievementInstance>();
      m_saveInst = new AchievementSaveInstance();
      m_hospitalFullServiceState = new HospitalFullServiceState();
      m_storefrontUnlockQueue = new List<string>();
      // A new session starts without a throttle delay.
      m_prevUnlockTime = float.NegativeInfinity;
      // The instance list must exist before the global listeners go live, because any of their
      // handlers may iterate it.
      PopulateAchievementInstances();
      AddGlobalListeners();
    }
    
    /// <summary>
    /// Mirrors Initialize and removes both listener sets. The run set is removed as well because a
    /// run may still be active when the manager shuts down.
    /// </summary>
    protected override void DoShutdown() { 
      // Only shutdown if we are playing game
      if (!Application.IsPlaying(gameObject)) {
        return;
      }

      // finish with shutdown
      m_achievementInsts = null;
      m_saveInst = null;
      m_hospitalFullServiceState = null;
      // Listener removal happens after the fields are set to null. Because of this, no handler
      // should run between the two steps, or it would find a null list.
      RemoveGlobalListeners();
      RemoveRunListeners();
      base.DoShutdown();
    }
    
    /// <summary>
    /// One instance per achievement definition, sorted by definition id. Process walks it and
    /// FindAchievementInstance searches it.
    /// </summary>
    private List<AchievementInstance> m_achievementInsts;
    /// <summary>
    /// LoadFromJson fills this object in place rather than replacing it, so any reference handed
    /// out by SaveInst stays current.
    /// </summary>
    private AchievementSaveInstance m_saveInst;
    /// <summary>
    /// Holds the treatment flags for a single hospital visit. Hospital node entry clears it, and
    /// the disease and quirk handlers set its flags.
    /// </summary>
    private HospitalFullServiceState m_hospitalFullServiceState;
    
    /// <summary>
    /// Registers the listeners that live as long as the manager does. Run start and run end use
    /// their own priority value, separate from the shared default of the others.
    /// </summary>
    private void AddGlobalListeners() {
      int defaultPriority = -1000;
      EventManager.AddListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged, false, defaultPriority);
      EventManager.AddListener<EventGameOver>(HandleEventGameOver, false, defaultPriority);
      EventManager.AddListener<EventProfileUnlock>(HandleEventProfileUnlock, false, defaultPriority);
      // Run start must be heard to register the run listeners, and run end must be heard to remove
      // them.
      const int runListenersPriority = 1001;
      EventManager.AddListener<EventRunStarted>(HandleEventRunStarted, false, runListenersPriority);
      EventManager.AddListener<EventRunEnded>(HandleEventRunEnded, false, runListenersPriority);
    }

    /// <summary>
    /// Must list the same event types as AddGlobalListeners, because each handler is removed by its
    /// delegate.
    /// </summary>
    private void RemoveGlobalListeners() {
      EventManager.RemoveListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged);
      EventManager.RemoveListener<EventGameOver>(HandleEventGameOver);
      EventManager.RemoveListener<EventProfileUnlock>(HandleEventProfileUnlock);
      EventManager.RemoveListener<EventRunStarted>(HandleEventRunStarted);
      EventManager.RemoveListener<EventRunEnded>(HandleEventRunEnded);
    }

    /// <summary>
    /// Registers the gameplay listeners for the duration of one run. HandleEventRunStarted calls
    /// this, and HandleEventRunEnded or DoShutdown undoes it.
    /// </summary>
    private void AddRunListeners() {
      int defaultPriority = -1000;
      // Actor death uses its own priority of 100 instead of the shared default value.
      EventManager.AddListener<EventActorDeath>(HandleEventActorDeath, false, 100);
      EventManager.AddListener<EventActorOverstress>(HandleEventActorOverstress, false, defaultPriority);
      EventManager.AddListener<EventAdvancedLeague>(HandleEventAdvancedLeague, false, defaultPriority);
      EventManager.AddListener<EventBattleResult>(HandleEventBattleResult, false, defaultPriority);
      EventManager.AddListener<EventCombatSkillPresentation>(HandleEventCombatSkillPresentation, false, defaultPriority);
      EventManager.AddListener<EventNextBiomeEmbarked>(HandleEventNextBiomeEmbarked, false, defaultPriority);
      EventManager.AddListener<EventExecuteNodeStarted>(HandleEventExecuteNodeStarted, false, defaultPriority);
      EventManager.AddListener<EventHospitalDiseaseTreated>(HandleEventHospitalDiseaseTreated, false, defaultPriority);
      EventManager.AddListener<EventHospitalQuirkTreated>(HandleEventHospitalQuirkTreated, false, defaultPriority);
      EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged, false, defaultPriority);
      EventManager.AddListener<EventInventoryItemPurchased>(HandleEventInventoryItemPurchased, false, defaultPriority);
      EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, false, defaultPriority);
      EventManager.AddListener<EventQuestCompleted>(HandleEventQuestCompleted, false, defaultPriority);
      EventManager.AddListener<EventRosterConfirmParty>(HandleEventRosterConfirmParty, false, defaultPriority);
      EventManager.AddListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged, false, defaultPriority);
      EventManager.AddListener<EventSkillUpgradeCommitted>(HandleEventSkillUpgradeCommitted, false, defaultPriority);
    }

    /// <summary>
    /// Must list the same event types and handlers as AddRunListeners. An event type left out here
    /// would keep its handler after the run ends.
    /// </summary>
    private void RemoveRunListeners() {
      EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
      EventManager.RemoveListener<EventActorOverstress>(HandleEventActorOverstress);
      EventManager.RemoveListener<EventAdvancedLeague>(HandleEventAdvancedLeague);
      EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
      EventManager.RemoveListener<EventCombatSkillPresentation>(HandleEventCombatSkillPresentation);
      EventManager.RemoveListener<EventNextBiomeEmbarked>(HandleEventNextBiomeEmbarked);
      EventManager.RemoveListener<EventExecuteNodeStarted>(HandleEventExecuteNodeStarted);
      EventManager.RemoveListener<EventHospitalDiseaseTreated>(HandleEventHospitalDiseaseTreated);
      EventManager.RemoveListener<EventHospitalQuirkTreated>(HandleEventHospitalQuirkTreated);
      EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);
      EventManager.RemoveListener<EventInventoryItemPurchased>(HandleEventInventoryItemPurchased);
      EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
      EventManager.RemoveListener<EventQuestCompleted>(HandleEventQuestCompleted);
      EventManager.RemoveListener<EventRosterConfirmParty>(HandleEventRosterConfirmParty);
      EventManager.RemoveListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);
      EventManager.RemoveListener<EventSkillUpgradeCommitted>(HandleEventSkillUpgradeCommitted);
    }
    
    /// <summary>
    /// Runs on each game-mode entry. It first reports the mode transition, then does extra work
    /// that depends on which mode is being entered.
    /// </summary>
    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
      // game mode transition
      GameModeType previousGameMode = GameModeMgr.Instance.GetPreviousMode();
      // Mode names are lowercased so they match lowercase tags in the definitions. For example,
      // entering the inn from driving gives source tag "driving" and destination tag "inn".
      string previousGameModeString = previousGameMode.GetName().ToLowerInvariant();
      string enteringGameModeString = enteringGameMode.GetName().ToLowerInvariant();
      IReadOnlyList<string> previousModeTags = new List<string>{previousGameModeString};
      IReadOnlyList<string> enteringModeTags = new List<string>{enteringGameModeString};
      // GAME_MODE_TRANSITION definitions are matched on source tags (the previous mode) and
      // destination tags (the entering mode), not on one combined list.
      Process(AchievementType.GAME_MODE_TRANSITION, previousModeTags, enteringModeTags);
      
      // main menu fixed pass for profile unlock achievements
      if (enteringGameMode == GameModeType.MAIN_MENU) {
        ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
        // Replays what the current profile already records, so achievements that are met but not
        // yet unlocked are queued again. QueueAchievementUnlock skips ones that are already set.
        ProcessPreviouslyEarnedAchievementsInProfile(profileInst);
        
        // queue the locally unlocked achievements of every profile for the storefront
        int numberOfProfiles = ProfileBhv.Instance.GetNumberOfProfiles();
        for (int profileIndex = 0; profileIndex < numberOfProfiles; profileIndex++) {
          ProfileInstance profileInstAtIndex = ProfileBhv.Instance.GetProfileAtIndex(profileIndex);
          ProcessLocallyUnlockedAchievementsForStorefront(profileInstAtIndex);
        }
      } else if (enteringGameMode == GameModeType.INN) {
        // return to inn from driving completes the active biome
        if (previousGameMode == GameModeType.DRIVING) {
          // Coming back to the inn from driving counts as finishing the run's active biome. The
          // achievement is keyed on the biome definition's group tag.
          AchievementType achievementType = AchievementType.BIOME_COMPLETE;
          BiomeType biomeType = RunBhv.ActiveBiome;
          // With a null or invalid biome, the error is logged and the method returns without
          // processing any biome achievement.
          if (biomeType == null || !biomeType.IsValid()) {
            Debug.LogError($"Invalid {nameof(BiomeType)} for \"{achievementType}\" achievement.", gameObject);
            return;
          }
          BiomeDefinition biomeDef = LibraryBiome.Instance.GetLibraryElement(biomeType.GetName());
          // The group tag is used instead of the biome name, so several biomes can share one
          // BIOME_COMPLETE definition.
          IReadOnlyList<string> tags = new List<string> {biomeDef.m_BiomeGroupTag};
          Process(achievementType, tags);
        }
      } else if (enteringGameMode == GameModeType.HERO_SELECT) {
        // handle roster achievements in case of quit/load
        HandleRosterConfirmAchievement();
      }
    }
    
    /// <summary>
    /// Records a combat death on the current profile and then checks several achievement types.
    /// These cover death counts, deaths with a given killer or source, deaths of actors with full
    /// inventories, and the reset of run victories when a hero dies.
    /// </summary>
    void HandleEventActorDeath(EventActorDeath evt) {
      // story hero combats don't count
      if (AchievementUtils.IsHeroStoryCombat) {
        return;
      }
      // in combat only
      if (GameModeMgr.CurrentMode != GameModeType.COMBAT) {
        return;
      }

      // The dying actor is looked up through the library by guid, and the result is used without a
      // null check.
      uint dyingActorGuid = evt.m_DyingActorGuid;
      ActorInstance dyingActorInst = LibraryActor.Instance.GetLibraryElement(dyingActorGuid);
      string dyingActorDataId = dyingActorInst.ActorDataId;
      SourceType sourceType = evt.m_SourceType;
      int dyingActorTeamIndex = dyingActorInst.TeamIndex;
      
      // enemy suicide does not count for purposes of this achievement
      if (evt.m_KillingActorGuids.Contains(dyingActorGuid) &&
          dyingActorTeamIndex == 1 &&
          sourceType != SourceType.DOT) {
        // Ignored here: an actor on team index 1 that lists itself among its killers, unless the
        // source is damage over time. Self-inflicted damage-over-time deaths therefore still
        // count.
        RedDebug.Log(TextBasedEditorPrefsBaseType.ACHIEVEMENTS_TAG, $"Ignoring actor death counting for \"{dyingActorDataId}\" because it was an enemy suicide (source type: {sourceType}).", gameObject);
        return;
      }
      
      // invalid actor datas and corpses don't count
      ActorDataClass dyingActorData = dyingActorInst.ActorDataClass;
      // A missing data class, or one already marked battle complete, stops the handler before any
      // counting happens.
      if (dyingActorData == null || dyingActorData.m_IsBattleComplete) {
        RedDebug.Log(TextBasedEditorPrefsBaseType.ACHIEVEMENTS_TAG, "Ignoring actor death counting for invalid/corpse ActorDataClass for \"" + dyingActorDataId + "\".", gameObject);
        return;
      }

      // record number of combats this actor died in across all achievements, plus useful potential tags
      List<string> dyingActorTags = new List<string> {dyingActorDataId};
      // The actor's own data id comes first, followed by the extra tags reported by its data
      // class. Duplicates are removed so that no tag is counted twice for one death.
      dyingActorTags.AddRange(dyingActorData.GetPotentialTags());
      ListUtils.RemoveAllDuplicates(dyingActorTags);

      // Each distinct tag gets exactly one increment per death.
      ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
      RedDebug.Log(TextBasedEditorPrefsBaseType.ACHIEVEMENTS_TAG, $"Incrementing actor death tags for \"{dyingActorDataId}\": " + string.Join(",", dyingActorTags), gameObject);
      // Counts are raised before Process runs, so the progress read by the predicates already
      // includes this death.
      foreach (string dyingActorTag in dyingActorTags) {
        profileInst.IncrementActorTagDeathCount(dyingActorTag);
      }

      // ACTOR_DEATH needs the definition's tags to match the dying actor and the tag death count
      // to reach the target. ACTOR_DEATH_RUN_SUM checks only the summed count and ignores tag
      // matching.
      Process(AchievementType.ACTOR_DEATH, ActDeathPredicate);
      Process(AchievementType.ACTOR_DEATH_RUN_SUM, ActDeathRunSumPredicate);
      
      // killer player characters or finisher items will be used in a lookup for actor_death_with_source tags
      List<string> killingActorItemDefIds = new List<string>();
      // Holds the killers' data ids and extra tags, then the item ids and source ids. Together
      // these form the source side for ACTOR_DEATH_WITH_SOURCE.
      List<string> killingActorTags = new List<string>();
      // Each killer adds its own tags plus the ids of every valid item in its combat skill, memory
      // and trinket inventories.
      foreach (uint killerActorGuid in evt.m_KillingActorGuids) {
        ActorInstance killerActorInst = LibraryActor.Instance.GetLibraryElement(killerActorGuid);
        killingActorTags.Add(killerActorInst.ActorDataId);
        killingActorTags.AddRange(killerActorInst.ActorDataClass.GetPotentialTags());
        
        AddKillingActorItemDefIds(killerActorInst.GetCombatSkillInventory());
        AddKillingActorItemDefIds(killerActorInst.GetMemoryInventory());
        AddKillingActorItemDefIds(killerActorInst.GetTrinketInventory());
      }
      
      // include the items in the stage coach slots
      StageCoach stageCoach = RunBhv.Instance.StageCoach;
      // Stage coach slots whose slot type has a source type also count as kill sources. Slot types
      // with a null source type are skipped.
      IReadOnlyList<ItemSlotType> slotTypes = CustomEnum<ItemSlotType>.GetInstances();
      foreach (ItemSlotType slotType in slotTypes) {
        if (slotType.m_SourceType == null) {
          continue;
        }
        // These item ids go into the same list as the killers' items, so both are merged into the
        // killing tags.
        AddKillingActorItemDefIds(stageCoach.GetSlotInventory(slotType));
      }

      // The item ids are appended after the actor tags, so every id from a killer or the coach
      // joins the source side together.
      killingActorTags.AddRange(killingActorItemDefIds);

      // A null or empty list of source ids adds nothing.
      IReadOnlyList<string> sourceIds = evt.m_SourceIds;
      if (!sourceIds.IsNullOrEmpty()) {
        // a source type like skill will have multiple instances that should all be searchable for just one achievement def
        foreach (string sourceId in sourceIds) {
          // Skill sources are turned into their skill history id, so different instances of one
          // skill all match a single definition tag. Other source types use the raw source id.
          if (sourceType == SourceType.SKILL) {
            ActorDataSkill actorDataSkill = LibraryActorDataSkill.Instance.GetLibraryElement(sourceId);
            killingActorTags.Add(actorDataSkill.SkillHistoryId);
          } else {
            killingActorTags.Add(sourceId);
          }
        }
      }

      // Duplicates are removed once here, after killer items, coach items and source ids have all
      // been merged.
      ListUtils.RemoveAllDuplicates(killingActorTags);
      // Killing tags are the source side and the dying actor's tags are the destination side. A
      // definition can then require a specific killer or item against a specific victim.
      Process(AchievementType.ACTOR_DEATH_WITH_SOURCE, killingActorTags, dyingActorTags);

      // Starts as a copy of the dying actor's tags. Tags from an inventory are added only when
      // that inventory is fully unlocked and filled, which is checked separately for the combat
      // skill, memory and trinket inventories.
      List<string> dyingActorFullInventoryTags = new List<string>(dyingActorTags);
      AddDyingActorFullInventoryTags(dyingActorInst.GetCombatSkillInventory());
      AddDyingActorFullInventoryTags(dyingActorInst.GetMemoryInventory());
      AddDyingActorFullInventoryTags(dyingActorInst.GetTrinketInventory());
      ListUtils.RemoveAllDuplicates(dyingActorFullInventoryTags);
      // If no inventory qualifies, the list holds only the actor's own tags.
      Process(AchievementType.ACTOR_DEATH_INVENTORY_FULL, dyingActorFullInventoryTags);
      
      // defeating a hero in battle completely resets their cumulative victories with the current party
      bool didHeroDefeat = Campaign.CampaignBhv.Instance.Roster.GetIsActorInRoster(dyingActorInst.ActorGuid);
      // Death of an actor who is in the campaign roster clears the profile's recorded run
      // victories for that actor's data id.
      if (didHeroDefeat) {
        profileInst.RemoveRunVictoriesWithHero(dyingActorDataId);
      }
      // The local functions below capture the lists above. C# lets them be defined after the
      // return statement, and they still change those lists when called earlier in the method.
      return;

      // Adds the definition id of each valid item in every slot, counted by the inventory's total
      // slot number.
      void AddKillingActorItemDefIds(ItemInventory itemInventory) {
        for (int slotNumber = 0; slotNumber < itemInventory.GetNumberOfTotalSlots(); slotNumber++) {
          IReadOnlyItemInstance itemInst = itemInventory.GetItem(slotNumber);
          if (itemInst.IsValid()) {
            killingActorItemDefIds.Add(itemInst.GetItemDefinition().m_id);
          }
        }
      }
      
      // Uses the captured dyingActorFullInventoryTags, which is assigned before the first call at
      // the line above.
      void AddDyingActorFullInventoryTags(ItemInventory itemInventory) {
        if (InventoryUtils.IsFullyUnlockedAndFilled(itemInventory)) {
          dyingActorFullInventoryTags.AddRange(InventoryUtils.GetItemInventoryTags(itemInventory));
        }
      }
      
      // Two checks are applied: the dying actor's tags must satisfy the definition, and the
      // ACTOR_DEATH progress count must meet the integer target.
      bool ActDeathPredicate(AchievementDefinition def) {
        if (!def.AreTagsValid(dyingActorTags)) {
          return false;
        }
        int deathCount = GetAchievementProgressInt(def);
        return def.IsIntegerTargetMet(deathCount);
      }
      
      // Only the sum over the definition's tags is compared with the target. A definition of this
      // type unlocks no matter which actor died.
      bool ActDeathRunSumPredicate(AchievementDefinition def) {
        int totalDeaths = GetAchievementProgressInt(def);
        return def.IsIntegerTargetMet(totalDeaths);
      }
    }
    
    /// <summary>
    /// Uses the overstress definition id as the only tag for AFFINITY_OVERSTRESS.
    /// </summary>
    void HandleEventActorOverstress(EventActorOverstress evt) {
      OverstressDefinition overstressDef = evt.m_OverstressDefinition;
      IReadOnlyList<string> tags = new List<string> {overstressDef.m_Id};
      Process(AchievementType.AFFINITY_OVERSTRESS, tags);
    }
    
    /// <summary>
    /// Each league advance adds 1 to the profile's driven distance before the check. After the
    /// tenth advance, the float progress is 10 and IsFloatTargetMet compares that value with the
    /// target.
    /// </summary>
    void HandleEventAdvancedLeague(EventAdvancedLeague evt) {
      ProfileBhv.Instance.GetCurrentProfile().m_TotalDistanceDriven += 1;
      
      // For DRIVING_DISTANCE, GetAchievementProgressFloat returns the profile's total distance
      // driven.
      AchievementUnlockPredicate predicate = def => {
        float actorTagDeathCount = GetAchievementProgressFloat(def);
        return def.IsFloatTargetMet(actorTagDeathCount);
      };
      Process(AchievementType.DRIVING_DISTANCE, predicate);
    }

    /// <summary>
    /// Public, and also called from the profile-changed handler. Uses local time, so the unlock
    /// depends on the player's clock.
    /// </summary>
    public void HandleReleaseAnniversary() {
      // unlocks on the release anniversary of any later year
      DateTime now = DateTime.Now;
      // The date is built from serialized fields, and DateTime's constructor throws if the day
      // does not exist in that month.
      DateTime releaseAnniversaryDate = new DateTime(m_releaseAnniversaryDate.m_year, m_releaseAnniversaryDate.m_month, m_releaseAnniversaryDate.m_day);
      // The current year must be strictly later, so the release day itself never matches. On that
      // month and day in any later year, every RELEASE_ANNIVERSARY definition unlocks.
      if (now.Year > releaseAnniversaryDate.Year &&
          now.Month == releaseAnniversaryDate.Month &&
          now.Day == releaseAnniversaryDate.Day) {
        Process(AchievementType.RELEASE_ANNIVERSARY);
      }
    }
    
    /// <summary>
    /// Splits battle results into a finished battle sequence, retreats (which are ignored), and
    /// everything else, which is handled as a party wipe.
    /// </summary>
    void HandleEventBattleResult(EventBattleResult evt) {
      BattleResult battleResult = evt.m_BattleResult;
      
      // handle full victory separately from winning individual battles
      if (battleResult.IsBattleSequenceComplete) {
        // A finished sequence unlocks every COMBAT_VICTORY definition and returns without any wipe
        // handling.
        Process(AchievementType.COMBAT_VICTORY);
        return;
      }
      
      // retreats don't count as party wipes
      if (!battleResult.m_IsRetreat) {
        // A wipe is tagged with the battle configuration id, so definitions can target a specific
        // encounter.
        BattleConfiguration.BattleConfigurationDefinition config = battleResult.CurrentBattleConfiguration;
        List<string> tags = new List<string> {config.m_Id};
        // For an end-boss wipe, the boss is first recorded on the profile, and then every boss the
        // party has wiped to is added as a tag.
        if (battleResult.m_IsEndBossBattle) {
          // handle boss battle defeats
          string bossDefId = RunBhv.Instance.RunManager.Boss.m_Id;
          ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
          // Recording comes first, so the current boss is already in m_PartyWipedRunBosses when
          // the list is read below.
          profileInst.SetPartyWipedToRunBoss(bossDefId);
          // The tags include bosses from earlier wipes as well, which lets a definition listing
          // several bosses match once all of them appear.
          tags.AddRange(profileInst.m_PartyWipedRunBosses);
        }
        
        // For PARTY_WIPE, progress is the number of definition tags found among the profile's
        // wiped-boss list.
        Process(AchievementType.PARTY_WIPE, def => {
          if (!def.AreTagsValid(tags)) {
            return false;
          }
          int defMetCount = GetAchievementProgressInt(def);
          return def.IsIntegerTargetMet(defMetCount);
        });
      }
    }
    
    /// <summary>
    /// Checks each damaging skill result in one skill presentation, then checks whether every skill
    /// named by a COMBAT_SKILL_HITS definition has hit in this combat.
    /// </summary>
    void HandleEventCombatSkillPresentation(EventCombatSkillPresentation evt) {
      // progress towards skill health damage achievements
      foreach (ActorResult result in evt.m_SkillPresentationData.SkillResults) {
        // Results that are not damaging, that deal no positive health damage, or that carry no
        // skill id add nothing.
        if (!result.IsDamaging) {
          continue;
        }
        // The target is compared with this single result's damage, not with a running total. For
        // example, a hit of 120 meets a target of 100 only if IsFloatTargetMet accepts 120 against
        // it.
        float healthDamageAmount = result.HealthDamage;
        if (healthDamageAmount <= 0) {
          continue;
        }
        string skillId = result.m_SkillId;
        if (string.IsNullOrEmpty(skillId)) {
          continue;
        }
        IReadOnlyList<string> tags = new List<string> {skillId};
        // Process runs once per qualifying result, so progress is reported again for every hit.
        Process(AchievementType.SKILL_HEALTH_DAMAGE, def => {
          return def.AreTagsValid(tags) && def.IsFloatTargetMet(healthDamageAmount);
        });
      }
      
      // every tagged skill must have hit at least once in this combat
      Process(AchievementType.COMBAT_SKILL_HITS, PredicateFinisher);
      // PredicateFinisher is a local function that the Process call above uses.
      return;

      // Reads per-skill hit counts from the combat singleton. A definition with no all-tags passes
      // right away because the loop does not run.
      bool PredicateFinisher(AchievementDefinition def) {
        CombatBhv combat = CombatBhv.Instance;
        // Any tag with a hit count of zero fails the definition.
        foreach (string tag in def.m_allTags) {
          if (combat.GetHitSkillIdCount(tag) == 0) {
            return false;
          }
        }
        return true;
      }
    }
    
    /// <summary>
    /// On embarking to the next biome, checks relationship achievements for the whole party and
    /// then for each related pair.
    /// </summary>
    void HandleEventNextBiomeEmbarked(EventNextBiomeEmbarked evt) {
      // build up party relationship tags
      List<string> partyRelationshipTags = new List<string>();
      // The same connection list is used for the party tags and the pair loop below.
      IReadOnlyList<AffinityConnection> affinityConnectionsWithRelationships = RunBhv.Instance.AffinityManager.GetConnectionsWithRelationships();
      // A tag is added only if at least one connection carries it, so the list can hold
      // "positive", "negative", both, or neither.
      if (AchievementUtils.GetAffinityConnectionCountWithTag(affinityConnectionsWithRelationships, "positive") > 0) {
        partyRelationshipTags.Add("positive");
      }
      if (AchievementUtils.GetAffinityConnectionCountWithTag(affinityConnectionsWithRelationships, "negative") > 0) {
        partyRelationshipTags.Add("negative");
      }
      
      // The biome group tag is always added, so a definition can require a relationship type in a
      // specific biome group.
      BiomeDefinition biomeDef = LibraryBiome.Instance.GetLibraryElement(evt.m_biomeType.GetName());
      partyRelationshipTags.Add(biomeDef.m_BiomeGroupTag);

      // PARTY_RELATIONSHIPS progress is the number of connections with the definition's
      // relationship tag.
      Process(AchievementType.PARTY_RELATIONSHIPS, def => {
        if (!def.AreTagsValid(partyRelationshipTags)) {
          return false;
        }
        
        int defMetCount = GetAchievementProgressInt(def);
        return def.IsIntegerTargetMet(defMetCount);
      });
      
      // specific pair relationships
      foreach (AffinityConnection connection in affinityConnectionsWithRelationships) {
        // Each connection is checked against each tag in PARTY_RELATIONSHIPS_TAGS, and
        // combinations that give no pair tags are skipped.
        foreach (string tag in AchievementUtils.PARTY_RELATIONSHIPS_TAGS) {
          IReadOnlyList<string> tags = AchievementUtils.GetAffinityConnectionPairTags(connection, tag);
          if (tags.IsNullOrEmpty()) {
            continue;
          }
          
          // One Process call for every connection and relationship tag that produces pair tags.
          Process(AchievementType.PARTY_RELATIONSHIP_PAIR, tags);
        }
      }
    }

    /// <summary>
    /// Only hospital nodes matter here. Other node types leave the full-service flags unchanged.
    /// </summary>
    void HandleEventExecuteNodeStarted(EventExecuteNodeStarted evt) {
      if (evt.m_NodeType != NodeType.HOSPITAL) {
        return;
      }
      // might be passing through multiple hospitals (re-enter) without treating or locking anything
      m_hospitalFullServiceState.Clear();
    }

    /// <summary>
    /// Profile changes are the only trigger for the anniversary check in this file.
    /// </summary>
    void HandleEventCurrentProfileChanged(EventCurrentProfileChanged evt) {
      HandleReleaseAnniversary();
    }

    /// <summary>
    /// Checks consecutive run victories for one party. The party list must have exactly
    /// Roster.FULL_PARTY_SIZE entries, otherwise a warning is logged and nothing is processed.
    /// </summary>
    void HandleRunVictoriesForParty(IReadOnlyList<string> partyActorDataIds) {
      if (partyActorDataIds.Count != Roster.FULL_PARTY_SIZE) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.ACHIEVEMENTS_TAG, $"Ignoring accumulated run victory check because {nameof(partyActorDataIds)} has {partyActorDataIds.Count} entries, not 4.", gameObject);
        return;
      }
      ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
      // A definition matches when its tags are satisfied by the boss ids this party has beaten.
      IReadOnlyList<string> victoriousBossDefIds = profileInst.GetRunVictoriesWithParty(partyActorDataIds);
      // For this type, progress is the highest number of the definition's bosses beaten by any
      // single recorded party.
      Process(AchievementType.CONFESSION_VICTORY_CONSECUTIVE, def => {
        if (!def.AreTagsValid(victoriousBossDefIds)) {
          return false;
        }
        int runVictoryCount = GetAchievementProgressInt(def);
        return def.IsIntegerTargetMet(runVictoryCount);
      });
    }

    /// <summary>
    /// Replays consecutive-victory checks for each distinct party recorded on the current profile.
    /// </summary>
    void HandleAllRunVictories() {
      ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
      
      // organize then process victory entries
      List<List<string>> processedPartyActorDataIds = new List<List<string>>();
      // If an already-kept party contains every member of an entry, that entry is skipped. For
      // example, [A,B,C,D] followed by [D,C,B,A] keeps only the first, so member order does not
      // create duplicates.
      foreach (RunVictoryEntry runVictoryEntry in profileInst.m_RunVictoryEntries) {
        bool shouldProcess = true;
        foreach (List<string> validatedParty in processedPartyActorDataIds) {
          // ContainsAll is called on the kept party, so an entry matches when its members are a
          // subset of that party.
          if (!validatedParty.ContainsAll(runVictoryEntry.m_partyActorDataIds)) {
            continue;
          }
          shouldProcess = false;
          break;
        }

        // The entry's own list object is stored, not a copy.
        if (shouldProcess) {
          processedPartyActorDataIds.Add(runVictoryEntry.m_partyActorDataIds);
        }
      }

      // Each kept party goes through the same check used after a live victory.
      foreach (IReadOnlyList<string> partyActorDataIds in processedPartyActorDataIds) {
        HandleRunVictoriesForParty(partyActorDataIds);
      }
    }
    
    /// <summary>
    /// A victory checks CONFESSION_VICTORY and then the consecutive-party achievements. An
    /// abandoned run checks RUN_END with the "abandon" tag. Any other game-over result adds
    /// nothing.
    /// </summary>
    void HandleEventGameOver(EventGameOver evt) {
      ScoreInstance score = evt.m_score;
      if (score.GetIsVictory()) {
        string bossDefId = evt.m_boss.m_Id;
        List<string> tags = new List<string> {bossDefId};
        // A hash set keeps each stage coach item definition id once, even when the coach holds
        // several copies.
        HashSet<string> allItems = new HashSet<string>();
        foreach (IReadOnlyItemInstance item in RunBhv.Instance.StageCoach.GetStageCoachItems()) {
          allItems.Add(item.GetItemDefinition().m_id);
        }
        // Tags are ordered as boss id, then coach item ids, then party data ids. A definition can
        // therefore combine a boss, an item and a hero.
        tags.AddRange(allItems);

        // Party guids are resolved to data ids, which are the keys of the profile's run-victory
        // records.
        List<string> partyActorDataIds = new List<string>();
        foreach (uint actorGuid in evt.m_partyActorGuids) {
          ActorInstance partyActorInst = LibraryActor.Instance.GetLibraryElement(actorGuid);
          partyActorDataIds.Add(partyActorInst.ActorDataId);
        }
        tags.AddRange(partyActorDataIds);

        // Runs before the consecutive check, which reads the profile's run-victory records.
        Process(AchievementType.CONFESSION_VICTORY, tags);

        // consecutive victories with a party
        HandleRunVictoriesForParty(partyActorDataIds);
      } else if (score.GetIsAbandon()) {
        // A single fixed tag. Only abandoned runs reach RUN_END here.
        IReadOnlyList<string> abandonTags = new List<string> {"abandon"};
        Process(AchievementType.RUN_END, abandonTags);
      }
    }

    /// <summary>
    /// The disease id is the tag for DISEASE_CURE. The treatment is then recorded for the
    /// full-service check of this hospital visit.
    /// </summary>
    void HandleEventHospitalDiseaseTreated(EventHospitalDiseaseTreated evt) {
      IReadOnlyList<string> tags = new List<string> {evt.m_diseaseId};
      Process(AchievementType.DISEASE_CURE, tags);

      // The flag is set after processing, and it stays set until the next hospital node clears the
      // state.
      m_hospitalFullServiceState.m_diseaseTreated = true;

      // HOSPITAL_FULL_SERVICE is checked after each treatment, so it fires on whichever treatment
      // completes the set.
      if (m_hospitalFullServiceState.IsAllComplete) {
        Process(AchievementType.HOSPITAL_FULL_SERVICE);
      }
    }

    /// <summary>
    /// A locked quirk counts as QUIRK_LOCK and sets the positive-lock flag. Any other quirk
    /// treatment counts as QUIRK_REMOVE and sets the negative-removed flag.
    /// </summary>
    void HandleEventHospitalQuirkTreated(EventHospitalQuirkTreated evt) {
      IReadOnlyList<string> tags = new List<string> {evt.m_QuirkId};
      if (evt.m_IsLock) {
        Process(AchievementType.QUIRK_LOCK, tags);
        m_hospitalFullServiceState.m_positiveQuirkLocked = true;
      } else {
        Process(AchievementType.QUIRK_REMOVE, tags);
        m_hospitalFullServiceState.m_negativeQuirkRemoved = true;
      }

      // This is the same full-service check as for diseases, so treatments can happen in any
      // order.
      if (m_hospitalFullServiceState.IsAllComplete) {
        Process(AchievementType.HOSPITAL_FULL_SERVICE);
      }
    }

    /// <summary>
    /// Every INN_VISIT_ALL definition unlocks once the profile's valid visited-inn count reaches
    /// the total valid inn count.
    /// </summary>
    void HandleVisitedInns(ProfileInstance profileInst) {
      int totalValidInnCount = AchievementUtils.GetTotalValidInnCount();
      int validVisitedInnCount = AchievementUtils.GetValidVisitedInnCount(profileInst);
      // The comparison uses greater-or-equal, so a count above the total also passes.
      if (validVisitedInnCount >= totalValidInnCount) {
        Process(AchievementType.INN_VISIT_ALL);
      }
    }
    
    /// <summary>
    /// Only entering the inn's START state counts as a visit.
    /// </summary>
    void HandleEventInnStateChanged(EventInnStateChanged evt) {
      if (evt.m_ToInnState != InnState.START) {
        return;
      }
      ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
      InnDefinition innDef = evt.m_InnDefinition;
      // The visit is recorded on the profile before the count is checked, so the current inn is
      // included.
      profileInst.SetInnVisited(innDef.m_Id);
      HandleVisitedInns(profileInst);
    }
    
    /// <summary>
    /// Builds purchase tags from the open store, then the item id, the lowercased type name and the
    /// lowercased subtype id.
    /// </summary>
    void HandleEventInventoryItemPurchased(EventInventoryItemPurchased evt) {
      List<string> tags = new List<string>();
      
      // only allow the opened store for tag contribution
      if (CommonUiBhv.Instance.IsDrivingStoreActive) {
        // Store tags are added for each open store, so a purchase can carry more than one of them.
        tags.Add("hoarder");
      }
      if (CommonUiBhv.Instance.IsHospitalStoreActive) {
        tags.Add("hospital");
      }
      if (CommonUiBhv.Instance.IsInnStoreActive) {
        tags.Add("inn");
      }
      
      // The item definition id is always added, even if no store is flagged as open.
      ItemDefinition itemDef = evt.m_itemDefinition;
      tags.Add(itemDef.m_id);
      ItemType itemType = itemDef.m_type;
      // Lowercased to match lowercase definition tags, as with the game-mode names.
      tags.Add(itemType.GetName().ToLowerInvariant());
      ItemSubType itemSubType = itemDef.SubType;
      // A subtype is added only when it exists and has a non-empty id.
      if (itemSubType != null && !string.IsNullOrEmpty(itemSubType.m_Id)) {
        tags.Add(itemSubType.m_Id.ToLowerInvariant());
      }
      
      Process(AchievementType.INVENTORY_ITEM_PURCHASE, tags);
    }

    /// <summary>
    /// Only quantity increases trigger achievements. Tags come from the inventory itself, plus the
    /// changed item's id and the owner's data id when there is an owner.
    /// </summary>
    void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt) {
      ItemInventory itemInventory = evt.m_inventory;
      // The returned list is extended in place. It is not copied first.
      List<string> tags = itemInventory.GetItemInventoryTags();
      tags.Add(evt.m_itemDef.m_id);
      string actorDataId = itemInventory.GetOwnerActorDataId();
      if (!string.IsNullOrEmpty(actorDataId)) {
        tags.Add(actorDataId);
      }
      
      // Decreases skip everything below, including the memory-based roster check.
      if (evt.IsAdd) {
        // INVENTORY_ITEM_ADD progress is the filled-slot count of the inventory named in the
        // definition's tags.
        Process(AchievementType.INVENTORY_ITEM_ADD, def => {
          if (!def.AreTagsValid(tags)) {
            return false;
          }
          int itemAddCount = GetAchievementProgressInt(def);
          return def.IsIntegerTargetMet(itemAddCount);
        });
        // INVENTORY_FULL is checked only when the inventory that just changed is fully unlocked
        // and filled.
        if (itemInventory.IsFullyUnlockedAndFilled()) {
          // A definition must share at least one tag with this inventory. Then every one of its
          // tags must resolve to an inventory that is fully unlocked and filled, for example both
          // a memory inventory and a trinket inventory.
          Process(AchievementType.INVENTORY_FULL, def => {
            if (!def.m_allTags.ContainsAny(tags)) {
              return false;
            }
            // Tags are resolved with no actor instance, so only inventories that can be found
            // without an owner are checked here.
            foreach (string defTag in def.m_allTags) {
              ItemInventory taggedInventory = defTag.GetItemInventoryFromTag(null);
              if (!taggedInventory.IsFullyUnlockedAndFilled()) {
                return false;
              }
            }
            return true;
          });
        }
        // A memory change can alter the "memory" tag and the count used by ROSTER_CONFIRM, so that
        // check is run again.
        if (itemInventory is MemoryItemInventory) {
          // equipped memories count towards roster confirm achievements
          HandleRosterConfirmAchievement();
        }
      }
    }

    /// <summary>
    /// Passes the unlock id and its container id to the shared profile-unlock checks, which are
    /// also used when unlocks are replayed from a profile.
    /// </summary>
    void HandleEventProfileUnlock(EventProfileUnlock evt) {
      string unlockId = evt.m_UnlockId;
      string unlockContainerId = evt.m_UnlockContainerId;
      ProcessProfileUnlock(unlockId, unlockContainerId);
    }

    /// <summary>
    /// Reached from roster confirmation, memory changes and hero-select entry. It adds the "memory"
    /// tag when any roster actor has a memory equipped.
    /// </summary>
    void HandleRosterConfirmAchievement() {
      List<string> tags = new List<string>();
      
      _ = CampaignBhv.Instance.Roster;
      // With no roster guids there is nothing to count, so a warning is logged and the method
      // returns.
      IReadOnlyList<uint> rosterActorGuids = AchievementUtils.GetRosterActorGuids();
      
      // without roster actors there is nothing to confirm
      if (rosterActorGuids.IsNullOrEmpty()) {
        Debug.LogWarning($"{nameof(AchievementsMgr)} couldn't get roster actor guids for roster confirm.");
        return;
      }
      
      // consider memories if any actors have memories equipped
      if (AchievementUtils.CountActorsIf(rosterActorGuids, AchievementUtils.ActorHasAnyMemoriesPredicate) > 0) {
        // One actor with a memory is enough to add the tag. For definitions with that tag,
        // progress then counts only the actors that have memories.
        tags.Add("memory");
      }
      
      // ROSTER_CONFIRM progress is the roster size, or the number of roster actors with memories
      // when the definition has the "memory" tag.
      Process(AchievementType.ROSTER_CONFIRM, def => {
        if (!def.AreTagsValid(tags)) {
          return false;
        }
        int defMetCount = GetAchievementProgressInt(def);
        return def.IsIntegerTargetMet(defMetCount);
      });
    }

    /// <summary>
    /// Shared by live quest completion and by the replay of quests already completed on the
    /// profile.
    /// </summary>
    void HandleCompletedQuest(string questDefId) {
      IReadOnlyList<string> tags = new List<string> {questDefId};
      Process(AchievementType.QUEST_COMPLETE, tags);
    }
    
    void HandleEventQuestCompleted(EventQuestCompleted evt) {
      HandleCompletedQuest(evt.m_QuestId);
    }
    
    /// <summary>
    /// Shares one check with memory changes and hero-select entry.
    /// </summary>
    void HandleEventRosterConfirmParty(EventRosterConfirmParty evt) {
      // covers both initial confirm and return from inventory screen
      HandleRosterConfirmAchievement();
    }
    
    /// <summary>
    /// Reacts only to two roster moves: hire to party, and reserve to party. A missing actor
    /// instance logs an error and stops the handler.
    /// </summary>
    void HandleEventRosterEntryStatusChanged(EventRosterEntryStatusChanged evt) {
      uint actorGuid = evt.m_ActorGuid;
      ActorInstance actorInst = LibraryActor.Instance.GetLibraryElement(actorGuid);
      if (actorInst == null) {
        Debug.LogError($"Couldn't get {nameof(ActorInstance)} {actorGuid} for roster entry status changed achievements.", gameObject);
        return;
      }

      // Despite the variable name, the list holds only the actor's data id.
      IReadOnlyList<string> actorDataIdAndPotentialTags = new List<string> {actorInst.ActorDataId};
      
      // A move from hire to party counts as recruiting a mercenary.
      bool didRecruitMerc = evt.m_FromRosterStatus == RosterStatusType.HIRE && evt.m_ToRosterStatus == RosterStatusType.PARTY;
      // A move from reserve to party counts as adding a replacement hero.
      bool didBenchAddReplacement = evt.m_FromRosterStatus == RosterStatusType.RESERVE && evt.m_ToRosterStatus == RosterStatusType.PARTY;
      // The two moves are exclusive, and the early return keeps a hire from reaching the
      // replacement check.
      if (didRecruitMerc) {
        Process(AchievementType.HIRE_MERCENARY, actorDataIdAndPotentialTags);
        return;
      } 
      if (didBenchAddReplacement) {
        Process(AchievementType.REPLACEMENT_HERO_ADD, actorDataIdAndPotentialTags);
      }
    }

    /// <summary>
    /// Run listeners are added here and removed on run end, so gameplay handlers only run during a
    /// run.
    /// </summary>
    void HandleEventRunStarted(EventRunStarted evt) {
      // run listeners only live during a run
      AddRunListeners();
      
      // new and load game
      ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
      // The replay runs before run counts are cleared, so it sees the counts as they were when the
      // run started.
      ProcessPreviouslyEarnedAchievementsInProfile(profileInst);
      
      // a new run clears the run tag death counts
      if (!evt.m_IsRunLoad) {
        // A loaded run keeps its per-run counts. Only a new run resets them.
        profileInst.ClearRunActorTagDeathCounts();
      }
    }

    /// <summary>
    /// Removes every listener that HandleEventRunStarted added.
    /// </summary>
    void HandleEventRunEnded(EventRunEnded evt) {
      RemoveRunListeners();
    }
    
    /// <summary>
    /// The skill id is the only tag. Progress is the highest number of unlocked equipped combat
    /// skills held by any single roster actor.
    /// </summary>
    void HandleEventSkillUpgradeCommitted(EventSkillUpgradeCommitted evt) {
      IReadOnlyList<string> tags = new List<string> {evt.m_skillId};
      // For SKILL_MASTERY, the progress value does not depend on the upgraded skill. The tag check
      // only decides whether this definition is considered at all.
      Process(AchievementType.SKILL_MASTERY, def => {
        if (!def.AreTagsValid(tags)) {
          return false;
        }
        
        int progressCount = GetAchievementProgressInt(def);
        return def.IsIntegerTargetMet(progressCount);
      });
    }
    
    /// <summary>
    /// Joins with a forward slash, so "saves" becomes "saves/achievements.json".
    /// </summary>
    public string GetLoadFilePath(string loadFolder) {
      return loadFolder + "/" + JsonFilename;
    }
    
    /// <summary>
    /// A missing file, or text that does not parse into a JSON object, leaves the current save data
    /// unchanged.
    /// </summary>
    public void LoadFromJson(string loadFolder) {
      string loadFilePath = GetLoadFilePath(loadFolder);
      // A missing file only produces a log message, because there may simply be no save yet.
      if (!System.IO.File.Exists(loadFilePath)) {
        // not fatal, the file may not exist yet
        RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG, "No achievements save file \"" + loadFilePath + "\" exists.", gameObject);
        return;
      }

      // TryParse returns null on failure, and that case is handled below instead of throwing.
      JObject fileObj = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(loadFilePath, true), false);
      if (fileObj == null) {
        Debug.LogError("Couldn't obtain valid JObject from achievements save file \"" + loadFilePath + "\".", gameObject);
        return;
      }

      // Parses into a temporary object first, so the live instance is cleared only after parsing
      // has succeeded.
      AchievementSaveInstance saveInst = AchievementSaveInstance.FromJson(fileObj);
      // we need to keep our reference, so clear and copy
      m_saveInst.Clear();
      // Copying into the existing object keeps the reference returned by SaveInst valid.
      saveInst.CopyTo(m_saveInst);
    }
    
    /// <summary>
    /// Linear search by definition id. Returns null for an empty id, an empty or missing list, or
    /// an id that is not in the list.
    /// </summary>
    public AchievementInstance FindAchievementInstance(string defId) {
      if (string.IsNullOrEmpty(defId)) {
        Debug.LogError("Cannot search for null AchievementDefinition ID.", gameObject);
        return null;
      }
      if (m_achievementInsts.IsNullOrEmpty()) {
        Debug.LogError("No AchievementInstances available for search of AchievementDefinition \"" + defId + "\".", gameObject);
        return null;
      }
      // Find returns the first match, and the list holds one instance per definition id.
      return m_achievementInsts.Find(inst => inst.m_defId == defId);
    }
    
    /// <summary>
    /// Rebuilds the list from the achievement library, so it stays in step with the definitions.
    /// Clear comes first, so calling it again does not duplicate entries.
    /// </summary>
    public void PopulateAchievementInstances() {
      m_achievementInsts.Clear();
      int libraryElementCount = LibraryAchievement.Instance.GetNumberOfLibraryElements();
      for (int index = 0; index < libraryElementCount; ++index) {
        AchievementDefinition achievementDef = LibraryAchievement.Instance.GetLibraryElementAtIndex(index);
        string defId = achievementDef.m_id;
        // Reads each definition's ProgressType and discards the value.
        _ = achievementDef.ProgressType;
        AchievementInstance achievementInst = new AchievementInstance(defId);
        m_achievementInsts.Add(achievementInst);
      }
      // Sorted by id with string CompareTo, which fixes the order that Process visits definitions
      // in.
      m_achievementInsts.Sort((lhs, rhs) => {
        return lhs.m_defId.CompareTo(rhs.m_defId);
      });

      PlatformMgr platform = PlatformMgr.Instance;
      // Set only after the instance list is complete.
      platform.QueryAchievements = true;
    }

    /// <summary>
    /// Computes integer progress for each supported type from profile, roster or run state.
    /// Unsupported types log an error and return 0, and UpdateAchievementProgress does not report a
    /// 0.
    /// </summary>
    public int GetAchievementProgressInt(AchievementDefinition achievementDef) {
      AchievementType type = achievementDef.m_type;
      IReadOnlyList<string> allTags = achievementDef.m_allTags;
      IReadOnlyList<string> anyTags = achievementDef.m_anyTags;
      
      // Only the SKILL_MASTERY branch uses the roster.
      Roster roster = CampaignBhv.Instance.Roster;
      ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
      // Progress is the smallest death count among the all-tags, combined with the smallest
      // non-zero count among the any-tags. For example, all-tags counts of 3 and 5 give 3.
      // Any-tags counts of 0 and 2 give 2.
      if (type == AchievementType.ACTOR_DEATH) {
        bool hasValidAllDefeats = false;
        bool hasValidAnyDefeats = false;
        // Both start at int.MaxValue. A list that is empty keeps its minimum at that value, so the
        // other list decides the result.
        int smallestAllDeathCount = int.MaxValue;
        int smallestAnyDeathCount = int.MaxValue;
        // Any count below int.MaxValue lowers the minimum, so hasValidAllDefeats ends true
        // whenever allTags has entries.
        for (int listIndex = 0; listIndex < allTags.Count; listIndex++) {
          int allTagDeathCount = profileInst.GetActorTagDeathCount(allTags[listIndex]);
          if (allTagDeathCount < smallestAllDeathCount) {
            smallestAllDeathCount = allTagDeathCount;
            hasValidAllDefeats = true;
          }
        }
        
        if (allTags.Count > 0 && !hasValidAllDefeats) {
          return 0;
        }

        // Zero counts are ignored here. The any-side therefore reflects only tags that have at
        // least one death.
        for (int listIndex = 0; listIndex < anyTags.Count; listIndex++) {
          int anyTagDeathCount = profileInst.GetActorTagDeathCount(anyTags[listIndex]);
          if (anyTagDeathCount > 0 && anyTagDeathCount < smallestAnyDeathCount) {
            smallestAnyDeathCount = anyTagDeathCount;
            hasValidAnyDefeats = true;
          }
        }
        
        // If no any-tag has a death, progress is 0.
        if (anyTags.Count > 0 && !hasValidAnyDefeats) {
          return 0;
        }

        // If both lists are empty, both minima stay at int.MaxValue and that value is returned.
        return MathUtils.Min(smallestAllDeathCount, smallestAnyDeathCount);
      }

      // Sums the run count of every profile death entry whose tag is among the definition's
      // all-tags. For example, run counts of 2 and 3 on two listed tags give 5.
      if (type == AchievementType.ACTOR_DEATH_RUN_SUM) {
        int totalDeaths = 0;
        foreach (ActorDeathCountEntry entry in profileInst.m_ActorDeaths) {
          if (allTags.Contains(entry.m_tag)) {
            totalDeaths += entry.m_runCount;
          }
        }
        return totalDeaths;
      }

      // Progress is the largest number of the definition's bosses beaten by any one recorded
      // party. For example, parties with 1 and 3 listed bosses beaten give 3.
      if (type == AchievementType.CONFESSION_VICTORY_CONSECUTIVE) {
        int allTagsCount = allTags.Count;
        if (allTagsCount == 0) {
          Debug.LogError($"{nameof(GetAchievementProgressInt)}() expected achievement \"{achievementDef.m_id}\" to have {nameof(achievementDef.m_allTags)}.", gameObject);
          return 0;
        }
        
        // Starts at 0 and keeps the maximum. With no victory entries, progress is 0.
        int smallestVictoryCount = 0;
        foreach (RunVictoryEntry runVictoryEntry in profileInst.m_RunVictoryEntries) {
          IReadOnlyList<string> victoriousBossDefIds = profileInst.GetRunVictoriesWithParty(runVictoryEntry.m_partyActorDataIds);
          // Counts only boss ids that appear in allTags. Other bosses the party has beaten are
          // ignored.
          int victoryCountWithParty = victoriousBossDefIds.Count(bossDefId => allTags.Contains(bossDefId));
          smallestVictoryCount = MathUtils.Max(smallestVictoryCount, victoryCountWithParty);
        }
        return smallestVictoryCount;
      }
      
      // Visited-inn progress comes from the same helper that HandleVisitedInns compares with the
      // total.
      if (type == AchievementType.INN_VISIT_ALL) {
        return AchievementUtils.GetValidVisitedInnCount(profileInst);
      }
      
      // Counts the filled slots of one inventory named in the definition's tags. A data class tag
      // can also pick which actor's inventory is used.
      if (type == AchievementType.INVENTORY_ITEM_ADD) {
        // most achievements with this type only require a single inventory in the tag, but some could require combining tags
        string singleInventoryTag = null;
        // If several tags match, the last one wins for both the inventory tag and the data class
        // tag.
        string dataClassTag = null;
        for (int tagIndex = 0; tagIndex < allTags.Count; tagIndex++) {
          string tag = allTags[tagIndex];
          // A tag that names an inventory is never also checked as a data class tag.
          if (InventoryUtils.IsTagForSingleItemInventory(tag)) {
            singleInventoryTag = tag;
            continue;
          }
          if (InventoryUtils.IsTagForActorDataClass(tag)) {
            dataClassTag = tag;
          }
        }

        // Without an inventory tag, progress is 0 and an error is logged.
        if (string.IsNullOrEmpty(singleInventoryTag)) {
          Debug.LogError($"{nameof(GetAchievementProgressInt)}() couldn't find inventory tag in m_allTags \"{string.Join(",", allTags)}\".", gameObject);
          return 0;
        }
        
        // requiring a specific actor instance using the tag
        ActorInstance actorInst = null;
        // The first library actor whose data id matches the data class tag is used. If no actor
        // matches, progress is 0.
        if (!string.IsNullOrEmpty(dataClassTag)) {
          for (int actorInstIndex = 0; actorInstIndex < LibraryActor.Instance.GetNumberOfLibraryElements(); actorInstIndex++) {
            ActorInstance actorInstAtIndex = LibraryActor.Instance.GetLibraryElementAtIndex(actorInstIndex);
            if (actorInstAtIndex.ActorDataId != dataClassTag) {
              continue;
            }
            actorInst = actorInstAtIndex;
            break;
          }
          if (actorInst == null) {
            return 0;
          }
        }
        
        // With no data class tag, the actor stays null and the inventory is resolved from the tag
        // alone.
        ItemInventory itemInventory = singleInventoryTag.GetItemInventoryFromTag(actorInst);
        if (itemInventory == null) {
          Debug.LogError($"{nameof(GetAchievementProgressInt)}() couldn't find {nameof(ItemInventory)} for tag \"{singleInventoryTag}\".", gameObject);
          return 0;
        }
        
        // Progress is the number of filled slots, so a four-slot inventory with three items gives
        // 3.
        return itemInventory.GetNumberOfFilledSlots();
      }
      
      // A definition may name "positive" or "negative", but not both.
      if (type == AchievementType.PARTY_RELATIONSHIPS) {
        bool isPositive = allTags.Contains("positive");
        bool isNegative = allTags.Contains("negative");
        if (isPositive && isNegative) {
          Debug.LogError($"{nameof(AchievementDefinition)} \"{achievementDef.m_id}\" can't define both positive and negative relationships ({string.Join(",", allTags)}).", gameObject);
          return 0;
        }
        string tag = null;
        if (isPositive) {
          tag = "positive";
        } else if (isNegative) {
          tag = "negative";
        }
        AffinityManager affinityMgr = RunBhv.Instance.AffinityManager;
        // With neither tag present, the tag passed to the counting helper is null.
        return AchievementUtils.GetAffinityConnectionCountWithTag(affinityMgr.GetConnectionsWithRelationships(), tag);
      }

      if (type == AchievementType.PARTY_WIPE) {
        // Progress is the number of definition tags found among the recorded wiped-to bosses. For
        // example, tags [b1, b2] with only b1 recorded give 1.
        return allTags.Intersect(profileInst.m_PartyWipedRunBosses).Count();
      }
      
      // Progress is the roster guid count, which is limited to the actors with memories when the
      // definition has the "memory" tag.
      if (type == AchievementType.ROSTER_CONFIRM) {
        IReadOnlyList<uint> rosterActorGuids = AchievementUtils.GetRosterActorGuids();
        int validRosterEntryCount = rosterActorGuids.Count;
        // Taking the minimum keeps the memory count from going above the roster count.
        if (allTags.Contains("memory")) {
          validRosterEntryCount = MathUtils.Min(AchievementUtils.CountActorsIf(rosterActorGuids, AchievementUtils.ActorHasAnyMemoriesPredicate), validRosterEntryCount);
        }
        return validRosterEntryCount;
      }

      if (type == AchievementType.SKILL_MASTERY) {
        int maxPartyMasteries = 0;
        // take from all actors in the library that are in the roster
        for (int index = 0; index < LibraryActor.Instance.GetNumberOfLibraryElements(); index++) {
          // Walks the whole actor library and keeps only actors that are in the campaign roster.
          ActorInstance actorInst = LibraryActor.Instance.GetLibraryElementAtIndex(index);
          if (roster.GetIsActorInRoster(actorInst.ActorGuid)) {
            // Counts equipped combat skills whose library skill data reports an unlock. Only the
            // highest count from a single actor is kept, and counts are not summed.
            int partyMasteries = actorInst.GetEquippedCombatSkillIds().Count(
              skillId => LibraryActorDataSkill.Instance.GetLibraryElement(skillId).GetHasUnlock()
            );
            if (partyMasteries > maxPartyMasteries) {
              maxPartyMasteries = partyMasteries;
            }
          }
        }

        return maxPartyMasteries;
      }
      
      // Types not listed above reach this line.
      Debug.LogError($"{nameof(GetAchievementProgressInt)}() unsupported {nameof(AchievementType)} \"{type}\" for \"{achievementDef.m_id}\".", gameObject);
      return 0;
    }

    /// <summary>
    /// Float counterpart of GetAchievementProgressInt, with three supported types. Unsupported
    /// types log an error and return 0.
    /// </summary>
    public float GetAchievementProgressFloat(AchievementDefinition achievementDef) {
      AchievementType type = achievementDef.m_type;
      IReadOnlyList<string> allTags = achievementDef.m_allTags;
      IReadOnlyList<string> anyTags = achievementDef.m_anyTags;
      
      _ = CampaignBhv.Instance.Roster;
      ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
      if (type == AchievementType.ALTAR_OF_HOPE_TOTAL_PROGRESS) {
        // The group predicate restricts the profile's calculated progress to groups named in the
        // definition's all-tags.
        return profileInst.GetCalculatedGroupProgress(groupId => allTags.Contains(groupId));
      }

      // The total distance is raised by 1 on each league advance.
      if (type == AchievementType.DRIVING_DISTANCE) {
        return (float)profileInst.m_TotalDistanceDriven;
      }

      // This type reports 0 here. SKILL_HEALTH_DAMAGE definitions are checked against the damage
      // of a single hit in the combat handler instead.
      if (type == AchievementType.SKILL_HEALTH_DAMAGE) {
        return 0f;
      }
      
      Debug.LogError($"{nameof(GetAchievementProgressFloat)}() unsupported {nameof(AchievementType)} \"{type}\" for \"{achievementDef.m_id}\".", gameObject);
      return 0f;
    }
    
    /// <summary>
    /// Runs every profile-unlock-based check for one unlock: a direct tag match, group completion
    /// and total progress.
    /// </summary>
    void ProcessProfileUnlock(string unlockId, string unlockContainerId) {
      List<string> tags = new List<string> {unlockId};
      // The container id is optional. Unlock-track unlocks pass one, and story choices pass null.
      bool hasContainerId = !string.IsNullOrEmpty(unlockContainerId);
      if (hasContainerId) {
        tags.Add(unlockContainerId);
      }
      RedDebug.Log(TextBasedEditorPrefsBaseType.ACHIEVEMENTS_TAG, $"Processing profile unlock event with tags: {string.Join(",", tags)}", gameObject);
      ProfileInstance profileInst = ProfileBhv.Instance.GetCurrentProfile();
      // Direct match on the unlock id or its container id.
      Process(AchievementType.PROFILE_UNLOCK, tags);
      // Each tag is checked against the current profile's unlock state.
      Func<string, bool> tagUnlockPredicate = tag => profileInst.GetIsUnlocked(tag);
      // Every all-tag must be unlocked and at least one any-tag must be unlocked. An empty list
      // counts as satisfied, so a definition with both lists empty unlocks on any profile unlock.
      Process(AchievementType.PROFILE_UNLOCK_GROUP, def => {
        return (def.m_allTags.Count == 0 || def.m_allTags.All(tagUnlockPredicate)) &&
               (def.m_anyTags.Count == 0 || def.m_anyTags.Any(tagUnlockPredicate));
      });
      // Checked after each unlock, because an unlock can raise the calculated group progress.
      Process(AchievementType.ALTAR_OF_HOPE_TOTAL_PROGRESS, def => {
        float groupProgress = GetAchievementProgressFloat(def);
        return def.IsFloatTargetMet(groupProgress);
      });
    }

    /// <summary>
    /// Re-derives achievements from what the profile already records: unlocks, story choices,
    /// profile quests, boss victories, lifetime deaths, party victories and visited inns. Nothing
    /// is changed on the profile itself; only unlocks that are not yet set get queued.
    /// </summary>
    void ProcessPreviouslyEarnedAchievementsInProfile(ProfileInstance profileInst) {
      // unlock tracks
      for (int unlockDefIndex = 0; unlockDefIndex < LibraryUnlock.Instance.GetNumberOfLibraryElements(); unlockDefIndex++) {
        // Only unlocks that are set on the profile are replayed.
        UnlockDefinition unlockDef = LibraryUnlock.Instance.GetLibraryElementAtIndex(unlockDefIndex);
        if (!profileInst.GetIsUnlocked(unlockDef)) {
          continue;
        }
        // The container is the unlock track holding this unlock, or null if there is none.
        string unlockContainerId = Unlock.LibraryUnlockTrack.LibraryUnlockTrackInstance.GetUnlockTrackDefinitionForUnlockId(unlockDef.m_Id)?.m_Id;
        ProcessProfileUnlock(unlockDef.m_Id, unlockContainerId);
      }
      
      // sidequests
      for (int storyChoiceDefIndex = 0; storyChoiceDefIndex < LibraryStoryChoiceDefinition.Instance.GetNumberOfLibraryElements(); storyChoiceDefIndex++) {
        StoryChoiceDefinition storyChoiceDef = LibraryStoryChoiceDefinition.Instance.GetLibraryElementAtIndex(storyChoiceDefIndex);
        // Story choices without an unlock, or whose unlock is not set, are skipped.
        if (!storyChoiceDef.GetHasUnlock() || !storyChoiceDef.GetIsUnlocked()) {
          continue;
        }
        
        ProcessProfileUnlock(storyChoiceDef.m_Id, null);
      }
      
      // quests
      for (int questDefIndex = 0; questDefIndex < LibraryQuest.Instance.GetNumberOfLibraryElements(); questDefIndex++) {
        QuestDefinition questDef = LibraryQuest.Instance.GetLibraryElementAtIndex(questDefIndex);
        // Only profile-type quests that the profile has completed are replayed.
        if (questDef.m_QuestType != QuestType.PROFILE || !profileInst.GetIsQuestComplete(questDef)) {
          continue;
        }

        HandleCompletedQuest(questDef.m_Id);
      }

      // boss victories
      for (int bossDefIndex = 0; bossDefIndex < LibraryBossDefinition.Instance.GetNumberOfLibraryElements(); bossDefIndex++) {
        string bossDefId = LibraryBossDefinition.Instance.GetLibraryElementAtIndex(bossDefIndex).m_Id;
        // Any boss with at least one recorded victory counts for CONFESSION_VICTORY, using only
        // its boss id as the tag.
        int victoryCount = profileInst.GetBossVictoryCount(bossDefId);
        if (victoryCount <= 0) {
          continue;
        }
        IReadOnlyList<string> tags = new List<string> {bossDefId};
        // The replay tag holds only the boss id. Definitions that also need item or hero tags are
        // not satisfied here.
        Process(AchievementType.CONFESSION_VICTORY, tags);
      }
      
      // lifetime deaths
      Process(AchievementType.ACTOR_DEATH, 
        def => {
          // Unlike the live death handler, this predicate does not check tags against a dying
          // actor. Only the computed progress is compared with the target.
          int deathCount = GetAchievementProgressInt(def);
          return def.IsIntegerTargetMet(deathCount);
        });
      
      // victory with all unique parties
      HandleAllRunVictories();
      
      // visited inns
      HandleVisitedInns(profileInst);
    }

    /// <summary>
    /// Queues every achievement stored as unlocked on this profile that is not yet achieved on the
    /// storefront. Ids already in the queue are skipped so nothing is sent twice.
    /// </summary>
    void ProcessLocallyUnlockedAchievementsForStorefront(ProfileInstance profileInst) {
      // Ids with no matching instance log an error and are skipped.
      foreach (string defId in profileInst.m_UnlockedAchievements) {
        AchievementInstance achievementInst = FindAchievementInstance(defId);
        if (achievementInst == null) {
          Debug.LogError($"{nameof(AchievementsMgr)} couldn't find \"{defId}\" for storefront unlocking.");
          continue;
        }
        // Skipped when already achieved on the storefront or already queued.
        if (achievementInst.m_isAchievedOnStorefront || m_storefrontUnlockQueue.Contains(defId)) {
          continue;
        }
        m_storefrontUnlockQueue.Add(defId);
        Debug.Log($"{nameof(AchievementsMgr)} queued locally-unlocked \"{defId}\" unlock for profile {profileInst.ProfileGuid}.", gameObject);
      }
    }
    
    /// <summary>
    /// Reports progress to the platform for the definition's progress type. Nothing is sent when
    /// achievements are disabled in the editor prefs or when progress is 0 or less.
    /// </summary>
    void UpdateAchievementProgress(AchievementDefinition achievementDef) {
      bool shouldDisableAchievements = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_ACHIEVEMENTS);
      if (shouldDisableAchievements) {
        return;
      }
      string achievementId = achievementDef.m_id;
      // Only the INT and FLOAT progress types report anything.
      AchievementProgressType progressType = achievementDef.ProgressType;
      if (progressType == AchievementProgressType.INT) {
        int progressCount = GetAchievementProgressInt(achievementDef);
        // A value of 0, which unsupported types and failed lookups return, is never sent.
        if (progressCount > 0) {
          PlatformMgr.Instance.UpdateAchievementProgressInteger(achievementId, progressCount);
        }
      } else if (progressType == AchievementProgressType.FLOAT) {
        float progressFloat = GetAchievementProgressFloat(achievementDef);
        // Same rule as the integer path: only positive progress is sent.
        if (progressFloat > 0f) {
          // distance is floating point
          PlatformMgr.Instance.UpdateAchievementProgressFloat(achievementDef.m_id, progressFloat);
        }
      }
    }

    /// <summary>
    /// Marks the achievement on the current profile and adds it to the storefront queue. Each step
    /// checks its own condition, so a call is harmless when either one is already done.
    /// </summary>
    public void QueueAchievementUnlock(string achievementDefId) {
      bool shouldDisableAchievements = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_ACHIEVEMENTS);
      if (shouldDisableAchievements) {
        return;
      }
      
      // Without a valid current profile there is nowhere to record the unlock, so an error is
      // logged and the method returns.
      uint profileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
      if (profileGuid == ProfileBhv.INVALID_PROFILE_GUID) {
        Debug.LogError($"Can't queue \"{achievementDefId}\" achievement unlock with no active profile.", gameObject);
        return;
      }
      
      // The profile is fetched by the guid checked above.
      ProfileInstance profileInst = ProfileBhv.Instance.GetProfileByGUID(profileGuid);
      AchievementInstance achievementInst = FindAchievementInstance(achievementDefId);
      // The local mark is set only once per profile and achievement.
      if (!achievementInst.IsAchievedLocally(profileInst)) {
        achievementInst.SetAchievedLocally(profileInst);
        Debug.Log($"{nameof(AchievementsMgr)} set \"{achievementDefId}\" achieved locally on profile {profileGuid}.", gameObject);
      }
      // separated in case an achievement instance is already achieved locally but hasn't been queued for the storefront yet
      if (!achievementInst.m_isAchievedOnStorefront && !m_storefrontUnlockQueue.Contains(achievementDefId)) {
        // LateUpdate removes entries from the front, so unlocks reach the platform in the order
        // they were queued.
        m_storefrontUnlockQueue.Add(achievementDefId);
        Debug.Log($"{nameof(AchievementsMgr)} queued \"{achievementDefId}\" unlock for profile {profileGuid}.", gameObject);
      }
    }
    
    /// <summary>
    /// Central dispatcher used by all handlers. For each instance in id order whose definition has
    /// the given type, it reports progress and then queues an unlock if the predicate passes.
    /// </summary>
    public void Process(AchievementType achievementType, AchievementUnlockPredicate predicate) {
      bool shouldDisableAchievements = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_ACHIEVEMENTS);
      if (shouldDisableAchievements) {
        return;
      }
      for (int achievementInstIndex = 0; achievementInstIndex < m_achievementInsts.Count; achievementInstIndex++) {
        string achievementDefId = m_achievementInsts[achievementInstIndex].m_defId;
        // The definition is fetched from the library for every instance on every call, and the
        // type filter is applied after the lookup.
        AchievementDefinition achievementDef = LibraryAchievement.Instance.GetLibraryElement(achievementDefId);
        if (achievementDef.m_type != achievementType) {
          continue;
        }
        // Progress is reported before the predicate is checked, so definitions that do not unlock
        // still send their current progress.
        UpdateAchievementProgress(achievementDef);
        // The predicate alone decides the unlock. Progress reporting does not affect it.
        if (!predicate(achievementDef)) {
          continue;
        }
        QueueAchievementUnlock(achievementDefId);
      }
    }

    /// <summary>
    /// Unlocks definitions whose tag rules accept the given tags.
    /// </summary>
    public void Process(AchievementType achievementType, IReadOnlyList<string> tags) {
      Process(achievementType, def => def.AreTagsValid(tags));
    }
    
    /// <summary>
    /// Unlocks definitions that accept these source and destination tags as a pair, as used by mode
    /// transitions and kills.
    /// </summary>
    public void Process(AchievementType achievementType, IReadOnlyList<string> sourceTags, IReadOnlyList<string> destinationTags) {
      Process(achievementType, def => def.AreSourceAndDestinationTagsValid(sourceTags, destinationTags));
    }

    /// <summary>
    /// Unlocks every definition of the type, while still reporting progress for each of them.
    /// </summary>
    public void Process(AchievementType achievementType) {
      Process(achievementType, _ => true);
    }
    
    // sends one queued storefront unlock at a time, throttled
    void LateUpdate() {
      // No unlock is sent before the profile system is initialized or while there is no current
      // profile. Queued ids stay in the queue until then.
      if (!ProfileBhv.IsInitialized) {
        return;
      }
      uint profileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
      if (profileGuid == ProfileBhv.INVALID_PROFILE_GUID) {
        return;
      }
      // An empty queue returns before the clock is read.
      if (m_storefrontUnlockQueue.IsNullOrEmpty()) {
        return;
      }
      // Unscaled time keeps the throttle working while game time is paused or slowed.
      float now = Time.unscaledTime;
      // If the throttle interval has not passed since the last send, this frame sends nothing.
      if (now < m_prevUnlockTime + m_unlockThrottleSeconds) {
        return;
      }
      // The time is stored before sending, so the next send waits a full interval.
      m_prevUnlockTime = now;
      // Removes the oldest id. A failed platform call does not put it back in the queue.
      string achievementDefId = m_storefrontUnlockQueue.PopFront();
      PlatformMgr platform = PlatformMgr.Instance;
      
      Debug.Log($"{nameof(AchievementsMgr)} starting unlock for \"{achievementDefId}\" in {platform.GetType().Name} for profile {profileGuid}.", gameObject);
      // Only the platform call is made here. m_isAchievedOnStorefront is not set by this method.
      platform.UnlockAchievement(achievementDefId);
    }
  }
}
