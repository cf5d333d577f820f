/*
 * Holds one player's saved profile: boss select and victory counts, profile values, unlock and
 * quest state, cosmetic view flags, seeds, run streaks and run victory records. A profile is
 * created new from a guid or read back from JSON, and both paths end in PostCreate. PostCreate
 * finishes the profile values, applies test prefs, repairs loaded unlock tracks and merges owned
 * DLC names. Spending moves value from m_ProfileValues into per-track ProfileValues kept by the
 * unlock container, and each unlock crossed raises EventProfileUnlock. Group progress totals are
 * not saved, so OnSetToCurrent must rebuild them before the group or collection progress queries
 * return meaningful ratios.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Utils;

namespace Assets.Code.Profile
{
    using System.Linq;
    using Assets.Code.Achievements;
    using Assets.Code.Boss;
    using Assets.Code.Cost;
    using Assets.Code.Game;
    using Assets.Code.Game.StageCoach;
    using Assets.Code.Item;
    using Assets.Code.Library;
    using Assets.Code.Map.Generation;
    using Assets.Code.Map.Generation.Biome;
    using Assets.Code.Map.Generation.Overrides;
    using Assets.Code.Map.Generation.Row;
    using Assets.Code.Math;
    using Assets.Code.Profile.Events;
    using Assets.Code.Quest;
    using Assets.Code.Source;
    using Assets.Code.Story;
    using Assets.Code.Rules;
    using Assets.Code.Run;
    using Assets.Code.Score;
    using Assets.Code.DLC;
    using Assets.Code.Unlock;
    using JetBrains.Annotations;
    using UnityEngine;
    using Newtonsoft.Json.Linq;
    using Assets.Code.Utils.Serialization;

    /// <summary>
    /// Implements IJsonSerializable, IUnlockContainer and IQuestTracker mostly by passing unlock
    /// and quest calls on to the owned m_UnlockContainer and m_QuestTracker. Definitions of bosses,
    /// tracks, tables, quests and skins are looked up in the SingletonMonoBehaviour libraries on
    /// every call rather than cached here.
    /// </summary>
    public class ProfileInstance : IJsonSerializable, IUnlockContainer, IQuestTracker
    {
        /// <summary>
        /// Gives every collection an empty instance, so a profile built here starts with no null
        /// list or dictionary. The actor path list starts with "wanderer" already marked as viewed.
        /// </summary>
        public ProfileInstance()
        {
            m_ProfileSeedInstances = new List<ProfileSeedInstance>();
            m_UnlockContainer = new UnlockContainer();
            m_QuestTracker = new QuestTracker();
            m_BossSelectCounts = new Dictionary<string, int>();
            m_BossVictoryCounts = new Dictionary<string, int>();
            m_BossAcademicsHonorariumCounts = new Dictionary<string, int>();
            m_ProfileValues = new ProfileValues();
            m_PrestigeProfileValues = new ProfileValues();
            m_ViewedActorPaths = new List<string>() { "wanderer" };
            m_ViewedWeaponKits = new List<string>();
            m_ViewedHeroPalettes = new List<string>();
            m_ActorDeaths = new List<ActorDeathCountEntry>();
            m_VisitedInns = new List<string>();
            m_PartyWipedRunBosses = new List<string>();
            m_RunVictoryEntries = new List<RunVictoryEntry>();
            m_UnlockedAchievements = new List<string>();
            m_ActiveDLCs = new List<string>();
            m_ProfileCalculatedGroupValues = new List<ProfileCalculatedGroupValues>();
        }

        /// <summary>
        /// Creates a brand new profile: runs the parameterless setup, stores the guid, then calls
        /// PostCreate with isLoad false, so the repair of loaded tracks is skipped and no legacy
        /// conversion happens.
        /// </summary>
        public ProfileInstance(uint profileGuid) : this()
        {
            m_ProfileGuid = profileGuid;
            PostCreate(false, false);
        }
        
        #region Default PostCreate Logic

        /// <summary>
        /// Final setup shared by new and loaded profiles. isLoad is true only when called from
        /// FromJson, and hasLegacyXp only when the saved JSON carried the legacy key. The order of
        /// steps matters: main values are finished before any legacy amount is added to them, and
        /// the test streak and hope prefs are applied before loaded tracks are repaired and DLC
        /// names merged.
        /// </summary>
        private void PostCreate(bool isLoad, bool hasLegacyXp)
        {
            m_ProfileValues.PostCreate(isLoad);
            
            // A legacy save gets a one-time grant of the amount and value type set in
            // ProfileRules. If the rules or the value type are missing, nothing is added and an
            // error is logged instead.
            if (hasLegacyXp)
            {
                Debug.Log("Converting legacy profile with xp values!");
                
                var profileRules = RulesManager.GetRules<ProfileRules>();

                if (profileRules != null && profileRules.m_LegacyXpProfileValueType != null)
                {
                    Debug.Log($"Loaded legacy profile rules and adding {profileRules.m_LegacyXpProfileValueAmount} {profileRules.m_LegacyXpProfileValueType} to profile");
                    m_ProfileValues.ChangeValue(profileRules.m_LegacyXpProfileValueType, profileRules.m_LegacyXpProfileValueAmount);
                }
                else
                {
                    Debug.LogError("Could not load Profile Rules for XP Legacy conversion!");
                }
            }

            m_PrestigeProfileValues.PostCreate(isLoad);
            
            // A positive test streak amount seeds the run-end streak with that many victories or
            // defeats, as chosen by the matching bool pref.
            int endStreakAmount = TextBasedEditorPrefs.GetInt(TextBasedEditorPrefsBaseType.PROFILE_TEST_RUN_END_STREAK_AMOUNT);
            if (endStreakAmount > 0)
            {
                IncrementRunEndStreak(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_RUN_END_STREAK_IS_VICTORY), endStreakAmount);
            }

            // When the hope pref is set, the stored hope total is overwritten rather than added
            // to.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_HOPE_COLLECTED))
            {
                m_HopeCollected = TextBasedEditorPrefs.GetInt(TextBasedEditorPrefsBaseType.PROFILE_TEST_HOPE_COLLECTED);
            }

            // Only loaded profiles get this repair: any value held by a spent track beyond what
            // all of that track's unlocks cost is moved back to the main values. Example: a track
            // whose unlocks cost 100 in total but which holds 130 gives 30 back and keeps 100. A
            // track id missing from the library counts as costing 0, so all of its value is
            // returned.
            if (isLoad)
            {
                foreach (string unlockTrackId in m_UnlockContainer.GetSpentUnlockTrackIds())
                {
                    ProfileValues profileValues = m_UnlockContainer.GetProfileValuesForUnlockTrack(unlockTrackId);
                    UnlockTrackDefinition unlockTrackDefinition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockTrackId);

                    foreach (ProfileValueType profileValueType in profileValues.GetProfileValueTypes())
                    {
                        float profileValueCurrentValue = profileValues.GetValue(profileValueType);
                        float profileValueCompletionsTotalValue = 0f;

                        if (unlockTrackDefinition != null)
                        {
                            profileValueCompletionsTotalValue = unlockTrackDefinition.GetTotalCostValue(profileValueType);
                        }

                        float profileValueValueToTransfer = profileValueCurrentValue - profileValueCompletionsTotalValue;
                        if (profileValueValueToTransfer > 0f)
                        {
                            profileValues.ChangeValue(profileValueType, -profileValueValueToTransfer);
                            m_ProfileValues.ChangeValue(profileValueType, profileValueValueToTransfer);
                        }
                    }

                    // The saved stage coach skin is cleared when it has an unlock that the
                    // container does not report as unlocked. This check sits inside the per-track
                    // loop, so it runs only when at least one spent track exists.
                    if (m_LastStageCoachSkin != null && m_LastStageCoachSkin.GetHasUnlock() 
                        && !m_UnlockContainer.GetIsUnlocked(m_LastStageCoachSkin.m_UnlockId))
                    {
                        Debug.LogError($"Profile: Saved stage coach skin [{m_LastStageCoachSkin.m_Id}] is not unlocked, reseting stage coach skin");
                        m_LastStageCoachSkin = null;
                    }
                }
            }

            // Owned DLC names are appended on every create and load, then duplicates are dropped,
            // so names already saved in m_ActiveDLCs appear only once.
            List<string> ownedDLCNames = DLCManager.Instance.GetAllOwnedDLCNames();
            m_ActiveDLCs.AddRange(ownedDLCNames);
            m_ActiveDLCs = m_ActiveDLCs.Distinct().ToList();
        }

        #endregion
        
        #region JSON Serialization

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        /// <summary>
        /// Fills a new profile field by field, then looks in the raw object for the legacy key
        /// before running PostCreate as a load. The data must be a JObject, since it is cast
        /// without a check.
        /// </summary>
        public static ProfileInstance FromJson(JToken data)
        {
            ProfileInstance profileInstance = JsonSerializationUtils.PerFieldFromJson<ProfileInstance>(data);
            bool hasLegacyXp = ((JObject)data).GetValue(JSON_KEY_LEGACY_XP) != null;
            profileInstance.PostCreate(true, hasLegacyXp);
            return profileInstance;
        }

        #endregion

        #region Editor Prefs

        /// <summary>
        /// Applies the PROFILE_TEST prefs to this profile. Each step only adds state, so calling it
        /// a second time increments the boss counts again.
        /// </summary>
        public void ApplyEditorPrefs()
        {
            string[] unlockIds = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.PROFILE_TEST_UNLOCKS);
            if (unlockIds != null)
            {
                // An id that belongs to an unlock track is reached by adding each CostSum the
                // track reports for it straight into the track's values, without spending main
                // values. An id that belongs to no track is added as a plain unlock.
                foreach (var unlockId in unlockIds)
                {
                    UnlockTrackDefinition unlockTrackDefinition =
                        LibraryUnlockTrack.LibraryUnlockTrackInstance.GetUnlockTrackDefinitionForUnlockId(unlockId);
                    if (unlockTrackDefinition != null)
                    {
                        foreach (CostSum completionCost in unlockTrackDefinition.GetTotalCosts(unlockId))
                        {
                            GetProfileValuesForUnlockTrack(unlockTrackDefinition.m_Id).ChangeValue(completionCost.ProfileValueType, completionCost.GetProfileValueValue());
                        }
                    }
                    else
                    {
                        AddUnlock(unlockId);
                    }
                }
            }

            string[] unlockTableIds = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.PROFILE_TEST_UNLOCK_TABLES);
            if (unlockTableIds != null)
            {
                foreach (string unlockTableId in unlockTableIds)
                {
                    // Tables are rolled with ignoreCost true, so nothing is charged, and a table
                    // with nothing left to roll does nothing.
                    TryUnlockTableRoll(unlockTableId, SourceType.DEBUG, true);
                }
            }

            string[] bossSelectIds = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.PROFILE_TEST_BOSS_SELECTS);
            if (bossSelectIds != null)
            {
                foreach (string bossId in bossSelectIds)
                {
                    m_BossSelectCounts.Increment(bossId);
                }
            }

            string[] bossVictoryIds = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.PROFILE_TEST_BOSS_VICTORIES);
            if (bossVictoryIds != null)
            {
                foreach (string bossId in bossVictoryIds)
                {
                    m_BossVictoryCounts.Increment(bossId);
                }
            }

            // Every boss gets one select and one victory when a narration panel override exists,
            // when either the all-unlocks or boss-unlocks pref is set, or when a test victory run
            // is requested on a profile with no boss counts at all.
            if (Singleton<MapGenerationOverridesMgr>.Instance.HasNarrationPanelOverride()
                || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS)
                || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_BOSS_UNLOCKS)
                || (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.RUN_TEST_VICTORY)
                    && m_BossSelectCounts.IsEmpty() && m_BossVictoryCounts.IsEmpty()))
            {
                foreach (BossDefinition bossDefinition in SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElements())
                {
                    m_BossSelectCounts.Increment(bossDefinition.m_Id);
                    m_BossVictoryCounts.Increment(bossDefinition.m_Id);
                }
            }

            string[] questCompleteIds = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.PROFILE_TEST_QUESTS_COMPLETE);
            if (questCompleteIds != null)
            {
                foreach (string questId in questCompleteIds)
                {
                    // Only profile-type quests are marked complete; an unknown id or a quest of
                    // another type is logged as invalid.
                    QuestDefinition questDefinition = SingletonMonoBehaviour<Library<string, QuestDefinition>>.Instance.GetLibraryElement(questId);
                    if (questDefinition != null && questDefinition.m_QuestType == QuestType.PROFILE)
                    {
                        AddQuestComplete(questDefinition, m_UnlockContainer);
                    }
                    else
                    {
                        Debug.LogError($"Profile: Invalid profile_test_quests_complete: [{questId}]");
                    }
                }
            }

            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_QUESTS_COMPLETE))
            {
                foreach (QuestDefinition questDefinition in SingletonMonoBehaviour<Library<string, QuestDefinition>>.Instance.GetLibraryElements())
                {
                    if (questDefinition.m_QuestType == QuestType.PROFILE)
                    {
                        AddQuestComplete(questDefinition, m_UnlockContainer);
                    }
                }
            }

            // For the current-step pref, every profile quest that holds the step at an index above
            // zero gets all of its earlier steps marked complete, but not the step itself.
            // Example: a step at index 2 marks steps 0 and 1. A step found only at index zero
            // leaves nothing to complete and is logged as unused, as is a step in no profile
            // quest.
            string currentQuestStepId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.PROFILE_TEST_CURRENT_QUEST_STEP);
            if (!currentQuestStepId.IsNullOrEmpty())
            {
                QuestStepDefinition questStepDefinition = SingletonMonoBehaviour<Library<string, QuestStepDefinition>>.Instance.GetLibraryElement(currentQuestStepId);
                if (questStepDefinition != null)
                {
                    bool usedQuestStep = false;
                    int numQuestDefinitions = SingletonMonoBehaviour<Library<string, QuestDefinition>>.Instance.GetNumberOfLibraryElements();
                    for (int questIndex = 0; questIndex < numQuestDefinitions; questIndex++)
                    {
                        QuestDefinition questDefinition = SingletonMonoBehaviour<Library<string, QuestDefinition>>.Instance.GetLibraryElementAtIndex(questIndex);
                        if (questDefinition.m_QuestType == QuestType.PROFILE)
                        {
                            int questStepIndex = questDefinition.QuestSteps.FindIndex(questStepDefinition);
                            if (questStepIndex > 0)
                            {
                                usedQuestStep = true;
                                for (int priorQuestStepIndex = 0; priorQuestStepIndex < questStepIndex; priorQuestStepIndex++)
                                {
                                    QuestStepDefinition priorQuestStepDefinition = questDefinition.QuestSteps[priorQuestStepIndex];
                                    AddQuestStepComplete(priorQuestStepDefinition, questDefinition);
                                }
                            }
                        }
                    }

                    if (!usedQuestStep)
                    {
                        Debug.LogError($"Profile: Unused profile_test_current_quest_step: [{currentQuestStepId}]");
                    }
                }
                else
                {
                    Debug.LogError($"Profile: Invalid profile_test_current_quest_step: [{currentQuestStepId}]");
                }
            }
        }

        #endregion

        #region Narrative

        /// <summary>
        /// True when at least one boss of the given biome is unlocked and has a select count of
        /// zero, the same test GetNextBossFirstRunNarrationId uses to choose its boss.
        /// </summary>
        public bool IsNextBossForcedFirstRun(BiomeType selectBiomeType)
        {
            int numBossDefinitions = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int bossIndex = 0; bossIndex < numBossDefinitions; bossIndex++)
            {
                BossDefinition bossDefinition = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElementAtIndex(bossIndex);
                if (bossDefinition.m_SelectBiomeType == selectBiomeType
                    && GetIsBossDefinitionUnlocked(bossDefinition)
                    && GetBossSelectCount(bossDefinition.m_Id) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the intro narration of the first boss, in library order, that matches the biome,
        /// is unlocked and has never been selected; null when no boss qualifies.
        /// </summary>
        [CanBeNull]
        public NarrationPanelInfo GetNextBossFirstRunNarrationId(BiomeType selectBiomeType)
        {
            int numBossDefinitions = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int bossIndex = 0; bossIndex < numBossDefinitions; bossIndex++)
            {
                BossDefinition bossDefinition = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElementAtIndex(bossIndex);
                if (bossDefinition.m_SelectBiomeType == selectBiomeType
                    && GetIsBossDefinitionUnlocked(bossDefinition)
                    && GetBossSelectCount(bossDefinition.m_Id) == 0)
                {
                    return new NarrationPanelInfo(bossDefinition.m_PrefabSubdirectoryId, bossDefinition.m_IntroNarrationId);
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the mid narration of every boss of the biome, whether or not that boss is
        /// unlocked; bosses for which GetBossMidNarrationPanelId returns null are skipped.
        /// </summary>
        public List<NarrationPanelInfo> GetNextBossPotentialMidNarrationIds(BiomeType selectBiomeType)
        {
            List<NarrationPanelInfo> biomeMidNarrationIds = new List<NarrationPanelInfo>();

            int numBossDefinitions = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int bossIndex = 0; bossIndex < numBossDefinitions; bossIndex++)
            {
                BossDefinition bossDefinition = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElementAtIndex(bossIndex);
                if (bossDefinition.m_SelectBiomeType == selectBiomeType)
                {
                    NarrationPanelInfo bossMidNarrationPanelId = GetBossMidNarrationPanelId(bossDefinition);
                    if (bossMidNarrationPanelId != null)
                    {
                        biomeMidNarrationIds.Add(bossMidNarrationPanelId);
                    }
                }
            }

            return biomeMidNarrationIds;
        }

        /// <summary>
        /// Scans the boss library from its last entry back, so the outro returned belongs to the
        /// highest-indexed unlocked boss with at least one victory; null if none qualifies.
        /// </summary>
        [CanBeNull]
        public NarrationPanelInfo GetDefeatedBossNarrationId()
        {
            int numBossDefinitions = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int bossIndex = numBossDefinitions - 1; bossIndex >= 0; bossIndex--)
            {
                BossDefinition bossDefinition = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElementAtIndex(bossIndex);
                if (GetIsBossDefinitionUnlocked(bossDefinition) && GetBossVictoryCount(bossDefinition.m_Id) >= 1)
                {
                    return new NarrationPanelInfo(bossDefinition.m_PrefabSubdirectoryId, bossDefinition.m_OutroNarrationId);
                }
            }

            return null;
        }

        #endregion

        #region Boss Progress

        /// <summary>
        /// Picks a mid narration by select count, with the current selection already counted: the
        /// ordered list is used first, then the recurring list cycles. Counts 0 and 1 both map to
        /// index 0. Example with 2 ordered and 3 recurring: count 2 gives ordered[1]; count 5 gives
        /// 4, minus 2 is 2, so recurring[2]; count 6 wraps to recurring[0]. Null when the ordered
        /// list is used up or empty and the recurring list is empty.
        /// </summary>
        [CanBeNull]
        public NarrationPanelInfo GetBossMidNarrationPanelId(BossDefinition bossDefinition)
        {
            NarrationPanelInfo narrationPanelId = null;

            int bossSelectCount = Mathf.Max(0, GetBossSelectCount(bossDefinition.m_Id) - 1);
            if (bossSelectCount < bossDefinition.OrderedMidNarrationIds.Count && bossDefinition.OrderedMidNarrationIds.Count > 0)
            {
                narrationPanelId = new NarrationPanelInfo(bossDefinition.m_PrefabSubdirectoryId, bossDefinition.OrderedMidNarrationIds[bossSelectCount]);
            }
            else if (bossDefinition.RecurringMidNarrationIds.Count > 0)
            {
                bossSelectCount -= bossDefinition.OrderedMidNarrationIds.Count;
                bossSelectCount %= bossDefinition.RecurringMidNarrationIds.Count;
                narrationPanelId = new NarrationPanelInfo(bossDefinition.m_PrefabSubdirectoryId, bossDefinition.RecurringMidNarrationIds[bossSelectCount]);
            }
            
            return narrationPanelId;
        }
       
        public void ApplySelectBoss(BossDefinition bossDefinition)
        {
            // A null boss is ignored, so no select is counted.
            if (bossDefinition != null)
            {
                m_BossSelectCounts.Increment(bossDefinition.m_Id);
            }
        }

        /// <summary>
        /// Sum over all bosses; an empty dictionary gives 0.
        /// </summary>
        public int GetBossSelectTotalCount()
        {
            int totalCount = 0;
            foreach (int count in m_BossSelectCounts.Values)
            {
                totalCount += count;
            }

            return totalCount;
        }

        /// <summary>
        /// Clears select counts only; victory and honorarium counts stay. Bosses with select
        /// prerequisites therefore read as locked again unless a test pref unlocks them, while
        /// victory-gated bosses are unaffected.
        /// </summary>
        public void ResetBossSelectCounts()
        {
            m_BossSelectCounts.Clear();
        }
        
        /// <summary>
        /// The first-run, forced-select and selectable checks all compare this count to zero to
        /// find bosses not yet played.
        /// </summary>
        public int GetBossSelectCount(string bossDefinitionId)
        {
            return m_BossSelectCounts.TryGetValue(bossDefinitionId);
        }

        public int GetBossVictoryTotalCount()
        {
            int totalCount = 0;
            foreach (int count in m_BossVictoryCounts.Values)
            {
                totalCount += count;
            }

            return totalCount;
        }

        public int GetBossVictoryCount(string bossDefinitionId)
        {
            return m_BossVictoryCounts.TryGetValue(bossDefinitionId);
        }

        public int GetBossAcademicsHonorariumCount(string bossDefinitionId)
        {
            return m_BossAcademicsHonorariumCounts.TryGetValue(bossDefinitionId);
        }

        /// <summary>
        /// A limit of zero or below means no limit. A boss stays visible while its count is at or
        /// under the limit, so with a select limit of 2 it shows at 0, 1 and 2 selects and hides at
        /// 3. Both limits must pass for the boss to be visible.
        /// </summary>
        public bool GetIsBossDefinitionVisible(BossDefinition bossDefinition)
        {
            bool isVisible = true;

            if (bossDefinition.m_SelectLimit > 0)
            {
                isVisible &= GetBossSelectCount(bossDefinition.m_Id) <= bossDefinition.m_SelectLimit;
            }

            if (bossDefinition.m_VictoryLimit > 0)
            {
                isVisible &= GetBossVictoryCount(bossDefinition.m_Id) <= bossDefinition.m_VictoryLimit;
            }

            return isVisible;
        }

        /// <summary>
        /// Null is never unlocked. Either the all-unlocks or the boss-unlocks pref unlocks every
        /// boss. Otherwise every prerequisite boss must have been selected at least once and every
        /// victory prerequisite won at least once, so a boss with empty prerequisite lists is
        /// always unlocked.
        /// </summary>
        public bool GetIsBossDefinitionUnlocked(BossDefinition bossDefinition)
        {
            bool isUnlocked = false;
            
            if (bossDefinition != null)
            {
                isUnlocked = true;
                
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS)
                    || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_BOSS_UNLOCKS))
                {
                    return isUnlocked;
                }

                foreach (string prerequisiteBossSelectId in bossDefinition.PrerequisiteBossSelectIds)
                {
                    isUnlocked &= GetBossSelectCount(prerequisiteBossSelectId) > 0;
                }

                foreach (string prerequisiteBossVictoryId in bossDefinition.PrerequisiteBossVictoryIds)
                {
                    isUnlocked &= GetBossVictoryCount(prerequisiteBossVictoryId) > 0;
                }
            }

            return isUnlocked;
        }

        /// <summary>
        /// Returns the first boss in the given list that is unlocked and never selected, or null,
        /// so the list's order decides which boss is forced.
        /// </summary>
        public BossDefinition GetForceSelectBossDefinition(IReadOnlyList<BossDefinition> bossDefinitions)
        {
            BossDefinition forceSelectBossDefinition = null;

            foreach (BossDefinition bossDefinition in bossDefinitions)
            {
                if (GetIsBossDefinitionUnlocked(bossDefinition) && GetBossSelectCount(bossDefinition.m_Id) == 0)
                {
                    forceSelectBossDefinition = bossDefinition;
                    break;
                }
            }

            return forceSelectBossDefinition;
        }

        /// <summary>
        /// While any unlocked boss remains unselected, only those bosses are selectable, which
        /// makes each new boss be played once. After all unlocked bosses have been selected, any
        /// unlocked boss is selectable. Example: A selected twice and B unlocked but never selected
        /// means only B is selectable. The test prefs make any id selectable, but only once a
        /// non-null boss is found in the library.
        /// </summary>
        public bool GetIsBossDefinitionSelectable(string bossDefinitionId)
        {
            bool isSelectable = false;
            
            List<string> unlockedBossDefinitionIds = new List<string>();
            List<string> unlockedNotSelectedBossDefinitionIds = new List<string>();

            int numBossDefinitions = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int bossIndex = 0; bossIndex < numBossDefinitions; bossIndex++)
            {
                BossDefinition bossDefinition = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElementAtIndex(bossIndex);
                if (bossDefinition != null)
                {
                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS)
                        || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_BOSS_UNLOCKS))
                    {
                        isSelectable = true;
                        return isSelectable;
                    }
                    else if (GetIsBossDefinitionUnlocked(bossDefinition))
                    {
                        unlockedBossDefinitionIds.Add(bossDefinition.m_Id);
                        if (GetBossSelectCount(bossDefinition.m_Id) == 0)
                        {
                            unlockedNotSelectedBossDefinitionIds.Add(bossDefinition.m_Id);
                        }
                    }
                }
            }

            if (unlockedNotSelectedBossDefinitionIds.Count > 0)
            {
                isSelectable = unlockedNotSelectedBossDefinitionIds.Contains(bossDefinitionId);
            }
            else
            {
                isSelectable = unlockedBossDefinitionIds.Contains(bossDefinitionId);
            }

            return isSelectable;
        }

        /// <summary>
        /// Records the end of a run. A victory against a known boss raises its victory count even
        /// when the streak is not counted, while the streak and the run victory record change only
        /// when shouldCountRunStreak is set. Seeds are cleared, when asked, before the score is
        /// applied.
        /// </summary>
        public void ApplyRunEnd(BossDefinition bossDefinition, ScoreInstance gameScore, IReadOnlyList<string> partyActorDataIds, bool shouldCountRunStreak, bool shouldClearSeedInstances)
        {
            bool isVictory = gameScore.GetIsVictory();
            string bossDefinitionId = null;
            if (bossDefinition != null)
            {
                bossDefinitionId = bossDefinition.m_Id;
            }

            // Track victories for blurbs
            if (!string.IsNullOrEmpty(bossDefinitionId))
            {
                if (isVictory)
                {
                    m_BossVictoryCounts.Increment(bossDefinitionId);
                }
            }

            if (shouldCountRunStreak)
            {
                IncrementRunEndStreak(isVictory);
                
                // victory specific post run end stuff
                if (isVictory)
                {
                    AddRunVictory(bossDefinitionId, partyActorDataIds);
                }
            } 

            if (shouldClearSeedInstances)
            {
                ClearSeedInstances();
            }

            ApplyScore(gameScore, bossDefinition);
        }

        /// <summary>
        /// Everything here depends on ScoreRules naming a points value type; without one, the
        /// honorarium count, the points and the hope total all stay unchanged. The honorarium count
        /// rises once per call whose base honorarium score is positive, and the full total score is
        /// added both to the points value and to the hope total.
        /// </summary>
        public void ApplyScore(ScoreInstance scoreInstance, BossDefinition bossDefinition)
        {
            if (RulesManager.GetRules<ScoreRules>().m_PointsProfileValueType != null)
            {
                if (bossDefinition != null && scoreInstance.GetBaseScore(ScoreType.ACADEMICS_HONORARIUM) > 0)
                {
                    m_BossAcademicsHonorariumCounts.Increment(bossDefinition.m_Id);
                }

                int pointsScore = scoreInstance.GetTotalScore();
                ProfileValues.ChangeValue(RulesManager.GetRules<ScoreRules>().m_PointsProfileValueType, pointsScore);

                IncrementHopeCollected(pointsScore);
            }
        }

        #endregion

        #region Player Name/Identifying Traits

        /// <summary>
        /// Player chosen name for their save profile.
        /// </summary>
        public void ChangeName(string name)
        {
            m_Name = name;
        }
        public string GetName()
        {
            return m_Name;
        }

        #endregion // Player Name/Identifying Traits
        
        #region Cinematics
        
        /// <summary>
        /// The intro and outro flags are one-way: once set, nothing in this class clears them.
        /// </summary>
        public bool ViewedIntroCinematic => m_ViewedIntroCinematic;
        public void OnIntroCinematicViewed()
        {
            m_ViewedIntroCinematic = true;
        }
        
        public bool ViewedOutroCinematic => m_ViewedOutroCinematic;
        public void OnOutroCinematicViewed()
        {
            m_ViewedOutroCinematic = true;
        }

        #endregion // Cinematics

        #region Cosmetics

        #region Actor Paths

        /// <summary>
        /// Each view list works as a set: AddIfDoesntContain keeps each id once, and the Viewed
        /// methods report membership.
        /// </summary>
        public void ViewActorPath(string pathId)
        {
            m_ViewedActorPaths.AddIfDoesntContain(pathId);
        }

        public bool ViewedActorPath(string pathId)
        {
            return m_ViewedActorPaths.Contains(pathId);
        }

        #endregion

        #region Weapon Kits

        public void ViewWeaponKit(string kitId)
        {
            m_ViewedWeaponKits.AddIfDoesntContain(kitId);
        }

        public bool ViewedWeaponKit(string kitId)
        {
            return m_ViewedWeaponKits.Contains(kitId);
        }

        #endregion

        #region Hero Palettes

        public void ViewHeroPalette(string paletteId)
        {
            m_ViewedHeroPalettes.AddIfDoesntContain(paletteId);
        }

        public bool ViewedHeroPalette(string paletteId)
        {
            return m_ViewedHeroPalettes.Contains(paletteId);
        }

        #endregion

        #endregion

        #region Seeds

        /// <summary>
        /// Returns the seed instance with the given id, creating and storing one on the first
        /// request, so repeated calls with one id share a single instance. The lookup is a linear
        /// scan.
        /// </summary>
        public ProfileSeedInstance GetProfileSeedInstance(string id)
        {
            ProfileSeedInstance profileSeedInstance = null;

            foreach (ProfileSeedInstance existingProfileSeedInstance in m_ProfileSeedInstances)
            {
                if (existingProfileSeedInstance.m_Id == id)
                {
                    profileSeedInstance = existingProfileSeedInstance;
                    break;
                }
            }

            if (profileSeedInstance == null)
            {
                profileSeedInstance = new ProfileSeedInstance(id);
                m_ProfileSeedInstances.Add(profileSeedInstance);
            }

            return profileSeedInstance;
        }

        /// <summary>
        /// Entries without a generation seed are dropped first; each remaining entry then has its
        /// generation seed cleared, so the list keeps only ids that had a seed when this was
        /// called.
        /// </summary>
        public void ClearSeedInstances()
        {
            m_ProfileSeedInstances.RemoveAll((ProfileSeedInstance profileSeedInstance) => !profileSeedInstance.GetHasGenerationSeed());

            foreach (ProfileSeedInstance profileSeedInstance in m_ProfileSeedInstances)
            {
                profileSeedInstance.ClearGenerationSeed();
            }
        }

        #endregion

        #region Stage Coach

        /// <summary>
        /// Filters the skin library with each skin's own GetIsUnlocked check, so the result changes
        /// as unlocks are added.
        /// </summary>
        public IReadOnlyList<StageCoachSkinDefinition> GetUnlockedStageCoachSkins()
        {
            bool StageCoachSkinUnlockedPredicate(StageCoachSkinDefinition stageCoachSkinDefinition)
            {
                return stageCoachSkinDefinition.GetIsUnlocked();
            }
            
            return SingletonMonoBehaviour<Library<string, StageCoachSkinDefinition>>.Instance.GetLibraryElements(StageCoachSkinUnlockedPredicate);
        }

        /// <summary>
        /// Moves offset steps from the current skin through the unlocked skins, wrapping at both
        /// ends, and remembers the result as the last skin. A current skin that is null or not in
        /// the list starts from index 0. With no unlocked skins, both the result and the stored
        /// skin become null.
        /// </summary>
        [CanBeNull]
        public StageCoachSkinDefinition SelectStageCoachSkin(StageCoachSkinDefinition currentStageCoachSkin, int offset)
        {
            StageCoachSkinDefinition selectStageCoachSkin = null;
            IReadOnlyList<StageCoachSkinDefinition> unlockedStageCoachSkins = GetUnlockedStageCoachSkins();
            int numUnlockedStageCoachSkins = unlockedStageCoachSkins.Count;
            int currentStageCoachSkinIndex = 0;
            if (currentStageCoachSkin != null)
            {
                for (int stageCoachSkinIndex = 0; stageCoachSkinIndex < numUnlockedStageCoachSkins; stageCoachSkinIndex++)
                {
                    if (currentStageCoachSkin == unlockedStageCoachSkins[stageCoachSkinIndex])
                    {
                        currentStageCoachSkinIndex = stageCoachSkinIndex;
                        break;
                    }
                }
            }
            
            int selectStageCoachSkinIndex = -1;
            if (numUnlockedStageCoachSkins > 0)
            {
                // The second modulo turns a negative remainder into a valid index. Example with 4
                // skins, current index 1 and offset -3: -2 % 4 is -2, plus 4 is 2, and 2 % 4 gives
                // index 2.
                selectStageCoachSkinIndex = ((currentStageCoachSkinIndex + offset) % numUnlockedStageCoachSkins + numUnlockedStageCoachSkins) % numUnlockedStageCoachSkins;
            }

            if (selectStageCoachSkinIndex >= 0 && selectStageCoachSkinIndex < unlockedStageCoachSkins.Count)
            {
                selectStageCoachSkin = unlockedStageCoachSkins[selectStageCoachSkinIndex];
            }
            
            m_LastStageCoachSkin = selectStageCoachSkin;

            return selectStageCoachSkin;
        }

        #endregion


        /// <summary>
        /// Replaces the guid only; no other state changes.
        /// </summary>
        public void OverwriteGuid(uint profileGuid)
        {
            m_ProfileGuid = profileGuid;
        }

        #region Progress

        public bool GetDoesCalculatedGroupValuesExist(string progressGroupId)
        {
            return GetCalculatedGroupValues(progressGroupId) != null;
        }

        /// <summary>
        /// Linear search by group id; null when that group has not been created yet.
        /// </summary>
        public ProfileCalculatedGroupValues GetCalculatedGroupValues(string progressGroupId)
        {
            ProfileCalculatedGroupValues progressProgressGroupInstance = null;
            
            foreach (ProfileCalculatedGroupValues currentProgressProgressGroupInstance in m_ProfileCalculatedGroupValues)
            {
                if (currentProgressProgressGroupInstance.m_ProgressGroupId == progressGroupId)
                {
                    progressProgressGroupInstance = currentProgressProgressGroupInstance;
                    break;
                }
            }

            return progressProgressGroupInstance;
        }

        /// <summary>
        /// Returns the group for the id, creating and storing an empty one when absent, so callers
        /// can add to it without a null check.
        /// </summary>
        public ProfileCalculatedGroupValues GuaranteeCalculatedGroupValues(string progressGroupId)
        {
            ProfileCalculatedGroupValues progressProgressGroupInstance = GetCalculatedGroupValues(progressGroupId);
            
            if (progressProgressGroupInstance == null)
            {
                progressProgressGroupInstance = new ProfileCalculatedGroupValues(progressGroupId);
                m_ProfileCalculatedGroupValues.Add(progressProgressGroupInstance);
            }

            return progressProgressGroupInstance;
        }

        /// <summary>
        /// True once any group reports a current value above zero.
        /// </summary>
        public bool GetHasCalculatedGroupValueProgress()
        {
            bool hasProgress = false;
            foreach (ProfileCalculatedGroupValues progressProgressGroupInstance in m_ProfileCalculatedGroupValues)
            {
                if (progressProgressGroupInstance.CurrentValue > 0)
                {
                    hasProgress = true;
                    break;
                }
            }

            return hasProgress;
        }

        /// <summary>
        /// Used when an unlock happens during play, so the group's current count rises without
        /// waiting for OnSetToCurrent to rebuild it.
        /// </summary>
        private void AddCalculatedProgressGroupCurrentValue(string progressGroupId, int addCurrentValue)
        {
            ProfileCalculatedGroupValues progressProgressGroupInstance = GuaranteeCalculatedGroupValues(progressGroupId);
            progressProgressGroupInstance.AddCurrentValue(addCurrentValue);
        }

        /// <summary>
        /// Sums current and total values over the groups the predicate accepts, or over all groups
        /// when it is null, and returns their ratio. Example: groups at 3 of 10 and 2 of 5 give 5 /
        /// 15, about 0.33. A current sum of zero returns 0. A total sum of zero logs an error,
        /// since totals are filled only by the Calculate methods that OnSetToCurrent runs.
        /// </summary>
        public float GetCalculatedGroupProgress(Predicate<string> progressGroupIdPredicate)
        {
            float progress = 0f;

            float totalCurrentValue = 0f;
            float totalTotalValue = 0f;
            
            foreach (ProfileCalculatedGroupValues progressProgressGroupInstance in m_ProfileCalculatedGroupValues)
            {
                bool isValid = true;
                if (progressGroupIdPredicate != null)
                {
                    isValid = progressGroupIdPredicate(progressProgressGroupInstance.m_ProgressGroupId);
                }

                if (isValid)
                {
                    totalCurrentValue += progressProgressGroupInstance.CurrentValue;
                    totalTotalValue += progressProgressGroupInstance.TotalValue;
                }
            }

            if (totalCurrentValue > 0f)
            {
                progress = totalCurrentValue / totalTotalValue;
            }

            if (totalTotalValue == 0f)
            {
                Debug.LogError("Profile: GetCalculatedGroupProgress is getting called without Calculation of group totals");
            }
            
            return progress;
        }

        #endregion
        
        #region Unlocks

        #region Unlock
        
        /// <summary>
        /// Checks the container directly, so unlike the string overload it ignores the all-unlocks
        /// test pref.
        /// </summary>
        public bool GetIsUnlocked(UnlockDefinition unlock)
        {
            return m_UnlockContainer.GetIsUnlocked(unlock.m_Id);
        }
        
        public bool GetIsUnlocked(string unlockId)
        {
            bool isUnlocked = false;
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS))
            {
                isUnlocked = true;
            }
            else
            {
                isUnlocked = m_UnlockContainer.GetIsUnlocked(unlockId);
            }

            return isUnlocked;
        }

        /// <summary>
        /// Passes no container id, so no progress group is bumped.
        /// </summary>
        public void AddUnlock(string unlockId)
        {
            AddUnlock(unlockId, null);
        }

        /// <summary>
        /// Records the unlock, then adds 1 to the progress group of whatever the container id
        /// names: an unlock table, a story choice, or both when both libraries hold that id.
        /// EventProfileUnlock fires on every call with true as its last argument, the flag
        /// TryUnlockTrackSpend sets only on the last of several new unlocks.
        /// </summary>
        public void AddUnlock(string unlockId, [CanBeNull] string unlockContainerId)
        {
            m_UnlockContainer.AddUnlock(unlockId);

            if (unlockContainerId != null)
            {
                UnlockTable unlockTable = SingletonMonoBehaviour<Library<string, UnlockTable>>.Instance.GetLibraryElement(unlockContainerId);
                if (unlockTable != null)
                {
                    AddCalculatedProgressGroupCurrentValue(unlockTable.ProgressGroupId, 1);
                }
                
                StoryChoiceDefinition storyChoiceDefinition = SingletonMonoBehaviour<Library<string, StoryChoiceDefinition>>.Instance.GetLibraryElement(unlockContainerId);
                if (storyChoiceDefinition != null)
                {
                    AddCalculatedProgressGroupCurrentValue(storyChoiceDefinition.ProgressGroupId, 1);
                }
            }

            EventProfileUnlock.Trigger(unlockId, unlockContainerId, true);
        }
        
        /// <summary>
        /// Only removes the id from the container; progress groups are not lowered and no event
        /// fires.
        /// </summary>
        public void RemoveUnlock(string unlockId)
        {
            m_UnlockContainer.RemoveUnlock(unlockId);
        }

        #endregion

        #region Unlock Track

        /// <summary>
        /// Looks at the next unlock on the track, given the value already spent in it. No next
        /// unlock, or an unknown track, gives false. An unlock with requirements needs only one of
        /// them unlocked, not all, and the string GetIsUnlocked is used, so the all-unlocks pref
        /// meets any requirement.
        /// </summary>
        public bool GetCanProgressOnUnlockTrack(string unlockTrackId)
        {
            bool canProgressOnUnlockTrack = false;

            UnlockTrackDefinition unlockTrackDefinition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockTrackId);
            if (unlockTrackDefinition != null)
            {
                ProfileValues unlockTrackProfileValues = m_UnlockContainer.GetProfileValuesForUnlockTrack(unlockTrackId);
                int nextUnlockIndex = unlockTrackDefinition.GetNextUnlockedIndex(unlockTrackProfileValues);
                if (nextUnlockIndex != -1)
                {
                    UnlockDefinition unlockDefinition = unlockTrackDefinition.Unlocks[nextUnlockIndex];

                    // no requirements or a requirement has been met
                    if (unlockDefinition.RequirementIds.Count > 0)
                    {
                        foreach (string requirementId in unlockDefinition.RequirementIds)
                        {
                            if (GetIsUnlocked(requirementId))
                            {
                                canProgressOnUnlockTrack = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        canProgressOnUnlockTrack = true;
                    }
                }
            }

            return canProgressOnUnlockTrack;
        }

        /// <summary>
        /// Returns null for a track id missing from the library instead of asking the container.
        /// </summary>
        public ProfileValues GetProfileValuesForUnlockTrack(string unlockTrackId)
        {
            if (SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockTrackId) != null)
            {
                return m_UnlockContainer.GetProfileValuesForUnlockTrack(unlockTrackId);
            }

            return null;
        }

        /// <summary>
        /// Gives how far spending has got toward the next locked unlock priced in this value type.
        /// Costs of that type for unlocked entries are summed, and the first locked one is the
        /// target. Example: costs 10, 20 and 30 with 25 spent, the first reported unlocked and the
        /// second not, give (25 - 10) / 20 = 0.75. Returns 0 when every such unlock is unlocked or
        /// the track is unknown.
        /// </summary>
        public float GetUnlockTrackSpentNextProgress(string unlockTrackId, ProfileValueType profileValueType)
        {
            float progress = 0f;
            UnlockTrackDefinition unlockTrackDefinition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockTrackId);
            if (unlockTrackDefinition != null)
            {
                ProfileValues unlockTrackProfileValues = m_UnlockContainer.GetProfileValuesForUnlockTrack(unlockTrackId);
                
                float profileValueCurrentValue = unlockTrackProfileValues.GetValue(profileValueType);
                float currentProfileValueCost = 0f;
                float nextProfileValueCost = 0f;

                foreach (UnlockDefinition unlockDefinition in unlockTrackDefinition.Unlocks)
                {
                    if (unlockDefinition.CostDefinition.HasProfileValueCost && unlockDefinition.CostDefinition.ProfileValueType == profileValueType)
                    {
                        if (unlockTrackDefinition.GetIsUnlocked(unlockDefinition.m_Id, unlockTrackProfileValues))
                        {
                            currentProfileValueCost += unlockDefinition.CostDefinition.GetProfileValueValue();
                        }
                        else
                        {
                            nextProfileValueCost = unlockDefinition.CostDefinition.GetProfileValueValue();
                            break;
                        }
                    }
                }

                if (nextProfileValueCost > 0f)
                {
                    progress = (profileValueCurrentValue - currentProfileValueCost) / nextProfileValueCost;
                }
            }

            return progress;
        }

        /// <summary>
        /// True only for a known track with at least one unlock; an id that names only an unlock
        /// table gives false.
        /// </summary>
        public bool UnlockCollectionHasUnlocks(string unlockCollectionId)
        {
            UnlockTrackDefinition unlockTrackDefinition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockCollectionId);
            return unlockTrackDefinition != null && unlockTrackDefinition.Unlocks.Count > 0;
        }

        /// <summary>
        /// Starts at 1, so an id that is neither a non-empty track nor a table reads as complete. A
        /// track gives its leading unlocked percent; if the id is also a table, the table's percent
        /// replaces it.
        /// </summary>
        public float GetUnlockCollectionProgress(string unlockCollectionId)
        {
            float progress = 1f;
            UnlockTrackDefinition unlockTrackDefinition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockCollectionId);
            if (unlockTrackDefinition != null && unlockTrackDefinition.Unlocks.Count > 0)
            {
                progress = GetUnlockTrackUnlockPercent(unlockTrackDefinition.m_Id);
            }

            UnlockTable unlockTable = SingletonMonoBehaviour<Library<string, UnlockTable>>.Instance.GetLibraryElement(unlockCollectionId);
            if (unlockTable != null)
            {
                progress = LibraryUnlockTables.GetUnlockPercent(unlockCollectionId);
            }

            return progress;
        }

        /// <summary>
        /// For every story choice that has an unlock, passes whether it is unlocked into the
        /// choice's progress group through AddValue.
        /// </summary>
        private void CaclulateStoryChoiceUnlockProgress()
        {
            int numStoryChoiceDefinitions = SingletonMonoBehaviour<Library<string, StoryChoiceDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int storyChoiceIndex = 0; storyChoiceIndex < numStoryChoiceDefinitions; storyChoiceIndex++)
            {
                StoryChoiceDefinition storyChoiceDefinition = SingletonMonoBehaviour<Library<string, StoryChoiceDefinition>>.Instance.GetLibraryElementAtIndex(storyChoiceIndex);
                if (storyChoiceDefinition != null && storyChoiceDefinition.GetHasUnlock())
                {
                    GuaranteeCalculatedGroupValues(storyChoiceDefinition.ProgressGroupId).AddValue(storyChoiceDefinition.GetIsUnlocked());
                }
            }
        }

        /// <summary>
        /// Adds each track's unlocked count and unlock total into its progress group, so tracks
        /// that share a group add up. The count is the last unlocked index plus one. Example: a
        /// track of 5 unlocks whose last unlocked index is 2 adds 3 to current and 5 to total.
        /// </summary>
        private void CalculateAllUnlockTrackProgress()
        {
            int numUnlockTrackDefinitions = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int unlockTrackIndex = 0; unlockTrackIndex < numUnlockTrackDefinitions; unlockTrackIndex++)
            {
                UnlockTrackDefinition unlockTrackDefinition =
                    SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElementAtIndex(unlockTrackIndex);
                if (unlockTrackDefinition != null)
                {
                    ProfileCalculatedGroupValues profileCalculatedGroupValues =
                        GuaranteeCalculatedGroupValues(unlockTrackDefinition.ProgressGroupId); 
                    
                    ProfileValues unlockTrackProfileValues = m_UnlockContainer.GetProfileValuesForUnlockTrack(unlockTrackDefinition.m_Id);
                    profileCalculatedGroupValues.AddCurrentValue(unlockTrackDefinition.GetLastUnlockedIndex(unlockTrackProfileValues) + 1);
                    profileCalculatedGroupValues.AddTotalValue(unlockTrackDefinition.Unlocks.Count);
                }
            }
        }

        /// <summary>
        /// Works as the track pass does, with the unlocked and total counts of each table taken
        /// from LibraryUnlockTables.
        /// </summary>
        private void CalculateAllUnlockTableProgress()
        {
            int numUnlockTableDefinitions = SingletonMonoBehaviour<Library<string, UnlockTable>>.Instance.GetNumberOfLibraryElements();
            for (int unlockTableIndex = 0; unlockTableIndex < numUnlockTableDefinitions; unlockTableIndex++)
            {
                UnlockTable unlockTableDefinition =
                    SingletonMonoBehaviour<Library<string, UnlockTable>>.Instance.GetLibraryElementAtIndex(unlockTableIndex);
                if (unlockTableDefinition != null)
                {
                    ProfileCalculatedGroupValues profileCalculatedGroupValues =
                        GuaranteeCalculatedGroupValues(unlockTableDefinition.ProgressGroupId); 
                    
                    profileCalculatedGroupValues.AddCurrentValue(LibraryUnlockTables.GetUnlockedCount(unlockTableDefinition.m_Id));
                    profileCalculatedGroupValues.AddTotalValue(LibraryUnlockTables.GetTotalCount(unlockTableDefinition.m_Id));
                }
            }
        }
        
        /// <summary>
        /// Counts unlocks from the start of the track and stops at the first locked one, so an
        /// unlocked entry after a gap is not counted. Example: 4 unlocks of which the first two are
        /// unlocked give 0.5. An unknown track gives 0.
        /// </summary>
        public float GetUnlockTrackUnlockPercent(string unlockTrackId)
        {
            float progress = 0f;
            UnlockTrackDefinition unlockTrackDefinition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockTrackId);
            if (unlockTrackDefinition != null)
            {
                int unlockedUnlockTrackCount = 0;
                ProfileValues unlockTrackProfileValues = m_UnlockContainer.GetProfileValuesForUnlockTrack(unlockTrackId);
                foreach (UnlockDefinition unlockDefinition in unlockTrackDefinition.Unlocks)
                {
                    if (!unlockTrackDefinition.GetIsUnlocked(unlockDefinition.m_Id, unlockTrackProfileValues))
                    {
                        break;
                    }

                    unlockedUnlockTrackCount++;
                }

                if (unlockedUnlockTrackCount > 0)
                {
                    progress = (float)unlockedUnlockTrackCount / unlockTrackDefinition.Unlocks.Count;
                }
            }

            return progress;
        }

        /// <summary>
        /// Moves up to spendValue of one value type from the main values into the track. When the
        /// profile holds some of that value and the track still has cost left, the spend is capped
        /// at that remaining cost. Example: unlocks costing 100 in total with 70 already spent turn
        /// a request of 50 into 30.
        /// </summary>
        public bool TryUnlockTrackSpend(string unlockTrackId, ProfileValueType profileValueType, float spendValue)
        {
            bool successfulTransfer = false;
            UnlockTrackDefinition unlockTrackDefinition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockTrackId);
            if (unlockTrackDefinition != null)
            {
                float profileValueValue = m_ProfileValues.GetValue(profileValueType);
                float profileValueCostOfAllUnlocks = unlockTrackDefinition.GetTotalCostValue(profileValueType);

                ProfileValues unlockTrackProfileValues = m_UnlockContainer.GetProfileValuesForUnlockTrack(unlockTrackId);
                float spentProfileValueValueInTrack = unlockTrackProfileValues.GetValue(profileValueType);

                float costOfRemainingUnlocks = profileValueCostOfAllUnlocks - spentProfileValueValueInTrack;
                // Without the cap, a spend could push more into the track than its unlocks cost,
                // and PostCreate would move that excess back on the next load.
                if (profileValueValue > 0f && costOfRemainingUnlocks > 0f)
                {
                    spendValue = Mathf.Min(spendValue, costOfRemainingUnlocks);
                }

                // The last unlocked index is read before and after the transfer, and the
                // difference is how many unlocks the spend crossed. Example: index 1 before and 3
                // after gives 2 new unlocks, with events for indexes 2 and 3, and only the event
                // for 3 has its last flag set. The progress group rises by the same count.
                int lastUnlockedIndexBeforeTransfer = unlockTrackDefinition.GetLastUnlockedIndex(unlockTrackProfileValues);
                successfulTransfer = m_ProfileValues.TryTransferValue(profileValueType, spendValue, unlockTrackProfileValues);
                if (successfulTransfer)
                {
                    int numNewUnlocks = unlockTrackDefinition.GetLastUnlockedIndex(unlockTrackProfileValues) - lastUnlockedIndexBeforeTransfer;
                    if (numNewUnlocks > 0)
                    {
                        AddCalculatedProgressGroupCurrentValue(unlockTrackDefinition.ProgressGroupId, numNewUnlocks);
                        for (int newTrackUnlockCounter = 0; newTrackUnlockCounter < numNewUnlocks; newTrackUnlockCounter++)
                        {
                            bool isLastNewTrackUnlock = newTrackUnlockCounter == numNewUnlocks - 1;
                            int newTrackUnlockIndex = lastUnlockedIndexBeforeTransfer + 1 + newTrackUnlockCounter;
                            EventProfileUnlock.Trigger(unlockTrackDefinition.Unlocks[newTrackUnlockIndex].m_Id, unlockTrackDefinition.m_Id, isLastNewTrackUnlock);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError($"Profile: Invalid unlock track id [{unlockTrackId}] spend");
            }

            return successfulTransfer;
        }

        /// <summary>
        /// Applies the same cap as TryUnlockTrackSpend before checking the balance, so a request
        /// larger than what the track still needs is judged by the capped amount. An unknown track
        /// is never affordable.
        /// </summary>
        public bool CanAffordUnlockTrack(string unlockTrackId, ProfileValueType profileValueType, float spendValue)
        {
            UnlockTrackDefinition unlockTrackDefinition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockTrackId);
            if (unlockTrackDefinition != null)
            {
                float profileValueValue = m_ProfileValues.GetValue(profileValueType);
                float profileValueCostOfAllUnlocks = unlockTrackDefinition.GetTotalCostValue(profileValueType);

                float spentProfileValueValueInTrack = m_UnlockContainer.GetProfileValuesForUnlockTrack(unlockTrackId).GetValue(profileValueType);

                float costOfRemainingUnlocks = profileValueCostOfAllUnlocks - spentProfileValueValueInTrack;
                if (profileValueValue > 0f && costOfRemainingUnlocks > 0f)
                {
                    spendValue = Mathf.Min(spendValue, costOfRemainingUnlocks);
                }

                return m_ProfileValues.GetHasEnoughValue(profileValueType, spendValue);
            }

            return false;
        }

        #endregion

        #region Unlock Table

        /// <summary>
        /// The table's price depends on how much of it is already unlocked, so it can change after
        /// each roll; null for an unknown table.
        /// </summary>
        public CostDefinition GetUnlockTableCost(string unlockTableId)
        {
            CostDefinition unlockTableCurrentCost = null;
            UnlockTable unlockTable = SingletonMonoBehaviour<Library<string, UnlockTable>>.Instance.GetLibraryElement(unlockTableId);
            if (unlockTable != null)
            {
                float percentUnlocked = LibraryUnlockTables.GetUnlockPercent(unlockTableId);
                unlockTableCurrentCost = unlockTable.GetCostForUnlockPercent(percentUnlocked);
            }

            return unlockTableCurrentCost;
        }

        /// <summary>
        /// A table with no cost is always affordable; a cost is checked at a multiplier of 1.
        /// </summary>
        public bool CanAffordUnlockTableRoll(string unlockTableId, SourceType sourceType)
        {
            bool canAfford = true;
            
            CostDefinition unlockTableCost = GetUnlockTableCost(unlockTableId);
            if (unlockTableCost != null)
            {
                canAfford = CostCalculation.CanAffordCost(unlockTableCost, 1f);
            }
            
            return canAfford;
        }
        
        /// <summary>
        /// Spends the table's current cost at a multiplier of 1, charged to the given source; a
        /// table with no cost counts as paid.
        /// </summary>
        public bool AttemptUnlockTableRoll(string unlockTableId, SourceType sourceType)
        {
            bool spentCost = true;

            CostDefinition unlockTableCost = GetUnlockTableCost(unlockTableId);
            if (unlockTableCost != null)
            {
                spentCost = CostCalculation.AttemptSpendCost(unlockTableCost, 1f, sourceType);
            }

            return spentCost;
        }

        /// <summary>
        /// Args: unlockTableId - ID that matches a UnlockTable library entry
        /// Returns: whether any unlock could still be rolled from the UnlockTable.
        /// </summary>
        public bool HasPossibleUnlockTableRoll(string unlockTableId)
        {
            // Gathers every unlock the table could still give into a set and reports whether that
            // set is non-empty.
            HashSet<string> possibleUnlockDefinitions = new HashSet<string>();
            LibraryUnlockTables.CollectAllPossibleUnlockDefinitions(unlockTableId, true, possibleUnlockDefinitions); 
            return !possibleUnlockDefinitions.IsEmpty();
        }
        
        /// <summary>
        /// Args: unlockTableId - ID that matches a UnlockTable library entry
        /// Returns: linked unlockIds - Unlock IDs connected to the UnlockTable that was parsed.
        /// </summary>
        public IReadOnlyList<string> TryUnlockTableRoll(string unlockTableId, SourceType sourceType, bool ignoreCost = false)
        {
            // Returns null when nothing can be rolled, when the roll fails, or when payment fails;
            // after a failed payment the rolled ids are discarded rather than added. On success
            // each id is added with the table as its container, which bumps the table's progress
            // group, and the list of those ids is returned.
            List<string> linkedUnlockIds = null;
            
            bool hasPossibleRoll = HasPossibleUnlockTableRoll(unlockTableId);

            List<string> unlockedUnlockIds = new List<string>();
            bool hasRolled = hasPossibleRoll && LibraryUnlockTables.RollUnlockDefinition(unlockTableId, RandomIdentifier.PROFILE, unlockedUnlockIds);

            bool wasSpentSuccessfully = true;
            if (!ignoreCost && hasRolled)
            {
                // The cost is attempted only after a roll has succeeded.
                wasSpentSuccessfully = AttemptUnlockTableRoll(unlockTableId, sourceType);
            }

            if (wasSpentSuccessfully && hasPossibleRoll)
            {
                if (hasRolled)
                {
                    foreach (string unlockedUnlockId in unlockedUnlockIds)
                    {
                        AddUnlock(unlockedUnlockId, unlockTableId);
                    }

                    linkedUnlockIds = unlockedUnlockIds;
                }
            }

            return linkedUnlockIds;
        }

        #endregion

        #region All Unlock Track

        /// <summary>
        /// A group id counts when any unlock track or any unlock table uses it.
        /// </summary>
        private bool GetIsProgressGroupIdFromUnlockCollection(string progressGroupId)
        {
            bool isFromUnlockCollection = false;
            isFromUnlockCollection |= LibraryUnlockTrack.LibraryUnlockTrackInstance.AllProgressGroupIds.Contains(progressGroupId);
            isFromUnlockCollection |= LibraryUnlockTables.LibraryUnlockTablesInstance.AllProgressGroupIds.Contains(progressGroupId);
            
            return isFromUnlockCollection;
        }
        
        public float GetAllUnlockCollectionProgress()
        {
            return GetCalculatedGroupProgress(GetIsProgressGroupIdFromUnlockCollection);
        }

        /// <summary>
        /// Complete means the combined ratio over all track and table groups equals 1 by
        /// MathUtils.IsEqual; the next method only needs it above zero.
        /// </summary>
        public bool GetHasCompletedAllUnlockCollectionProgress()
        {
            float progress = GetAllUnlockCollectionProgress();
            return MathUtils.IsEqual(progress, 1f);
        }

        public bool GetHasCompletedAnyUnlockCollectionProgress()
        {
            return MathUtils.IsAboveZero(GetAllUnlockCollectionProgress());
        }

        #endregion

        #region Candles

        public bool CanAffordCandleCost(int cost)
        {
            // Candles are checked against the main profile values only, never a track's values.
            return m_ProfileValues.GetHasEnoughValue(ProfileValueType.CANDLES, cost);
        }

        /// <summary>
        /// Deducts only after the balance check passes, so a failed spend leaves the candle count
        /// unchanged.
        /// </summary>
        public bool TryToSpendCandle(int cost)
        {
            bool success = false;
            
            if (m_ProfileValues.GetHasEnoughValue(ProfileValueType.CANDLES, cost))
            {
                m_ProfileValues.ChangeValue(ProfileValueType.CANDLES, -cost);
                success = true;
            }

            return success;
        }

        #endregion

        #region Quest

        /// <summary>
        /// Quest calls pass straight through to m_QuestTracker; the prefs code passes this
        /// profile's own m_UnlockContainer when marking quests.
        /// </summary>
        public void AddQuestComplete(QuestDefinition questDefinition, IUnlockContainer unlockContainer)
        {
            m_QuestTracker.AddQuestComplete(questDefinition, unlockContainer);
        }

        public void AddQuestStepComplete(QuestStepDefinition questStepDefinition, QuestDefinition questDefinition)
        {
            m_QuestTracker.AddQuestStepComplete(questStepDefinition, questDefinition);
        }

        public bool GetIsQuestComplete(QuestDefinition questDefinition)
        {
            return m_QuestTracker.GetIsQuestComplete(questDefinition);
        }

        public bool GetIsQuestStepComplete(QuestStepDefinition questStepDefinition)
        {
            return m_QuestTracker.GetIsQuestStepComplete(questStepDefinition);
        }
        
        #endregion

        #region Memories
        
        /// <summary>
        /// Buys a memory with a profile value, scaling its cost by the current run's buy-cost
        /// multiplier for "memory", so it needs RunBhv.Instance to have a run manager. Nothing is
        /// spent when the balance is short, and an item without a profile value cost logs an error
        /// and fails.
        /// </summary>
        public bool TryToBuyMemory(IReadOnlyItemInstance item)
        {
            bool success = false;
            
            if (item.BuyCostDefinition.HasProfileValueCost)
            {
                var profileValueType = item.BuyCostDefinition.ProfileValueType;

                float costOfBuyMultiplier = RunBhv.Instance.RunManager.GetStatValue(RunStatType.STORE_COST_BUY_MULTIPLIER, "memory");
                float costValue = item.BuyCostDefinition.GetProfileValueValue(costOfBuyMultiplier);
                
                if (m_ProfileValues.GetHasEnoughValue(profileValueType, costValue))
                {
                    m_ProfileValues.ChangeValue(profileValueType, -costValue);
                    success = true;
                }
            }
            else
            {
                Debug.LogError($"Profile: Invalid memory [{item}] has no profile value cost");
            }

            return success;
        }

        #endregion
        
        /// <summary>
        /// Rebuilds the calculated group values, which are not saved with the profile; call it
        /// before reading group or collection progress. The three passes add into shared groups, so
        /// a group fed by several sources holds their combined counts.
        /// </summary>
        public void OnSetToCurrent()
        {
            CalculateAllUnlockTrackProgress();
            CalculateAllUnlockTableProgress();
            CaclulateStoryChoiceUnlockProgress();
        }

        #endregion
        
        /// <summary>
        /// Moves the whole current amount of one value type into the prestige values;
        /// TryTransferValue reports whether it succeeded.
        /// </summary>
        public bool TryPrestigeTransfer(ProfileValueType profileValueType)
        {
            float profileValueValue = m_ProfileValues.GetValue(profileValueType);
            return m_ProfileValues.TryTransferValue(profileValueType, profileValueValue, m_PrestigeProfileValues);
        }

        /// <summary>
        /// Hope only grows, through ApplyScore and the test pref in PostCreate; nothing here spends
        /// it.
        /// </summary>
        public void IncrementHopeCollected(int amount)
        {
            m_HopeCollected += amount;
        }

        public int GetHopeCollected()
        {
            return m_HopeCollected;
        }

        /// <summary>
        /// Abandoning needs some collected hope and some unlock collection progress, and that
        /// progress needs OnSetToCurrent to have filled the group totals.
        /// </summary>
        public bool GetCanAbandon()
        {
            return GetHopeCollected() > 0 && GetHasCompletedAnyUnlockCollectionProgress();
        }

        /// <summary>
        /// The streak has one kind at a time, so asking for the other kind gives 0. Example: after
        /// three victories, GetRunEndStreak(true) is 3 and GetRunEndStreak(false) is 0.
        /// </summary>
        public int GetRunEndStreak(bool isVictory)
        {
            int runEndStreakAmount = 0;

            if (m_RunEndStreakIsVictory == isVictory)
            {
                runEndStreakAmount = m_RunEndStreakAmount;
            }

            return runEndStreakAmount;
        }

        /// <summary>
        /// A result of the same kind extends the streak; the other kind restarts it at
        /// incrementAmount. Example: three victories and then a defeat leave a defeat streak of 1.
        /// A fresh profile starts as a defeat streak of 0.
        /// </summary>
        private void IncrementRunEndStreak(bool isVictory, int incrementAmount = 1)
        {
            if (m_RunEndStreakIsVictory == isVictory)
            {
                m_RunEndStreakAmount += incrementAmount;
            }
            else
            {
                m_RunEndStreakIsVictory = isVictory;
                m_RunEndStreakAmount = incrementAmount;
            }
        }
        
        // Achievement Records & Progress
        public void AddRunVictory(string runBossDefId, IReadOnlyList<string> partyActorDataIds)
        {
            // A null or empty boss id is refused with a warning, so every stored record names a
            // boss.
            if (string.IsNullOrEmpty(runBossDefId))
            {
                Debug.LogWarning("AddRunVictory() can't add a run end with no run boss.");
                return;
            }
            
            // One record is added per call, so repeated wins over one boss with one party add
            // repeated entries; GetRunVictoriesWithParty removes the duplicate boss ids when read.
            var completedRunEntry = new RunVictoryEntry(runBossDefId, new(partyActorDataIds));
            m_RunVictoryEntries.Add(completedRunEntry);
        }

        /// <summary>
        /// Returns the profile-wide death count for the tag, or 0 when the tag has no entry.
        /// </summary>
        public int GetActorTagDeathCount(string tag)
        {
            var actorStatIndex = m_ActorDeaths.FindIndex(entry => entry.m_tag == tag);
            if (actorStatIndex < 0)
                return 0;
            else
                return m_ActorDeaths[actorStatIndex].m_profileCount;
        }
        
        /// <summary>
        /// Creates an entry on a tag's first death, then raises it through
        /// ActorDeathCountEntry.Increment.
        /// </summary>
        public void IncrementActorTagDeathCount(string tag)
        {
            var actorStatIndex = m_ActorDeaths.FindIndex(entry => entry.m_tag == tag);
            if (actorStatIndex < 0)
            {
                m_ActorDeaths.Add(new ActorDeathCountEntry(tag));
                actorStatIndex = m_ActorDeaths.Count - 1;
            }
            
            m_ActorDeaths[actorStatIndex].Increment();
        }

        /// <summary>
        /// Resets only the per-run counts; the profile-wide counts are kept.
        /// </summary>
        public void ClearRunActorTagDeathCounts()
        {
            foreach (var actorDeath in m_ActorDeaths)
            {
                actorDeath.m_runCount = 0;
            }
        }

        /// <summary>
        /// Visited inns and wiped-to bosses are kept free of duplicates.
        /// </summary>
        public void SetInnVisited(string id)
        {
            if (!m_VisitedInns.Contains(id))
                m_VisitedInns.Add(id);
        }

        public void SetPartyWipedToRunBoss(string bossDefId)
        {
            if (!m_PartyWipedRunBosses.Contains(bossDefId))
                m_PartyWipedRunBosses.Add(bossDefId);
        }
            
        /// <summary>
        /// Returns the bosses beaten by any recorded party that included every given actor, each
        /// boss once. Example: records of bossA with x, y, z, bossB with x, and bossA with x, y,
        /// queried with x and y, find bossA twice and return it once.
        /// </summary>
        public List<string> GetRunVictoriesWithParty(IReadOnlyList<string> partyActorDataIds)
        {
            List<string> runBossDefinitionIds = new();

            foreach (var victoryRecord in m_RunVictoryEntries)
            {
                if (victoryRecord.m_partyActorDataIds.ContainsAll(partyActorDataIds))
                {
                    runBossDefinitionIds.Add(victoryRecord.m_bossDefId);
                }
            }

            runBossDefinitionIds.RemoveAllDuplicates();
            
            return runBossDefinitionIds;
        }

        /// <summary>
        /// Walks backward so RemoveAt does not shift entries not yet visited; every record whose
        /// party contains the actor is dropped.
        /// </summary>
        public void RemoveRunVictoriesWithHero(string actorDataId)
        {
            for (int i = m_RunVictoryEntries.Count - 1; i >= 0; i--)
            {
                if (m_RunVictoryEntries[i].m_partyActorDataIds.Contains(actorDataId))
                {
                    m_RunVictoryEntries.RemoveAt(i);
                }
            }
        }

        #region Dev Res Panel

        public uint ProfileGuid => m_ProfileGuid;
        public UnlockContainer UnlockContainer => m_UnlockContainer;
        /// <summary>
        /// The same object ApplyScore adds points through and that spending draws from.
        /// </summary>
        public ProfileValues ProfileValues => m_ProfileValues;

        public ProfileValues PrestigeProfileValues => m_PrestigeProfileValues;

        public StageCoachSkinDefinition LastStageCoachSkin => m_LastStageCoachSkin;

        #endregion

        public double m_TotalDistanceDriven;

        /// <summary>
        /// Each entry keeps a per-run count and a profile-wide count for one tag;
        /// ClearRunActorTagDeathCounts resets only the per-run one.
        /// </summary>
        public List<ActorDeathCountEntry> m_ActorDeaths;
        
        public List<string> m_VisitedInns;
        
        public List<string> m_PartyWipedRunBosses;
        
        /// <summary>
        /// One entry per counted run victory, holding the boss id and the party's actor ids.
        /// </summary>
        public List<RunVictoryEntry> m_RunVictoryEntries;
        
        public List<string> m_UnlockedAchievements;
        
        /// <summary>
        /// Set by the guid constructor or OverwriteGuid.
        /// </summary>
        private uint m_ProfileGuid;

        private bool m_ViewedIntroCinematic;
        
        private bool m_ViewedOutroCinematic;

        /// <summary>
        /// Sets of viewed cosmetic ids, filled only through the View methods.
        /// </summary>
        private List<string> m_ViewedActorPaths;

        private List<string> m_ViewedWeaponKits;

        private List<string> m_ViewedHeroPalettes;

        /// <summary>
        /// Seeds keyed by id, created on demand by GetProfileSeedInstance and pruned by
        /// ClearSeedInstances.
        /// </summary>
        private List<ProfileSeedInstance> m_ProfileSeedInstances;

        /// <summary>
        /// Holds unlocked ids and the per-track values that spending fills.
        /// </summary>
        private UnlockContainer m_UnlockContainer;

        private QuestTracker m_QuestTracker;

        /// <summary>
        /// Set by SelectStageCoachSkin and cleared on load when its unlock is missing.
        /// </summary>
        private StageCoachSkinDefinition m_LastStageCoachSkin;

        /// <summary>
        /// Counts keyed by boss id; the select and victory counts gate boss unlocks, visibility and
        /// narration.
        /// </summary>
        private Dictionary<string, int> m_BossSelectCounts;

        private Dictionary<string, int> m_BossVictoryCounts;

        private Dictionary<string, int> m_BossAcademicsHonorariumCounts;
        
        /// <summary>
        /// Main balances that are earned and spent; the prestige set only receives transfers from
        /// it.
        /// </summary>
        private ProfileValues m_ProfileValues;

        private ProfileValues m_PrestigeProfileValues;

        private int m_HopeCollected;
        
        /// <summary>
        /// Kind of the current streak; together with the amount it is changed only by
        /// IncrementRunEndStreak.
        /// </summary>
        private bool m_RunEndStreakIsVictory;

        private int m_RunEndStreakAmount;

        /// <summary>
        /// Not saved; rebuilt by OnSetToCurrent and raised during play by AddUnlock and
        /// TryUnlockTrackSpend.
        /// </summary>
        [DontSerializeToJson] private List<ProfileCalculatedGroupValues> m_ProfileCalculatedGroupValues;
        
        /// <summary>
        /// Saved DLC names merged with owned DLC names in PostCreate.
        /// </summary>
        public List<string> m_ActiveDLCs;

        #region New Data Membvers
        string m_Name = "Darkest";
        
        /// <summary>
        /// The presence of this key in loaded JSON, not its value, triggers the legacy grant in
        /// PostCreate.
        /// </summary>
        const string JSON_KEY_LEGACY_XP = "xp";

        #endregion
    }
}
