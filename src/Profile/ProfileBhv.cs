/*
 * Owns the list of player profiles and which one is current. It reads and writes them as one JSON
 * file per profile, with a backup copy. At startup it loads the saved profiles and picks the
 * current one, creating a default profile if none is marked current. It then loads that profile's
 * narration, tutorial, collection and loadout data and subscribes to game events. Boss selection,
 * game over and unlock events update the current profile and save it. Changing the current profile
 * records the previous one, raises a profile-changed event and rewrites every profile file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FMODUnity;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Analytics;
using Assets.Code.Analytics.Events;
using Assets.Code.Audio.Narration;
using Assets.Code.Boss;
using Assets.Code.Boss.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Library;
using Assets.Code.Loadout;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Math;
using Assets.Code.Options;
using Assets.Code.Profile.Events;
using Assets.Code.Run;
using Assets.Code.Tutorial;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Profile
{
    public class ProfileBhv : SingletonMonoBehaviour<ProfileBhv>
    {
        /// <summary>
        /// Guid 0 marks a profile with no guid assigned yet; lookups by guid treat it as "none" and
        /// FixProfileGuids replaces it.
        /// </summary>
        public const uint INVALID_PROFILE_GUID = 0;
        public const uint TEMPORARY_PROFILE_GUID = 99999;

        public const string SAVE_PROFILE_PREFIX = "profile_";
        public const string SAVE_PROFILE_SUFIX = ".json";
        public const string SAVE_PROFILE_BACKUP_SUFIX = ".backup";

        public const string PROFILE_RUN_SAVE_DIR_FOLDER_NAME_SUFIX = "_runs";
        
        private const string JSON_KEY_IS_CURRENT = "is_current";

        [SerializeField] private string m_NewNameLocKey;

        /// <summary>
        /// Starts at 1 because 0 is the invalid guid; UpdateNextProfileGuid recomputes it as the
        /// highest guid in the list plus one.
        /// </summary>
        private uint m_NextProfileGuid = 1;

        private List<ProfileInstance> m_Profiles;

        private uint m_CurrentProfileGuid;
        /// <summary>
        /// Lets RemoveProfile fall back to the profile that was current before the last switch.
        /// </summary>
        private uint m_PreviousProfileGuid;

        private bool m_DidCreateDefaultProfile;

        [SystemStart]
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
            
            m_Profiles = new List<ProfileInstance>();
            // Profiles are only loaded, and listeners only added, in play mode; DoShutdown checks
            // the same flag so it only removes what was added.
            if (Application.isPlaying)
            {
                SaveUtils.LoadProfiles();
                
                // The current guid comes from whichever loaded file carried the is_current flag;
                // when no profile matches it, a fresh default profile is created and made current.
                ProfileInstance currentProfile = GetCurrentProfile();
                if (currentProfile != null)
                {
                    currentProfile.OnSetToCurrent();
                }
                else
                {
                    currentProfile = CreateDefaultProfile();
                }
                
                // The per-profile data loads run after the current profile is settled so they are
                // keyed to the right guid.
                SaveUtils.LoadAndDeleteAchievementsJson();
                SaveUtils.LoadNarrationForProfile(currentProfile);
                SaveUtils.LoadTutorialsForProfile(currentProfile);
                SaveUtils.LoadPlayerCollectionForProfile(currentProfile);
                SaveUtils.LoadLoadoutsForProfile(currentProfile.ProfileGuid);
                
                currentProfile.ApplyEditorPrefs();

                AddEventListeners();
            }
        }

        protected override void DoShutdown()
        {
            if (Application.isPlaying)
            {
                RemoveEventListeners();

                m_Profiles.Clear();
            }
        }

        public void AddEventListeners()
        {
            EventManager.AddListener<EventLanguageChanged>(HandleEventLanguageChanged, false, EventManager.PRIORITY_VERY_LOW);
            EventManager.AddListener<EventSelectBoss>(HandleEventSelectBoss, false, 0);
            EventManager.AddListener<EventGameOver>(HandleEventGameOver, false, EventManager.PRIORITY_LOW);
            EventManager.AddListener<EventProfileUnlock>(HandleEventProfileUnlock, false, 0);
        }

        public void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventLanguageChanged>(HandleEventLanguageChanged);
            EventManager.RemoveListener<EventSelectBoss>(HandleEventSelectBoss);
            EventManager.RemoveListener<EventGameOver>(HandleEventGameOver);
            EventManager.RemoveListener<EventProfileUnlock>(HandleEventProfileUnlock);
        }

        private void HandleEventLanguageChanged(EventLanguageChanged evt)
        {
        }
        
        private void HandleEventSelectBoss(EventSelectBoss selectBossEvent)
        {
            ProfileInstance currentProfileInstance = GetCurrentProfile();
            if (currentProfileInstance != null)
            {
                currentProfileInstance.ApplySelectBoss(selectBossEvent.m_BossDefinition);
                
                SaveUtils.SaveCurrentProfile();
            }
        }

        private void HandleEventGameOver(EventGameOver evt)
        {
            ProfileInstance currentProfileInstance = GetCurrentProfile();
            if (currentProfileInstance == null)
            {
                Debug.LogError($"HandleEventGameOver() no current profile available.", gameObject);
                return;
            }

            // Reads the profile's hope count before ApplyRunEnd, so it is the value from before
            // this run.
            GameOverReason gameOverReason = evt.m_score.GetGameOverReason();
            int iBiomeTypicalCount = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeTypicalCount;
            int iPreviousHopeCollectedCount = currentProfileInstance.GetHopeCollected();

            // The run only counts toward the ending streak when its game-over reason affects
            // streaks and at least one typical biome was reached.
            bool isValidRunForEndingStreak = gameOverReason.AffectsRunEndStreak && iBiomeTypicalCount > 0;
            
            // Unseen seeds reset when the run reached a typical biome, when the profile had
            // collected no hope before this run, or when the test editor pref forces it.
            bool shouldResetUnseenSeeds =
                iBiomeTypicalCount > 0 ||
                iPreviousHopeCollectedCount == 0 ||
                TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_RESET_SEEDS);

            // Turns each party actor guid into its actor data id through the actor library,
            // keeping the party order.
            IReadOnlyList<string> allyPartyActorDataIds = evt.m_partyActorGuids
                .Select(actorGuid => SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid).ActorDataId)
                .ToList();
            
            currentProfileInstance.ApplyRunEnd(evt.m_boss, evt.m_score, allyPartyActorDataIds, isValidRunForEndingStreak, shouldResetUnseenSeeds);

            SaveUtils.SaveCurrentProfile();
        }

        private void HandleEventProfileUnlock(EventProfileUnlock profileUnlockEvent)
        {
            SaveUtils.SaveCurrentProfile();
        }

        /// <summary>
        /// For guid 7 this gives "profile_7.json"; LoadFromJson searches for files matching this
        /// prefix and suffix.
        /// </summary>
        public static string GetProfileSaveFileName(uint profileGuid)
        {
            // ReSharper disable once UseStringInterpolation
            return string.Format("{0}{1}{2}", SAVE_PROFILE_PREFIX, profileGuid, SAVE_PROFILE_SUFIX);
        }

        /// <summary>
        /// For guid 7 this gives "profile_7.backup", the copy written after each successful load.
        /// </summary>
        public static string GetProfileBackupSaveFileName(uint profileGuid)
        {
            // ReSharper disable once UseStringInterpolation
            return string.Format("{0}{1}{2}", SAVE_PROFILE_PREFIX, profileGuid, SAVE_PROFILE_BACKUP_SUFIX);
        }

        /// <summary>
        /// For guid 7 this gives "profile_7_runs"; DeleteUnusedSaves keeps directories with these
        /// names.
        /// </summary>
        public static string GetProfileRunSavesDirectoryName(uint profileGuid)
        {
            return $"{SAVE_PROFILE_PREFIX}{profileGuid}{PROFILE_RUN_SAVE_DIR_FOLDER_NAME_SUFIX}";
        }

        /// <summary>
        /// With saveAll false only the current profile is written. Each written file gets an extra
        /// is_current flag that LoadProfile reads back to restore the current profile.
        /// </summary>
        public void SaveToJson(string saveFolder, bool saveAll)
        {
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            
            foreach (ProfileInstance profileInstance in m_Profiles)
            {
                bool isCurrent = profileInstance.ProfileGuid == m_CurrentProfileGuid;
                
                if (profileInstance != null)
                {
                    bool shouldSave = false;

                    if (saveAll)
                    {
                        shouldSave = true;
                    }
                    else
                    {
                        shouldSave = isCurrent;
                    }
                    
                    if (shouldSave)
                    {
                        JObject profileJson = profileInstance.ToJson() as JObject;
                        profileJson.Add(JSON_KEY_IS_CURRENT, isCurrent);

                        FileUtils.SaveTextToFile($"{saveFolder}/{GetProfileSaveFileName(profileInstance.ProfileGuid)}", profileJson.ToString());
                    }
                }
            }
        }

        public void LoadFromJson(string loadFolder)
        {
            if (Directory.Exists(loadFolder))
            {
                // Matches any file name containing "profile_" followed later by ".json", such as
                // "profile_3.json".
                string[] files = Directory.GetFiles(loadFolder, $"*{SAVE_PROFILE_PREFIX}*{SAVE_PROFILE_SUFIX}");
                
                foreach (string path in files)
                {
                    // Builds the backup path by cutting the path at the first ".json" and
                    // appending ".backup", so "saves/profile_3.json" becomes
                    // "saves/profile_3.backup".
                    string saveBackupPath = path;
                    int iEndOffsetIndex = saveBackupPath.IndexOf(SAVE_PROFILE_SUFIX);
                    saveBackupPath = saveBackupPath.Remove(iEndOffsetIndex);
                    saveBackupPath += SAVE_PROFILE_BACKUP_SUFIX;

                    JObject profileFileContent = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(path, true), false);

                    // A readable main file is loaded and a new backup is written from it. The
                    // backup is only read when the main file fails to parse, and a profile loaded
                    // that way writes no new backup.
                    if (profileFileContent != null)
                    {
                        LoadProfile(profileFileContent, true, loadFolder);
                    }
                    else if (File.Exists(saveBackupPath))
                    {
                        profileFileContent = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(saveBackupPath, true), false);

                        if (profileFileContent != null)
                        {
                            LoadProfile(profileFileContent, false, loadFolder);
                            Debug.LogError($"Profile: Loading backup profile {saveBackupPath}");
                        }
                        else
                        {
                            Debug.LogError($"Profile: Failed to load backup {saveBackupPath}");
                        }
                    }
                    else
                    {
                        Debug.LogError($"Profile: Failed to load {path}");
                    }
                }
            }

            // These steps run even when the folder is missing. The next guid must be known before
            // FixProfileGuids hands out guids to profiles stored with guid 0, and the current
            // profile is only settled once all guids are final.
            UpdateNextProfileGuid();
            FixProfileGuids();
            RefreshCurrentProfile();
        }

        private void LoadProfile(JObject profileJson, bool saveBackup, string loadFolder)
        {
            ProfileInstance profileInstance = JsonSerializationUtils.FromJson<ProfileInstance>(profileJson);
            
            // Only a file whose is_current value is true changes the current guid; if several are
            // marked, the last one loaded wins.
            if (profileJson.TryGetValue(JSON_KEY_IS_CURRENT, out JToken jTokenCurrent) && ((bool)jTokenCurrent))
            {
                m_CurrentProfileGuid = profileInstance.ProfileGuid;
            }

            m_Profiles.Add(profileInstance);
            
            if (saveBackup)
            {
                // The backup is written from the parsed profile's own JSON, so it lacks the
                // is_current flag that the main file carries.
                FileUtils.SaveTextToFile(
                    loadFolder
                    + "/" + GetProfileBackupSaveFileName(profileInstance.ProfileGuid),
                    profileInstance.ToJson().ToString());
            }
        }

        /// <summary>
        /// Removes from the folder every file and subdirectory that does not belong to a known
        /// profile. Each profile keeps its profile file and backup, the narration, tutorial,
        /// collection and loadout files, and its run-save directory.
        /// </summary>
        public void DeleteUnusedSaves(string deleteFolder)
        {
            List<string> keepFileNames = new List<string>();
            List<string> keepDirectoryNames = new List<string>();
            
            // The keep lists are built on the calling thread before the task starts, so the
            // background work reads only these lists and not m_Profiles.
            foreach (ProfileInstance profileInstance in m_Profiles)
            {
                uint profileGuid = profileInstance.ProfileGuid;
                
                keepFileNames.Add(GetProfileSaveFileName(profileGuid));
                keepFileNames.Add(GetProfileBackupSaveFileName(profileGuid));
                keepFileNames.Add(NarrationMgr.GetSaveFilename(profileGuid));
                keepFileNames.Add(TutorialMgr.GetSaveFilename(profileGuid));
                keepFileNames.Add(PlayerCollectionMgr.GetSaveFilename(profileGuid));
                keepFileNames.Add(PlayerLoadoutMgr.GetSaveFilename(profileGuid));
                keepDirectoryNames.Add(GetProfileRunSavesDirectoryName(profileGuid));
            }

            // The deletion runs on a thread-pool task and this method returns without waiting for
            // it. Only the top level of the folder is scanned, and unmatched directories are
            // deleted with their contents.
            Task deleteSaveTask = Task.Run(() =>
            {
                foreach (string fileName in Directory.GetFiles(deleteFolder))
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    if (null != fileInfo && !keepFileNames.Contains(fileInfo.Name))
                    {
                        fileInfo.Delete();
                    }
                }
                
                foreach (string fileName in Directory.GetDirectories(deleteFolder))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(fileName);
                    if (null != directoryInfo && !keepDirectoryNames.Contains(directoryInfo.Name))
                    {
                        directoryInfo.Delete(true);
                    }
                }
            });
        }

        public ProfileInstance CreateDefaultProfile()
        {
            // Leaves the name at whatever ProfileInstance gives by default;
            // DidCreateDefaultProfile reports that this path was taken.
            m_DidCreateDefaultProfile = true;            
            return CreateProfile(profileName: null);
        }

        public ProfileInstance CreateNewProfile()
        {
            // The name comes from the localized string for m_NewNameLocKey.
            return CreateProfile(profileName: Singleton<Localization>.Instance.GetString(m_NewNameLocKey, true));
        }

        public ProfileInstance CreateProfile(string profileName)
        {
            // Takes the next free guid. The new profile becomes current, and that switch saves all
            // profiles. The next guid is only recomputed at the end, after the profile is in the
            // list.
            ProfileInstance profile = new ProfileInstance(m_NextProfileGuid);
            if (profileName != null)
            {
                profile.ChangeName(profileName);
            }
            
            m_Profiles.Add(profile);

            SetCurrentProfile(profile.ProfileGuid);
            
            AnalyticsProfileCreatedEvent profileCreatedEvent = new AnalyticsProfileCreatedEvent();
            profileCreatedEvent.AddBodyData("CreatedProfileID", (int)profile.ProfileGuid);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(profileCreatedEvent);

            UpdateNextProfileGuid();
            
            return profile;
        }

        public void RemoveCurrentProfile()
        {
            ProfileInstance profileToRemove = GetCurrentProfile();
            if (profileToRemove != null)
            {
                RemoveProfile(profileToRemove);
            }
        }

        public void RemoveProfile(ProfileInstance profileToRemove)
        {
            // After removal the previous profile becomes current if it still exists. Otherwise
            // RefreshCurrentProfile picks the last profile in the list. With no profiles left the
            // current guid is not changed. All remaining profiles are then saved.
            m_Profiles.Remove(profileToRemove);

            bool isPreviousProfileRemaining = false;
            foreach (ProfileInstance profile in m_Profiles)
            {
                if (profile.ProfileGuid == m_PreviousProfileGuid)
                {
                    isPreviousProfileRemaining = true;
                    break;
                }
            }

            if (isPreviousProfileRemaining)
            {
                SetCurrentProfile(m_PreviousProfileGuid);
            }
            else
            {
                RefreshCurrentProfile();
            }
            
            SaveUtils.SaveAllProfiles();
        }

        public int GetNumberOfProfiles()
        {
            return m_Profiles.Count();
        }

        /// <summary>
        /// Returns null when the index is at or past the end of the list.
        /// </summary>
        public ProfileInstance GetProfileAtIndex(int index)
        {
            ProfileInstance profileToReturn = null;
            if (index < m_Profiles.Count)
            {
                profileToReturn = m_Profiles[index];
            }
            return profileToReturn;
        }

        public ProfileInstance GetProfileByGUID(uint profileGuid)
        {
            ProfileInstance profileToReturn = null;
            // Guid 0 returns null without searching, even if a loaded profile still has that guid
            // before FixProfileGuids runs.
            if (profileGuid != INVALID_PROFILE_GUID)
            {
                profileToReturn = m_Profiles.Find(profile => { return profile.ProfileGuid == profileGuid; });
            }
            return profileToReturn;
        }

        public void FixProfileGuids()
        {
            foreach (ProfileInstance profileInstance in m_Profiles)
            {
                // Each fix raises the next guid, so two profiles stored with guid 0 next to a
                // highest guid of 3 become 4 and then 5.
                if (profileInstance.ProfileGuid == INVALID_PROFILE_GUID)
                {
                    profileInstance.OverwriteGuid(m_NextProfileGuid);

                    UpdateNextProfileGuid();
                }
            }
        }

        /// <summary>
        /// When the current guid is not in the list, it switches to the last profile in the list.
        /// With an empty list it does nothing.
        /// </summary>
        private void RefreshCurrentProfile()
        {
            bool foundCurrentProfile = false;
            uint lastProfileGuid = INVALID_PROFILE_GUID;

            foreach (ProfileInstance profileInstance in m_Profiles)
            {
                if (profileInstance.ProfileGuid == m_CurrentProfileGuid)
                {
                    foundCurrentProfile = true;
                    break;
                }
                
                // Only profiles checked before a match are recorded, so when there is no match
                // this holds the guid of the last profile in the list.
                lastProfileGuid = profileInstance.ProfileGuid;
            }

            if (!foundCurrentProfile && lastProfileGuid != INVALID_PROFILE_GUID)
            {
                SetCurrentProfile(lastProfileGuid);
            }
        }

        /// <summary>
        /// Linear search by guid; returns null when no profile carries the current guid.
        /// </summary>
        public ProfileInstance GetCurrentProfile()
        {
            ProfileInstance profileInstance = null;

            foreach (ProfileInstance profile in m_Profiles)
            {
                if (profile.ProfileGuid == m_CurrentProfileGuid)
                {
                    profileInstance = profile;
                    break;
                }
            }            
            return profileInstance;
        }

        public void UpdateNextProfileGuid()
        {
            // For guids 1, 4 and 2 the next guid is 5; an empty list gives 1.
            uint ulMaxGuid = 0;
            foreach (ProfileInstance profileInstance in m_Profiles)
            {
                ulMaxGuid = MathUtils.Max(ulMaxGuid, profileInstance.ProfileGuid);
            }

            m_NextProfileGuid = ulMaxGuid + 1;
        }

        public uint GetCurrentProfileGuid()
        {
            return m_CurrentProfileGuid;
        }

        public void SetCurrentProfile(ProfileInstance currentProfile)
        {
            for (int i = 0; i < m_Profiles.Count; i++)
            {
                ProfileInstance profileInstance = m_Profiles[i];
                // Matches by reference, so an instance that is not in the list leaves the current
                // profile unchanged.
                if (currentProfile == profileInstance)
                {
                    SetCurrentProfile(profileInstance.ProfileGuid);
                    break;
                }
            }
        }
        
        public void SetCurrentProfile(uint currentProfileGuid)
        {
            // Selecting the profile that is already current does nothing: no event is raised and
            // nothing is saved.
            if (currentProfileGuid != m_CurrentProfileGuid)
            {
                m_PreviousProfileGuid = m_CurrentProfileGuid;
                m_CurrentProfileGuid = currentProfileGuid;

                GetCurrentProfile().OnSetToCurrent();
                
                if(m_CurrentProfileGuid == m_PreviousProfileGuid)
                {
                    m_PreviousProfileGuid = INVALID_PROFILE_GUID;
                }
                
                // The language override is read before the profile-changed event and the save, and
                // again after them. A language-changed event is raised only when the two readings
                // differ.
                LanguageDefinition previousLanguage = OptionsGame.Instance.LanguageOverride;

                EventCurrentProfileChanged.Trigger(m_CurrentProfileGuid, m_PreviousProfileGuid);

                SaveUtils.SaveAllProfiles();
                
                LanguageDefinition currentLanguage = OptionsGame.Instance.LanguageOverride;
                if (previousLanguage != currentLanguage)
                {
                    EventLanguageChanged.Trigger(currentLanguage, true, false);
                }
            }
        }

        public bool DidCreateDefaultProfile
        {
            get { return m_DidCreateDefaultProfile; }
        }
    }
}
