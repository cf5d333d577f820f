/*
 * Saves and loads a game run as JSON folders on disk, along with the per-profile data beside it,
 * and decides whether a save found on disk can be resumed. Each run lives in a timestamped folder
 * under the current profile. Every save adds a numbered Save_ folder inside it, and combat, altar
 * and embark saves nest a second numbered Save_ folder inside that. Saving runs the JSON writes on
 * the calling thread, then hands pruning to a Task, and an update callback queues saves that
 * arrive while one is still outstanding. Loading first calls
 * TrySetRunLoadPathToMostRecentValidRunSaveFile and CanUpdateRunSaveFolderAndNumber to fix
 * RunLoadPath and the counters. Each section is then checked or loaded, and failures are folded
 * into one shared validation verdict that only ever grows more severe.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Code.Achievements;
using static Assets.Code.Actor.LibraryActors;
using Assets.Code.ActOut;
using Assets.Code.AltarOfHope;
using Assets.Code.Audio.Narration;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Embark;
using Assets.Code.Game;
using Assets.Code.Game.StageCoach;
using Assets.Code.Inn;
using Assets.Code.Loadout;
using Assets.Code.Loot;
using Assets.Code.Map;
using Assets.Code.Math;
using Assets.Code.Options;
using Assets.Code.Utils.Serialization.Events;
using Assets.Code.Management;
using Assets.Code.Player;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Tutorial;
using Assets.Code.Affinity;
using Assets.Code.Platform;
using Assets.Code.Utils.Version;
using Newtonsoft.Json.Linq;
using RedExternal;
using UnityEngine;
using Assets.Systems.Installers;
using Path = System.IO.Path;

namespace Assets.Code.Utils.Serialization 
{
	/// <summary>
	/// All state is static and process-wide: the run folder being written, the folder chosen for
	/// loading, the counters that name sub-save folders, and the validation verdict that load
	/// methods build up and callers read back through GetLastSaveValidationAction.
	/// </summary>
	public static class SaveUtils
	{
		/// <summary>
		/// Non-null from the moment a save starts until CheckPendingSaves sees its background part
		/// completed; any save requested in that window goes into s_pendingSaves instead of
		/// running.
		/// </summary>
		static Task s_saveGameTask;
		static SaveGameContext _lastSaveGameContext;
		private static Queue<SaveGameContext> s_pendingSaves = new Queue<SaveGameContext>();

		/// <summary>
		/// The editor and player builds use different parent folders, so saves made in the editor
		/// never mix with player saves.
		/// </summary>
		public static string SAVE_PARENT_DIR
		{
			get
			{
				if (Application.isEditor)
				{
					return RunSaveLocation.EDITOR.Path;
				}
				return RunSaveLocation.DEFAULT.Path;
			}
		}
		/// <summary>
		/// These two are static field initializers, evaluated once when the class is first used,
		/// whereas GAME_OPTIONS_PATH and PROFILES_SAVE_ROOT_PATH are rebuilt on every access
		/// because they include the platform ID from PlatformMgr.
		/// </summary>
		public static string SAVE_FILES_ROOT_PATH = SAVE_PARENT_DIR + SAVE_DIR_NAME;
		public static string LEGACY_PROFILES_SAVE_ROOT_PATH  = SAVE_PARENT_DIR + SAVE_DIR_NAME + "/" + PROFILE_DIR;
		public static string GAME_OPTIONS_PATH { get { return SAVE_PARENT_DIR + SAVE_DIR_NAME + "/" + PlatformMgr.Instance.GetPlatformID(); } }
		public static string PROFILES_SAVE_ROOT_PATH { get { return SAVE_PARENT_DIR + SAVE_DIR_NAME + "/" + PlatformMgr.Instance.GetPlatformID() + "/" + PROFILE_DIR; } }
		/// <summary>
		/// Gives "D4", so save number 7 is written as "0007"; the same LENGTH_OF_SAVE_NUMBER is the
		/// Substring length used to read numbers back out of folder names, so the two must stay
		/// equal.
		/// </summary>
		private static readonly string SAVE_NUMBER_FORMAT = $"D{LENGTH_OF_SAVE_NUMBER}";
		const string SAVE_DIR_NAME = "/" + "SaveFiles";
		/// <summary>
		/// Counting this prefix in a path tells its depth: one match is a node save, two is a
		/// nested combat, altar or embark save. The root name "SaveFiles" never matches because it
		/// lacks the underscore.
		/// </summary>
		public const string SAVE_FOLDER_NAME = "Save_";
		/// <summary>
		/// Folder the last load or save resolved to; SetRunLoadPath stores it as a full path.
		/// </summary>
		private static string RunLoadPath = "";
		/// <summary>
		/// Timestamped run folder that new saves go into; empty means UpdateSaveFolderAndNumber
		/// must pick or create one before the next save.
		/// </summary>
		private static string RunSavePath = "";
		private static string RunStartDate = "";
		/// <summary>
		/// Numbers the outer Save_NNNN_Node folders of the current run; the other three number
		/// nested saves inside the current combat, altar or embark folder, with zero meaning no
		/// nested save exists yet.
		/// </summary>
		private static int SaveNumber = 0;
		private static int CombatSaveNumber = 0;
		private static int AltarOfHopeSaveNumber = 0;
		private static int EmbarkSaveNumber = 0;
		/// <summary>
		/// Fields run from year down to second at fixed widths, so sorting run folder and zip names
		/// as strings also sorts them by time.
		/// </summary>
		public const string SAVE_TIMESTAMP_FORMAT = "yyMMdd_HHmmss";
		public const string PROFILE_DIR = "profiles";
		private const string SAVE_VERSION_ID = "Version";
		private const string BUILD_VERSION_ID = "BuildVersion";
		private const string RUN_COUNT_ID = "RunCount";
		private const string RUN_GUID_ID = "RunID";
		private const int LENGTH_OF_SAVE_NUMBER = 4;
		/// <summary>
		/// Budgets used by ShortenRunSaves: at most 10 nested saves per grouped folder, 4 node
		/// saves, and 200 JSON files for the run being pruned.
		/// </summary>
		private const int MAX_USER_REPORT_SAVES_PER_COMBAT = 10;
		private const int MAX_USER_REPORT_POST_INN_SAVES = 4;
		private const int MAX_INDIVIDUAL_SAVE_FILES = 200;
		private const string TEMPORARY_USER_REPORT_SAVES_ZIP_FILE = "/" + "UserReportSaveFile.zip";
		private const string JSON_FILE_TYPE = ".json";

		/// <summary>
		/// Written into every run's version section and restored by TryLoadVersionFile;
		/// StartNewRunSaveFolder increments the counter and draws a new GUID.
		/// </summary>
		private static int s_runCounter = 1;
		private static Guid s_runGuid = Guid.NewGuid();

		/// <summary>
		/// Verdict built up by the load and validation methods; it starts at NO_SAVE.
		/// </summary>
		private static SaveValidationAction s_saveValidationAction = SaveValidationAction.NO_SAVE;
		/// <summary>
		/// Holds the verdict of the combat, inn, altar and embark checks across calls so that a
		/// later TryLoadRun can merge it into the main verdict.
		/// </summary>
		private static SaveValidationAction s_subSaveValidationAction = SaveValidationAction.SAVE_IS_VALID;
		private static SaveFailureReason s_saveFailureReason = SaveFailureReason.NO_SAVE;
		/// <summary>
		/// Declaration order is severity order: UpdateSaveValidation only moves to an equal or
		/// later value, and TryLoadRun treats anything up to SAVE_IS_VALID as loadable, so
		/// reordering members changes behaviour.
		/// </summary>
		public enum SaveValidationAction
		{
			NO_SAVE,
			SAVE_IS_VALID,
			RESET_FILE,
			BACK_TRACK_ROW,
			BACK_TRACK_BIOME,
			BACK_TRACK_INN,
			INVALIDATE_RUN,
			INVALIDATE_CAMPAIGN,
			DONT_LOAD,
		}
		/// <summary>
		/// Stored alongside the action and replaced only when UpdateSaveValidation accepts that
		/// action.
		/// </summary>
		public enum SaveFailureReason
		{
			NO_SAVE,
			NO_FAILURE,
			VERSION_OUTDATED_OLD,
			VERSION_OUTDATED_NEW,
			MISSING_DATA,
		}

		/// <summary>
		/// Set by LoadProfiles when it copies saves in from a legacy or other-platform folder, so
		/// callers can tell the player an import happened.
		/// </summary>
		private static bool s_didImportSave = false;
		public static bool DidImportSave
		{
			get { return s_didImportSave; }
			set { s_didImportSave = value; }
		}

		private const string LOG_TAG = "SAVE";

		/// <summary>
		/// SubsystemRegistration runs at play start before any scene loads, which resets static
		/// state that would otherwise survive between editor play sessions when domain reload is
		/// off.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		static void ResetForExpPlayMode()
		{
			s_saveValidationAction = SaveValidationAction.NO_SAVE;
			s_saveFailureReason = SaveFailureReason.NO_SAVE;
			s_pendingSaves = new Queue<SaveGameContext>(); // Reset field to discard queued saves from previous game session

			RedDebug.SetTagFiltered(LOG_TAG, true);
		}

		/// <summary>
		/// Returns null and logs an error when no profile is selected. With includeRoot false it
		/// returns only the profile's run-saves folder name, which UpdateSaveFolderAndNumber uses
		/// for a Contains match on RunLoadPath.
		/// </summary>
		private static string GetCurrentProfileRunSavesPath(bool includeRoot)
		{
			string runSavesPath = null;
			uint currentProfileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
			if (currentProfileGuid != ProfileBhv.INVALID_PROFILE_GUID)
			{
				runSavesPath = "";
				if (includeRoot)
				{
					runSavesPath = runSavesPath + PROFILES_SAVE_ROOT_PATH + "/";
				}
				runSavesPath += ProfileBhv.GetProfileRunSavesDirectoryName(currentProfileGuid);
				// Demo builds running in the overridden game mode get a "_demo" suffix, so demo
				// runs sit in a separate folder from normal runs.
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.IS_DEMO_BUILD)
				    && GameModeOverrideBhv.HasInstance(false)
				    && GameModeOverrideBhv.Instance.IsInCurrentGameMode)
				{
					runSavesPath += "_demo";
				}
			}
			else
			{
				Debug.LogError("Trying to get run save folder before profile is selected");
			}
			return runSavesPath;
		}

		/// <summary>
		/// Creates the folder only when asked; GetMostRecentValidRunSaveFile and ShortenRunSaves
		/// pass false and treat a missing folder as having no saves.
		/// </summary>
		public static string GetRunSavesRootPath(bool createFolderIfMissing)
		{
			string runSavesRootPath = GetCurrentProfileRunSavesPath(true);
			if (createFolderIfMissing && !Directory.Exists(runSavesRootPath))
			{
				Directory.CreateDirectory(runSavesRootPath);
			}
			return runSavesRootPath;
		}

		/// <summary>
		/// Picks the mode from which sub-folder exists in RunLoadPath, checked in the order combat,
		/// inn, altar, embark, with DRIVING when none is present. Every Has* check reports false
		/// while run loading is disabled.
		/// </summary>
		public static GameModeType GetGameModeTypeFromSave()
		{
			GameModeType gameMode = GameModeType.DRIVING;
			if (HasCombatSave(RunLoadPath))
			{
				gameMode = GameModeType.COMBAT;
			}
			else if (HasInnSave(RunLoadPath))
			{
				gameMode = GameModeType.INN;
			}
			else if (HasAltarOfHopeSave(RunLoadPath))
			{
				gameMode = GameModeType.ALTAR_OF_HOPE;
			}
			else if (HasEmbarkSave(RunLoadPath))
			{
				gameMode = GameModeType.EMBARK;
			}
			return gameMode;
		}

		/// <summary>
		/// A verdict of BACK_TRACK_ROW forces driving mode and BACK_TRACK_INN forces inn mode. Any
		/// other non-valid verdict keeps the mode read from the save folders.
		/// </summary>
		public static void SetGameModeFromSave()
		{
			GameModeType gameMode = GetGameModeTypeFromSave();
			if (s_saveValidationAction != SaveValidationAction.SAVE_IS_VALID)
			{
				if (s_saveValidationAction == SaveValidationAction.BACK_TRACK_ROW)
				{
					gameMode = GameModeType.DRIVING;
				}
				else if (s_saveValidationAction == SaveValidationAction.BACK_TRACK_INN)
				{
					gameMode = GameModeType.INN;
				}
			}
			Singleton<GameModeMgr>.Instance.SetMode(gameMode, true, null, true);
		}

		/// <summary>
		/// Polled every frame while registered. It waits for the running save's task, then starts
		/// the next queued save, and unregisters itself once the queue is empty.
		/// </summary>
		private static void CheckPendingSaves()
		{
			if (!s_saveGameTask.IsCompleted)
				return;
			
			OnSaveFinished();

			if (s_pendingSaves.TryDequeue(out var context))
			{
				// Marks the dequeued save as postponed so SaveCurrentGameModeAsync does not
				// register this callback a second time while it is still registered.
				context.IsPostponedSave = true;
				SaveCurrentGameModeAsync(context);
			}
			else
			{
				MonoBehaviourRunner.UnregisterUpdate(CheckPendingSaves);
			}
		}

		private static void OnSaveFinished()
		{
			s_saveGameTask = null;
			Debug.Log($"Save finished on thread {Thread.CurrentThread.ManagedThreadId}!");
		}

		/// <summary>
		/// The folder, numbering and game mode are decided when the save actually starts, so a
		/// queued save uses GameModeMgr.CurrentMode at dequeue time, not at request time.
		/// </summary>
		private static void SaveCurrentGameModeAsync(SaveGameContext saveGameContext)
		{
			if (GetIsRunSaveDisabled())
			{
				return;
			}

			if (s_saveGameTask != null)
			{
				s_pendingSaves.Enqueue(saveGameContext);
				return;
			}

			_lastSaveGameContext = saveGameContext;

			// Only the first save of a burst registers the poller; postponed saves reuse the
			// existing registration.
			if (!saveGameContext.IsPostponedSave)
				MonoBehaviourRunner.RegisterUpdate(CheckPendingSaves);
			
			EventSaveCurrentGameModeStarted.Trigger();

			// Counters are advanced before the path is built. For example, with SaveNumber 3 an
			// inn save bumps it to 4 and writes into Save_0004_<node>.
			UpdateSaveFolderAndNumber(GameModeMgr.CurrentMode);
			var saveDirPath = GetSaveDirPath(saveGameContext.NodeTypeName, GameModeMgr.CurrentMode);
			Directory.CreateDirectory(saveDirPath);

			saveGameContext.Time = Time.time;
			saveGameContext.Version = VersionInfoUtils.GetVersionNumber();
			saveGameContext.SaveFolder = saveDirPath;

			// All JSON is produced and written here, on the calling thread; an exception is logged
			// and the save still goes on to its background step.
			try
			{
				RunSyncOperations(saveDirPath, GameModeMgr.CurrentMode, saveGameContext);
			}
			catch (Exception e)
			{
				Debug.LogError($"Save sync operations failed. {'\n'}{e}");
			}

			// Exceptions are caught inside the task, so it always completes, and CheckPendingSaves
			// can move on to the next queued save.
			s_saveGameTask = Task.Factory.StartNew(() =>
			{
				try
				{
					RunAsyncOperations(saveGameContext);
				}
				catch (Exception e)
				{
					Debug.LogError($"Save async operations failed. {'\n'}{e}");
				}
			});
		}

		/// <summary>
		/// Runs on a worker thread. ShortenRunSaves starts its own Task, so pruning may still be
		/// running when the completed event fires.
		/// </summary>
		private static void RunAsyncOperations(SaveGameContext saveGameContext)
		{
			if (TextBasedEditorPrefsBaseType.ABBREVIATE_SAVE_FILES.GetValue())
				ShortenRunSaves(GetRunSavesRootPath(false));

			EventSaveCurrentGameModeCompleted.Trigger();
		}

		/// <summary>
		/// nodeTypeName names the outer folder in modes other than combat and embark; when it is
		/// null, GetSaveDirPath uses the run manager's last reached node type.
		/// </summary>
		public static void SaveCurrentGameMode(string nodeTypeName = null)
		{
			// Delegate to the async save
			SaveCurrentGameModeAsync(new SaveGameContext {NodeTypeName = nodeTypeName});
		}



		/// <summary>
		/// Writes every profile, passing true to ProfileBhv.SaveToJson where SaveCurrentProfile
		/// passes false. It also writes the current profile's narration, tutorial, collection and
		/// loadout files and then removes unused profile saves.
		/// </summary>
		public static void SaveAllProfiles()
		{
			if (GetIsProfileSaveDisabled())
			{
				return;
			}

			ProfileBhv.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, true);

			uint currentProfileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
			if (currentProfileGuid != ProfileBhv.INVALID_PROFILE_GUID)
			{
				NarrationMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
				TutorialMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
				PlayerCollectionMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
				PlayerLoadoutMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
			}
			else
			{
				Debug.LogError("No valid current profile for miscellaneous saving (narration/tutorial/bindings/etc.).");
			}

			ProfileBhv.Instance.DeleteUnusedSaves(PROFILES_SAVE_ROOT_PATH);
		}

		/// <summary>
		/// Same writes as SaveAllProfiles for the current profile, without the unused-save cleanup;
		/// RunSyncOperations calls it at the end of every run save.
		/// </summary>
		public static void SaveCurrentProfile()
		{
			if (GetIsProfileSaveDisabled())
			{
				return;
			}

			ProfileBhv.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, false);

			uint currentProfileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
			if (currentProfileGuid != ProfileBhv.INVALID_PROFILE_GUID)
			{
				NarrationMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
				TutorialMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
				PlayerCollectionMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
				PlayerLoadoutMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
			}
			else
			{
				Debug.LogError("No valid current profile for miscellaneous saving (narration/tutorial/bindings/etc.).");
			}
		}
		/// <summary>
		/// Each single-manager saver below writes one manager's file for the current profile,
		/// honours the profile-save switch, and logs an error instead of writing when no profile is
		/// selected.
		/// </summary>
		public static void SaveTutorialManager()
		{
			if (GetIsProfileSaveDisabled())
			{
				return;
			}

			uint currentProfileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
			if (currentProfileGuid != ProfileBhv.INVALID_PROFILE_GUID)
			{
				TutorialMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
			}
			else
			{
				Debug.LogError("No valid current profile for miscellaneous saving TutorialMgr.");
			}
		}
		public static void SavePlayerCollectionManager()
		{
			if (GetIsProfileSaveDisabled())
			{
				return;
			}

			uint currentProfileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
			if (currentProfileGuid != ProfileBhv.INVALID_PROFILE_GUID)
			{
				PlayerCollectionMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
			}
			else
			{
				Debug.LogError("No valid current profile for miscellaneous saving PlayerCollectionMgr.");
			}
		}
		public static void SavePlayerLoadoutManager()
		{
			if (GetIsProfileSaveDisabled())
			{
				return;
			}

			uint currentProfileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
			if (currentProfileGuid != ProfileBhv.INVALID_PROFILE_GUID)
			{
				PlayerLoadoutMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
			}
			else
			{
				Debug.LogError("No valid current profile for miscellaneous saving PlayerLoadoutMgr.");
			}
		}
		public static void SaveNarrationManager()
		{
			if (GetIsProfileSaveDisabled())
			{
				return;
			}

			uint currentProfileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();
			if (currentProfileGuid != ProfileBhv.INVALID_PROFILE_GUID)
			{
				NarrationMgr.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, currentProfileGuid);
			}
			else
			{
				Debug.LogError("No valid current profile for saving NarrationMgr.");
			}
		}

		/// <summary>
		/// Options load first because the import and migration flags live in them. Then any pending
		/// copies from older folder layouts run, profiles load, and finally old run saves are
		/// pruned for every profile.
		/// </summary>
		public static void LoadProfiles()
		{
			if (GetIsProfileLoadDisabled())
			{
				return;
			}

			OptionsGame.LoadFromJson();
			if (OptionsGame.Instance.ImportSaveToSteam)
			{
				if (PlatformMgr.Instance.Type == PlatformMgr.PlatformType.STEAM)
				{
					// Legacy profile saves are copied into the platform folder only if that folder
					// does not exist yet, so an existing new-layout save is never replaced.
					if (DoLegacySavesExist())
					{
						// Check to ensure that any saves at the new directory don't
						// exist as we will overwrite them
						if (!Directory.Exists(PROFILES_SAVE_ROOT_PATH))
						{
							bool copySubDirs = true;
							bool overwriteFiles = true;
							DirectoryCopy(LEGACY_PROFILES_SAVE_ROOT_PATH, PROFILES_SAVE_ROOT_PATH, copySubDirs, overwriteFiles);
							s_didImportSave = true;
						}
					}

					// This will determine if the save path contains a different instance
					// directory that does not match the current directory
					// If multiple directories are found, we currently only copy the first
					if(DoAdditionalSavesExist(out List<string> paths))
					{
						// We only concern ourselves with the first one found
						var path = paths[0];
						if (!Directory.Exists(PROFILES_SAVE_ROOT_PATH))
						{
							bool copySubDirs = true;
							bool overwriteFiles = true;
							// path is the parent of an older profiles folder, so copying it into
							// GAME_OPTIONS_PATH places that profiles folder at
							// PROFILES_SAVE_ROOT_PATH. Only the first match is used.
							DirectoryCopy(path, GAME_OPTIONS_PATH, copySubDirs, overwriteFiles);
							s_didImportSave = true;
						}
					}

					// The flag is cleared and persisted even when nothing was copied, so the Steam
					// import is attempted only once.
					OptionsGame.Instance.ImportSaveToSteam = false;
					OptionsGame.SaveToJson();
				}
			}

			if (OptionsGame.Instance.MigrateToNewSaveFormat)
			{
				if (DoLegacySavesExist())
				{
					// Only run for EGS or Editor
					if (PlatformMgr.Instance.Type == PlatformMgr.PlatformType.EGS
					    || PlatformMgr.Instance.Type == PlatformMgr.PlatformType.EDITOR)
					{
						// Copy all legacy profile saves as backup
						if (!Directory.Exists(RunSaveLocation.BACKUP.Path))
						{
							bool copySubDirs = true;
							bool overwriteFiles = false;
							// The backup is written only if no backup folder exists, and without
							// overwriting, so a later launch cannot replace the first backup.
							DirectoryCopy(LEGACY_PROFILES_SAVE_ROOT_PATH, RunSaveLocation.BACKUP.Path, copySubDirs, overwriteFiles);
						}

						// New bypass root check as we will discard new saves
						bool copySub = true;
						bool owFiles = true;
						// Overwrite is on here, so legacy files replace any same-named files
						// already in the new layout.
						DirectoryCopy(LEGACY_PROFILES_SAVE_ROOT_PATH, PROFILES_SAVE_ROOT_PATH, copySub, owFiles);

						// Check to see if the new profile directory exists and delete legacy otherwise
						if (Directory.Exists(PROFILES_SAVE_ROOT_PATH))
						{
							// The legacy folder is deleted only after the new folder is confirmed
							// to exist.
							DeleteLegacySaves();
						}
						else
						{
							Debug.LogError("Failed to create new directory structure for save profiles");
						}

						// Cleared only on EGS or the editor when legacy saves exist; otherwise the
						// flag stays set and the check runs again next launch.
						OptionsGame.Instance.MigrateToNewSaveFormat = false;
						OptionsGame.SaveToJson();
					}
				}
			}

			ProfileBhv.Instance.LoadFromJson(PROFILES_SAVE_ROOT_PATH);
			
			// Options are migrated into the current profile only when one was loaded and the
			// migration flag is still set.
			if (ProfileBhv.Instance.GetCurrentProfile() != null && OptionsGame.Instance.MigrateProfileOptions)
				OptionsGame.MigrateOptions(ProfileBhv.Instance.GetCurrentProfile());

			// Trims the most recent run of every profile at startup using the same budgets as
			// after a save.
			ShortenAllRunSavesForAllProfiles();
		}

		/// <summary>
		/// Moves a shared achievements file into each profile's data and then deletes it. If
		/// profile saving is disabled it returns before the delete, so the same file is processed
		/// again on the next launch.
		/// </summary>
		public static void LoadAndDeleteAchievementsJson()
		{
			if (GetIsProfileLoadDisabled())
			{
				return;
			}

			string gameOptionsPath = GAME_OPTIONS_PATH;
			string loadFilePath = AchievementsMgr.Instance.GetLoadFilePath(gameOptionsPath);
			if (!File.Exists(loadFilePath))
			{
				Debug.Log("No shared achievements at \"" + loadFilePath + "\" to load and delete for profiles.");
				return;
			}

			// Just to make sure nothing is hanging around in save JSON container, load from it
			// and push it into the profiles
			AchievementsMgr.Instance.LoadFromJson(GAME_OPTIONS_PATH);

			int loadedNumProfilesInFile = ProfileBhv.Instance.GetNumberOfProfiles();
			for (int i = 0; i < loadedNumProfilesInFile; ++i)
			{
				ProfileInstance profileInst = ProfileBhv.Instance.GetProfileAtIndex(i);
				AchievementsMgr.Instance.SaveInst.PopulateProfile(profileInst);
			}

			if (GetIsProfileSaveDisabled())
			{
				return;
			}

			// Fully cache all achievement data as child profile data and delete original shared file.
			File.Delete(loadFilePath);
			// All profiles are written after the delete so the achievement data now lives only in
			// the profile files.
			ProfileBhv.Instance.SaveToJson(PROFILES_SAVE_ROOT_PATH, true);
		}

		/// <summary>
		/// The per-profile loaders below each read one manager's file for the given profile, and do
		/// nothing while profile loading is disabled.
		/// </summary>
		public static void LoadNarrationForProfile(ProfileInstance profileInst)
		{
			if (GetIsProfileLoadDisabled())
			{
				return;
			}

			NarrationMgr.Instance.LoadFromJson(PROFILES_SAVE_ROOT_PATH, profileInst.ProfileGuid);
		}
		public static void LoadTutorialsForProfile(ProfileInstance profileInst)
		{
			if (GetIsProfileLoadDisabled())
			{
				return;
			}

			TutorialMgr.Instance.LoadFromJson(PROFILES_SAVE_ROOT_PATH, profileInst.ProfileGuid);
		}
		public static void LoadPlayerCollectionForProfile(ProfileInstance profileInst)
		{
			if (GetIsProfileLoadDisabled())
			{
				return;
			}
			
			PlayerCollectionMgr.Instance.LoadFromJson(PROFILES_SAVE_ROOT_PATH, profileInst.ProfileGuid);
		}

		public static void LoadLoadoutsForProfile(uint profileGuid)
		{
			if (GetIsProfileLoadDisabled())
			{
				return;
			}
			
			PlayerLoadoutMgr.Instance.LoadFromJson(PROFILES_SAVE_ROOT_PATH, profileGuid);
		}

		/// <summary>
		/// Write order is map, campaign, run, then the file for the current mode, then the profile.
		/// The mode sub-folders created here are what GetGameModeTypeFromSave later detects.
		/// </summary>
		private static void RunSyncOperations(string saveDirPath, GameModeType currentGameMode, SaveGameContext saveGameContext)
		{
			if (MapMgrBhv.HasInstance())
			{
				// The map is saved to its own file, and only when a map manager instance exists.
				TrySaveRunFile(saveDirPath + RunSaveFile.MAP.m_FilePath, RunSaveFile.MAP, MapMgrBhv.Instance.SaveToJson(currentGameMode));
			}
			SaveCampaign(saveDirPath);
			SaveRun(saveDirPath, GameModeMgr.CurrentMode, saveGameContext);

			if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
			{
				SaveCombat(saveDirPath);
			}
			else if (GameModeMgr.CurrentMode == GameModeType.INN)
			{
				SaveInn(saveDirPath);
			}
			else if (GameModeMgr.CurrentMode == GameModeType.ALTAR_OF_HOPE)
			{
				SaveAltarOfHope(saveDirPath);
			}
			else if(GameModeMgr.CurrentMode == GameModeType.EMBARK)
			{
				SaveEmbark(saveDirPath);
			}

			SaveCurrentProfile();
			// Pointing RunLoadPath at the folder just written lets later mode loads and the
			// user-report zip use this save.
			SetRunLoadPath(saveDirPath);
		}

		/// <summary>
		/// Builds one run.json that holds a section for each run subsystem, each section stamped
		/// with its own file version so it can be validated separately on load.
		/// </summary>
		private static void SaveRun(string saveDirPath, GameModeType currentGameMode, SaveGameContext saveGameContext)
		{
			if (!Directory.Exists(saveDirPath))
			{
				return;
			}
			DateTime startTime = DateTime.Now;
			var saveFile = new JObject();

			// Each RunSaveFile may appear only once per object, because JObject.Add throws when a
			// property name already exists.
			MergeSaveDataToJObject(saveFile, RunSaveFile.RUN_VALUES, RunBhv.Instance.RunValues.SaveToJson());
			MergeSaveDataToJObject(saveFile, RunSaveFile.VERSION, GetVersionJson(saveGameContext));
			MergeSaveDataToJObject(saveFile, RunSaveFile.RANDOM, RandomContainer.SaveToJson());
			MergeSaveDataToJObject(saveFile,RunSaveFile.INVENTORY,RunBhv.Instance.PlayerInventory.SaveToJson());
			MergeSaveDataToJObject(saveFile,RunSaveFile.STAGECOACH,RunBhv.Instance.StageCoach.SaveToJson());
			MergeSaveDataToJObject(saveFile,RunSaveFile.GAME_MANAGER,RunBhv.Instance.GameManager.SaveToJson());
			MergeSaveDataToJObject(saveFile,RunSaveFile.ACT_OUT_MANAGER,RunBhv.Instance.ActOutManager.SaveToJson());
			MergeSaveDataToJObject(saveFile,RunSaveFile.RUN_MANAGER,RunBhv.Instance.RunManager.SaveToJson(saveGameContext));
			MergeSaveDataToJObject(saveFile,RunSaveFile.RUN_LOG_MANAGER,RunBhv.Instance.RunLogManager.SaveToJson());
			MergeSaveDataToJObject(saveFile,RunSaveFile.AFFINITY_MANAGER,RunBhv.Instance.AffinityManager.SaveToJson());
			MergeSaveDataToJObject(saveFile,RunSaveFile.RUN_OPTIONS,RunBhv.Instance.RunOptions.SaveToJson());
			MergeSaveDataToJObject(saveFile,RunSaveFile.LOOT_MANAGER,RunBhv.Instance.LootManager.SaveToJson());
			
			FileUtils.SaveTextToFile(saveDirPath + "/" + RunSaveFile.RUN.m_FilePath, saveFile.ToString());
			Debug.Log($"Saved Run to {saveDirPath} in {(DateTime.Now - startTime).TotalMilliseconds}ms");
		}
		/// <summary>
		/// Only the roster and last run score go into campaign.json; actors are written separately
		/// through LibraryActorsInstance.
		/// </summary>
		private static void SaveCampaign(string saveDirPath)
		{
			if (!Directory.Exists(saveDirPath))
			{
				return;
			}
			DateTime startTime = DateTime.Now;
			var saveFile = new JObject();

			MergeSaveDataToJObject(saveFile, RunSaveFile.ROSTER, CampaignBhv.Instance.Roster.SaveToJson());
			// Actors are written to their own file or files, and TryLoadCampaign accepts either an
			// actors folder of per-actor files or a single actors file.
			LibraryActorsInstance.SaveToJson(saveDirPath, RunSaveFile.ACTORS.m_FilePath);
			MergeSaveDataToJObject(saveFile, RunSaveFile.LAST_RUN_SCORE, CampaignBhv.Instance.LastRunScore.SaveToJson());
			
			FileUtils.SaveTextToFile(saveDirPath + "/" + RunSaveFile.CAMPAIGN.m_FilePath, saveFile.ToString());
			Debug.Log($"Saved Campaign to {saveDirPath} in {(DateTime.Now - startTime).TotalMilliseconds}ms");
		}

		/// <summary>
		/// Writes a standalone file whose object starts with a Version property set to the file
		/// type's version, with the token's fields merged after it; a null token yields a file
		/// holding only the version.
		/// </summary>
		private static void TrySaveRunFile(string path, RunSaveFile saveFile, JToken token)
		{
			JObject newJsonObj = new JObject(new JProperty(SAVE_VERSION_ID, saveFile.m_Version));
			if (token != null)
			{
				newJsonObj.Merge(token.ToObject<JObject>());
			}
			
			string json = newJsonObj.ToString();
			FileUtils.SaveTextToFile(path, json);
		}

		/// <summary>
		/// Same shape as TrySaveRunFile, but the versioned object becomes a named section of
		/// jsonObj instead of a file.
		/// </summary>
		private static void MergeSaveDataToJObject(JObject jsonObj, RunSaveFile runSaveFile, JToken saveData)
		{
			JObject newJsonObj = new JObject(new JProperty(SAVE_VERSION_ID, runSaveFile.m_Version));
			if (saveData != null)
			{
				newJsonObj.Merge(saveData.ToObject<JObject>());
			}

			jsonObj.Add(runSaveFile.GetName(), newJsonObj);
		}

		/// <summary>
		/// With isValidationOnly true, each section is only version-checked; otherwise each section
		/// is loaded into its target. It returns true only when the final verdict is SAVE_IS_VALID.
		/// </summary>
		public static bool TryLoadRun(bool isValidationOnly)
		{
			ResetSaveValidationState();
			if(isValidationOnly)
			{
				// The sub-save verdict is reset only for validation passes, so a real load
				// inherits whatever the combat, inn, altar and embark checks recorded since the
				// last validation pass.
				s_subSaveValidationAction = SaveValidationAction.SAVE_IS_VALID;
			}
			if (GetIsRunLoadDisabled())
			{
				return false;
			}
			// A folder from the editor preference is taken only if it exists on disk; otherwise an
			// error is logged.
			string editorLoadFileUrl = TextBasedEditorPrefs.GetFileUrl(TextBasedEditorPrefsBaseType.LOAD_SAVE_FILE);
			if (!StringUtils.IsNullOrEmpty(editorLoadFileUrl))
			{
				if (Directory.Exists(editorLoadFileUrl))
				{
					RunLoadPath = editorLoadFileUrl;
				}
				else
				{
					Debug.LogError("Editor Pref load save file");
				}
			}
			// Clears both paths and searches the newest run folder. Along the way it can delete
			// newer unusable Save_ folders and raise the verdict to DONT_LOAD.
			TrySetRunLoadPathToMostRecentValidRunSaveFile();
			// Only NO_SAVE or SAVE_IS_VALID are treated as loadable, and only when a folder was
			// found.
			if (s_saveValidationAction <= SaveValidationAction.SAVE_IS_VALID && !StringUtils.IsNullOrEmpty(RunLoadPath))
			{
				string lastSavePath = "";

				s_saveValidationAction = SaveValidationAction.SAVE_IS_VALID;
				s_saveFailureReason = SaveFailureReason.NO_FAILURE;

				bool disableLoad = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_LOAD_RUN);

				if (disableLoad)
				{
					s_saveValidationAction = SaveValidationAction.DONT_LOAD;
				}
				else
				{
					// Parses SaveNumber and the nested counters from RunLoadPath, so that the next
					// save continues the numbering of the loaded save.
					s_saveValidationAction = CanUpdateRunSaveFolderAndNumber(out lastSavePath);
				}

				if(s_saveValidationAction != SaveValidationAction.DONT_LOAD)
				{
					JObject runFileJson = null;

					string runSaveFilePath = lastSavePath + RunSaveFile.RUN.m_FilePath;

					if (File.Exists(runSaveFilePath))
					{
						runFileJson = JObject.Parse(FileUtils.ReadAllText(runSaveFilePath, true));
					}

					// Merges in the verdict recorded by earlier sub-save checks, which may have
					// come from a separate call.
					if (s_subSaveValidationAction != SaveValidationAction.SAVE_IS_VALID)
					{
						s_saveValidationAction = s_subSaveValidationAction;
					}

					JToken jsonObject = null;

					// Each section is taken from run.json when present; otherwise the loader falls
					// back to a standalone file of that type inside lastSavePath.
					runFileJson?.TryGetValue(RunSaveFile.RANDOM.GetName(), out jsonObject);
					TryLoadRandomContainerFile(lastSavePath, jsonObject as JObject, isValidationOnly);
					
					// The map always has its own file, so it has no run.json section to pass.
					TryLoadMapFile(lastSavePath, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.VERSION.GetName(), out jsonObject);
					TryLoadVersionFile(lastSavePath, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.RUN_VALUES.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.RunValues,lastSavePath, RunSaveFile.RUN_VALUES, jsonObject as JObject, isValidationOnly);
					
					runFileJson?.TryGetValue(RunSaveFile.INVENTORY.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.PlayerInventory, lastSavePath, RunSaveFile.INVENTORY, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.STAGECOACH.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.StageCoach, lastSavePath, RunSaveFile.STAGECOACH, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.GAME_MANAGER.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.GameManager, lastSavePath, RunSaveFile.GAME_MANAGER, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.ACT_OUT_MANAGER.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.ActOutManager, lastSavePath, RunSaveFile.ACT_OUT_MANAGER, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.RUN_MANAGER.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.RunManager, lastSavePath, RunSaveFile.RUN_MANAGER, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.RUN_LOG_MANAGER.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.RunLogManager, lastSavePath, RunSaveFile.RUN_LOG_MANAGER, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.AFFINITY_MANAGER.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.AffinityManager, lastSavePath, RunSaveFile.AFFINITY_MANAGER, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.RUN_OPTIONS.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.RunOptions, lastSavePath, RunSaveFile.RUN_OPTIONS, jsonObject as JObject, isValidationOnly);

					runFileJson?.TryGetValue(RunSaveFile.LOOT_MANAGER.GetName(), out jsonObject);
					TryLoadRunFile(RunBhv.Instance.LootManager, lastSavePath, RunSaveFile.LOOT_MANAGER, jsonObject as JObject, isValidationOnly);

					TryLoadEmbarkFile(lastSavePath, isValidationOnly);

					// During validation, a verdict of BACK_TRACK_INN needs an older save that
					// contains an inn folder; only map formats newer than BACK_TRACK_INN_VERSION
					// can be backtracked that way.
					if(isValidationOnly && s_saveValidationAction == SaveValidationAction.BACK_TRACK_INN)
					{
						if (RunSaveFile.MAP.m_Version > RunSaveFile.BACK_TRACK_INN_VERSION)
						{
							// Searches again with an inn folder filter, which repoints RunLoadPath
							// at that older save when found.
							if (!TrySetRunLoadPathToMostRecentValidRunSaveFile(RunSaveFolder.INN))
							{
								UpdateSaveValidation(SaveValidationAction.INVALIDATE_RUN, SaveFailureReason.MISSING_DATA);
							}
						}
						else
						{
							// Older map formats cannot be backtracked, so the whole run is
							// invalidated as outdated.
							UpdateSaveValidation(SaveValidationAction.INVALIDATE_RUN, SaveFailureReason.VERSION_OUTDATED_OLD);
						}
					}

				}
			}
			else
			{
				UpdateSaveValidation(SaveValidationAction.NO_SAVE, SaveFailureReason.NO_SAVE);
			}
			
			Debug.Log($"Tried to load run save. Validation action: {Enum.GetName(typeof(SaveValidationAction), s_saveValidationAction)} Reason: {Enum.GetName(typeof(SaveFailureReason), s_saveFailureReason)}");

			return (s_saveValidationAction == SaveValidationAction.SAVE_IS_VALID);
		}
		
		/// <summary>
		/// Follows the same path resolution as TryLoadRun but loads only campaign data: actors,
		/// roster and last run score. It does not reset the sub-save verdict.
		/// </summary>
		public static bool TryLoadCampaign(bool isValidationOnly)
		{
			ResetSaveValidationState();
			if (GetIsRunLoadDisabled())
			{
				return false;
			}
			string editorLoadFileUrl = TextBasedEditorPrefs.GetFileUrl(TextBasedEditorPrefsBaseType.LOAD_SAVE_FILE);
			if (!StringUtils.IsNullOrEmpty(editorLoadFileUrl))
			{
				if (Directory.Exists(editorLoadFileUrl))
				{
					RunLoadPath = editorLoadFileUrl;
				}
				else
				{
					Debug.LogError("Editor Pref load save file");
				}
			}
			TrySetRunLoadPathToMostRecentValidRunSaveFile();
			if (s_saveValidationAction <= SaveValidationAction.SAVE_IS_VALID && !StringUtils.IsNullOrEmpty(RunLoadPath))
			{
				string lastSavePath = "";

				s_saveValidationAction = SaveValidationAction.SAVE_IS_VALID;
				s_saveFailureReason = SaveFailureReason.NO_FAILURE;

				bool disableLoad = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_LOAD_RUN);

				if (disableLoad)
				{
					s_saveValidationAction = SaveValidationAction.DONT_LOAD;
				}
				else
				{
					s_saveValidationAction = CanUpdateRunSaveFolderAndNumber(out lastSavePath);
				}

				if(s_saveValidationAction != SaveValidationAction.DONT_LOAD)
				{
					// A non-empty actors folder is preferred; otherwise the single actors file is
					// parsed and passed in together with the folder path.
					string actorFilePath = lastSavePath + RunSaveFolder.ACTORS.GetFolderPath();
					if (Directory.Exists(actorFilePath) && Directory.GetFiles(actorFilePath).Length > 0)
					{
						LibraryActorsInstance.LoadFromJson(actorFilePath, null, isValidationOnly);
					}
					else
					{
						JObject actorJson = null;
						string actorsPath = lastSavePath + RunSaveFile.ACTORS.m_FilePath;
						if (File.Exists(actorsPath))
						{
							actorJson = JsonSerializationUtils.TryParse(File.ReadAllText(actorsPath), false);
							if (actorJson != null)
							{
								LibraryActorsInstance.LoadFromJson(actorFilePath, actorJson, isValidationOnly);
							}
							else
							{
								UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.ACTORS);
							}
						}
						else
						{
							// With no actors data at all the run is invalidated directly, rather
							// than through the file's dependency table.
							UpdateSaveValidation(SaveValidationAction.INVALIDATE_RUN, SaveFailureReason.MISSING_DATA);
						}
					}
					
					JObject campaignFileJson = null;
					
					string campaignSaveFilePath = lastSavePath + RunSaveFile.CAMPAIGN.m_FilePath;

					if (File.Exists(campaignSaveFilePath))
					{
						campaignFileJson = JObject.Parse(File.ReadAllText(campaignSaveFilePath));
					}
					
					

					JToken campaignJsonObject = null;

					campaignFileJson?.TryGetValue(RunSaveFile.ROSTER.GetName(), out campaignJsonObject);
					// Sections missing from campaign.json fall back to standalone files, as in
					// TryLoadRun.
					TryLoadRunFile(CampaignBhv.Instance.Roster,lastSavePath, RunSaveFile.ROSTER, campaignJsonObject as JObject, isValidationOnly);
					
					campaignFileJson?.TryGetValue(RunSaveFile.LAST_RUN_SCORE.GetName(), out campaignJsonObject);
					TryLoadRunFile(CampaignBhv.Instance.LastRunScore,lastSavePath, RunSaveFile.LAST_RUN_SCORE, campaignJsonObject as JObject, isValidationOnly);

					
				}
			}
			else
			{
				UpdateSaveValidation(SaveValidationAction.NO_SAVE, SaveFailureReason.NO_SAVE);
			}
			
			Debug.Log($"Tried to load campaign save. Validation action: {Enum.GetName(typeof(SaveValidationAction), s_saveValidationAction)} Reason: {Enum.GetName(typeof(SaveFailureReason), s_saveFailureReason)}");

			return (s_saveValidationAction == SaveValidationAction.SAVE_IS_VALID);
		}

		/// <summary>
		/// fileJson is the section taken from run.json; when it is null the standalone random file
		/// is read instead. The version is checked only during validation, and a real load applies
		/// the JSON without that check.
		/// </summary>
		private static void TryLoadRandomContainerFile(string lastSavePath, JObject fileJson, bool isValidationOnly)
		{
			if (File.Exists(lastSavePath + RunSaveFile.RANDOM.m_FilePath) || fileJson != null)
			{
				JObject randomJson;
				if (fileJson != null)
				{
					randomJson = fileJson;
				}
				else
				{
					randomJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(lastSavePath + RunSaveFile.RANDOM.m_FilePath), false);
				}

				if (randomJson != null)
				{
					if (!isValidationOnly)
					{
						RandomContainer.LoadFromJson(randomJson, false);
					}
					else
					{
						if (!ValidateRunFileVersion(randomJson, RunSaveFile.RANDOM))
						{
							UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.RANDOM);
						}
					}
				}
			}
			else
			{
				UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.RANDOM);
			}
		}

		/// <summary>
		/// Fails when the map file is missing, unreadable, or has the wrong version during
		/// validation. A real load hands the JSON to the map manager together with the current
		/// verdict.
		/// </summary>
		private static void TryLoadMapFile(string lastSavePath, bool isValidationOnly)
		{
			bool result = File.Exists(lastSavePath + RunSaveFile.MAP.m_FilePath);
			if (result)
			{
				JObject mapJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(lastSavePath + RunSaveFile.MAP.m_FilePath), false);
				if (mapJson != null)
				{
					if (!isValidationOnly)
					{
						MapMgrBhv.SetJsonToLoadFrom(mapJson,s_saveValidationAction);
					}
					else
					{
						result = ValidateRunFileVersion(mapJson, RunSaveFile.MAP);
					}
				}
				else
				{
					result = false;
				}
			}
			if (!result)
			{
				UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.MAP);
			}
		}

		/// <summary>
		/// Does nothing when no embark folder exists. Validation also fails when the next-biome key
		/// is present but holds JSON null. A failure counts as a sub-save failure, and a real load
		/// reads nothing here, since LoadEmbark does that.
		/// </summary>
		private static void TryLoadEmbarkFile(string lastSavePath, bool isValidationOnly)
		{
			if (HasEmbarkSave(lastSavePath))
			{
				bool result = true;
				JObject embarkJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(lastSavePath + RunSaveFile.EMBARK.m_FilePath),
					false);
				if (embarkJson != null)
				{
					if (isValidationOnly)
					{
						result = ValidateRunFileVersion(embarkJson, RunSaveFile.EMBARK);

						if (embarkJson.TryGetValue(EmbarkBhv.NEXT_BIOME_CHOICE_KEY, out var jsonToken) &&
						    jsonToken.Type == JTokenType.Null)
						{
							result = false;
						}
					}
				}
				else
				{
					result = false;
				}

				if (!result)
				{
					UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.EMBARK, true);
				}
			}
		}
		/// <summary>
		/// A real load restores the run counter and run GUID. A missing GUID becomes Guid.Empty,
		/// and a GUID that fails to parse is logged and also becomes Guid.Empty.
		/// </summary>
		private static void TryLoadVersionFile(string lastSavePath, JObject fileJson, bool isValidationOnly)
		{
			bool result = File.Exists(lastSavePath + RunSaveFile.VERSION.m_FilePath);
			if (result || fileJson != null)
			{
				JObject versionJson;
				if (fileJson != null)
				{
					versionJson = fileJson;
				}
				else
				{
					versionJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(lastSavePath + RunSaveFile.VERSION.m_FilePath), false);
				}
				
				if (versionJson != null)
				{
					if (!isValidationOnly)
					{
						if(versionJson[RUN_COUNT_ID] != null)
						{
							s_runCounter = versionJson[RUN_COUNT_ID].Value<int>();
						}
						if (versionJson[RUN_GUID_ID] == null)
						{
							s_runGuid = Guid.Empty;
						}
						else
						{
							try
							{
								s_runGuid = Guid.Parse(versionJson[RUN_GUID_ID].Value<string>());
							}
							catch(Exception e)
							{
								Debug.LogWarning(@"Failed to parse run GUID: " + e);
								s_runGuid = Guid.Empty;
							}
						}
					}
					else
					{
						result = ValidateRunFileVersion(versionJson, RunSaveFile.VERSION);
					}
				}
				else
				{
					result = false;
				}
			}
			
			if (!result)
			{
				UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.VERSION);
			}
		}

		/// <summary>
		/// Unlike the random loader, this always checks the version before loading. A missing or
		/// unparsable file reports MISSING_DATA, while a version mismatch reports the reason set by
		/// ValidateRunFileVersion.
		/// </summary>
		private static void TryLoadRunFile<T>(T target, string lastSavePath, RunSaveFile saveFileType, JObject runFileJson, bool isValidationOnly) where T : IRunSaveFileTarget
		{
			string saveFilePath = lastSavePath + saveFileType.m_FilePath;

			bool result = File.Exists(saveFilePath) || runFileJson != null;
			// Set before any check, because ValidateRunFileVersion only changes the reason on a
			// version mismatch.
			saveFileType.m_SaveFailureReason = SaveFailureReason.MISSING_DATA;
			if (result)
			{
				JObject fileJson;

				if (runFileJson != null)
				{
					fileJson = runFileJson;
				}
				else
				{
					fileJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(saveFilePath), false);
				}

				if (fileJson != null)
				{
					if (ValidateRunFileVersion(fileJson, saveFileType))
					{
						if (!isValidationOnly)
						{
							target.LoadFromJson(fileJson);
						}
					}
					else
					{
						result = false;
					}
				}
				else
				{
					result = false;
				}
			}
			// File types whose missing action is RESET_FILE never raise the verdict; their target
			// is just left unloaded.
			if (!result && saveFileType.m_MissingSaveValidationAction != SaveValidationAction.RESET_FILE)
			{
				UpdateSaveValidationForMissingOrInvalidRunSaveFile(saveFileType);
			}
		}
		/// <summary>
		/// Example: if the type expects version 3, a stored 2 gives VERSION_OUTDATED_OLD and a
		/// stored 4 gives VERSION_OUTDATED_NEW. A file with no Version property passes only if the
		/// expected version is at most DEFAULT_RUN_SAVE_FILE_VERSION. The LOAD_OLD_VERSION_SAVES
		/// preference skips every check.
		/// </summary>
		private static bool ValidateRunFileVersion(JObject jsonObject, RunSaveFile saveFileType)
		{
			bool result = true;
			if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.LOAD_OLD_VERSION_SAVES))
			{
				if (jsonObject.TryGetValue(SAVE_VERSION_ID, out var version))
				{
					int versionNum = (int)version;
					if (saveFileType.m_Version > versionNum)
					{
						result = false;
						saveFileType.m_SaveFailureReason = SaveFailureReason.VERSION_OUTDATED_OLD;
					}
					else if (saveFileType.m_Version < versionNum)
					{
						result = false;
						saveFileType.m_SaveFailureReason = SaveFailureReason.VERSION_OUTDATED_NEW;
					}
				}
				else if(saveFileType.m_Version > RunSaveFile.DEFAULT_RUN_SAVE_FILE_VERSION)
				{
					result = false;
					saveFileType.m_SaveFailureReason = SaveFailureReason.VERSION_OUTDATED_OLD;
				}
			}
			return result;
		}

		/// <summary>
		/// Called when a new run folder is chosen, before that folder is created, so only earlier
		/// runs are counted. The newest numOldSavesToKeep timestamped run folders are kept, and
		/// zipped if the preference is set; the rest are deleted on background tasks.
		/// </summary>
		static void DeleteOldRunSaves()
		{
			if (GetIsRunSaveDisabled())
			{
				return;
			}

			int numOldSavesToKeep = TextBasedEditorPrefs.GetInt(TextBasedEditorPrefsBaseType.NUMBER_OF_OLD_SAVES_TO_KEEP);
			bool zipOldSaves = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ZIP_OLD_SAVES);
			
			DirectoryInfo rootDir = new DirectoryInfo(GetRunSavesRootPath(false));
			if (rootDir.Exists)
			{
				List<DirectoryInfo> files = new List<DirectoryInfo>(rootDir.GetDirectories());

				{
					// Delete/zip old saves
					files.Sort((DirectoryInfo lhs, DirectoryInfo rhs) =>
					{
						// Sorting descending puts the newest timestamp first. For example, with a
						// keep count of 2 and folders A < B < C, C and B are kept and A is
						// deleted.
						return rhs.Name.CompareTo(lhs.Name);
					});

					int iSave = 0;
					int count = files.Count;
					DateTime result;
					for (int i = 0; i < count; ++i)
					{
						// Folders whose names are not timestamps are neither counted nor deleted.
						if (DateTime.TryParseExact(files[i].Name, SAVE_TIMESTAMP_FORMAT,
							    CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
						{
							if (iSave < numOldSavesToKeep)
							{
								++iSave;
								if (zipOldSaves)
								{
									var directoryToArchive = files[i];
									// Asynchronously zip and delete
									Task.Run(() =>
									{
										bool canDelete = false;
										try
										{
											// Timestamp names contain no dot, so this appends
											// ".zip" next to the folder, which the archive pass
											// below recognises.
											string zipArchive = Path.ChangeExtension(directoryToArchive.FullName, "zip");
											ZipFile.CreateFromDirectory(directoryToArchive.FullName, zipArchive, CompressionLevel.Fastest, true);
											Debug.Log($"Successfully compressed {directoryToArchive.FullName}");
											canDelete = true;
										}
										catch (Exception e)
										{
											Debug.LogError($"Failed to zip save directory:{directoryToArchive.FullName}\n{e.Message}\n{e.StackTrace}");
										}
										// The folder is removed only after its archive was created
										// without error.
										if (canDelete)
										{
											directoryToArchive.Delete(true);
										}
									});
								}
							}
							else
							{
								var directoryToDelete = files[i];
								// Asynchronously delete
								Task.Run(() =>
								{
									try
									{
										directoryToDelete.Delete(true);
										Debug.Log($"Successfully Deleted {directoryToDelete.FullName}");
									}
									catch(Exception e)
									{
										Debug.LogError($"Failed to delete save directory:{directoryToDelete.FullName}\n{e.Message}\n{e.StackTrace}");
									}
								});
							}
						}
					}
				}

				List<FileInfo> archives = new List<FileInfo>(rootDir.GetFiles());
				{
					// Delete old archives
					archives.Sort((FileInfo lhs, FileInfo rhs) =>
					{
						return rhs.Name.CompareTo(lhs.Name);
					});

					int iSave = 0;
					int count = archives.Count;
					DateTime result;
					for (int i = 0; i < count; ++i)
					{
						var file = archives[i];
						// Archives get their own keep count, matched by a .zip extension and a
						// timestamp name, newest first.
						if (file.Extension.ToLowerInvariant() == ".zip" && DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file.Name),
							 SAVE_TIMESTAMP_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
						{
							if (iSave < numOldSavesToKeep)
							{
								++iSave;
							}
							else
							{
								// Asynchronously delete
								Task.Run(() => 
								{
									try
									{
										file.Delete();
										Debug.Log($"Successfully Deleted {file.FullName}");
									}
									catch (Exception e)
									{
										Debug.LogError($"Failed to delete save archive {file.FullName}\n{e.Message}\n{e.StackTrace}");
									}
								});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds each profile's path from its GUID without the demo suffix that
		/// GetCurrentProfileRunSavesPath may add.
		/// </summary>
		static void ShortenAllRunSavesForAllProfiles()
		{
			int numProfiles = ProfileBhv.Instance.GetNumberOfProfiles();
			for (int i = 0; i < numProfiles; ++i)
			{
				var profile = ProfileBhv.Instance.GetProfileAtIndex(i);
				if (profile == null)
					continue;

				ShortenRunSaves(PROFILES_SAVE_ROOT_PATH + "/" + ProfileBhv.GetProfileRunSavesDirectoryName(profile.ProfileGuid));
			}
		}

		/// <summary>
		/// Counts are gathered on the calling thread so the background pass in ShortenRunSaves does
		/// not list directories again before deciding.
		/// </summary>
		private struct SaveDirInfo
		{
			public DirectoryInfo dirInfo;
			public int subSaveCount;
			public int fileCount;
			public bool doNotDelete;

			public SaveDirInfo(DirectoryInfo info)
			{
				dirInfo = info;
				subSaveCount = 0;
				fileCount = 0;
				doNotDelete = false;
			}
		}

		/// <summary>
		/// Trims only the newest timestamped run inside runSavesPath. The newest inn save is always
		/// kept; after that, node saves are kept newest first until 4 saves or 200 JSON files are
		/// used up, and the rest are deleted in the background.
		/// </summary>
		static void ShortenRunSaves(string runSavesPath)
		{
			if (!Directory.Exists(runSavesPath))
				return;

			string[] dirs = Directory.GetDirectories(runSavesPath);
			if (dirs.Length == 0)
				return;

			// Same ordering as in GetMostRecentValidRunSaveFile; non-timestamp names are skipped
			// by the loop below.
			Array.Sort(dirs, StringComparer.InvariantCulture); // This yyMMdd naming convention puts oldest first

			// Find the most recent valid directory
			// Only focusing on a single directory for now. This directory is expected to be the run that we are currently resuming
			int mostRecentIdx = (dirs.Length - 1);
			while (mostRecentIdx >= 0 && !IsValidRunSaveDirectoryOrFile(dirs[mostRecentIdx]))
				--mostRecentIdx;

			if (mostRecentIdx < 0)
				return;

			// Roll through the sub saves, most recent first, and delete the rest once the amount of saves
			// or json files allowed has been used up.
			int savesRemaining = MAX_USER_REPORT_POST_INN_SAVES;
			// The inn reservation below already takes from these budgets. For example, with an inn
			// save the budget drops to 3, so the first two plain saves are kept and the third
			// brings it to 0 and is deleted.
			int filesRemaining = MAX_INDIVIDUAL_SAVE_FILES;
			List<DirectoryInfo> subDirs = new List<DirectoryInfo>(new DirectoryInfo(dirs[mostRecentIdx]).GetDirectories());
			subDirs.Sort((DirectoryInfo lhs, DirectoryInfo rhs) =>
			{
				return rhs.Name.CompareTo(lhs.Name);
			});

			var saveDirInfos = new List<SaveDirInfo>();
			bool foundInnSave = false;
			foreach (var info in subDirs)
			{
				if(info.Name.Contains(SAVE_FOLDER_NAME))
				{
					var dirInfoStruct = new SaveDirInfo(info);
					
					// Counts JSON files at every depth, so grouped folders are charged for all of
					// their nested saves.
					dirInfoStruct.fileCount = Directory.GetFiles(info.FullName, $"*{JSON_FILE_TYPE}", SearchOption.AllDirectories).Length;
					// A non-zero count marks a grouped combat, altar or embark folder, which is
					// trimmed from the inside rather than deleted while budget remains.
					dirInfoStruct.subSaveCount = Directory.GetDirectories(info.FullName, $"{SAVE_FOLDER_NAME}*").Length;

					// Do not delete the most recent inn save
					if (!foundInnSave && HasInnSavePath(info.FullName))
					{
						// Only the first inn folder met, which is the newest, is protected.
						dirInfoStruct.doNotDelete = true;
						foundInnSave = true;
						--savesRemaining;
						filesRemaining -= dirInfoStruct.fileCount;
					}

					saveDirInfos.Add(dirInfoStruct);
				}
			}

			EventShortenRunSavesStarted.Trigger();

			Task.Run(() =>
			{
				foreach (var saveDirInfo in saveDirInfos)
				{
					// Once either budget is gone, every remaining unprotected folder is deleted,
					// grouped folders included.
					if (savesRemaining > 0 && filesRemaining > 0)
					{
						if (saveDirInfo.subSaveCount > 0)
						{
							int saveNum;
							// Only consider the sub save directories in named amounts
							int iSaveNameStart = saveDirInfo.dirInfo.Name.LastIndexOf(SAVE_FOLDER_NAME);
							// Reads the four digits after the last Save_; the folder is trimmed
							// only if they parse.
							if (ParseInvariantUtils.TryParse(saveDirInfo.dirInfo.Name.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER), out saveNum))
							{
								int numSavesCount = ShortenIfCombatSave(saveDirInfo.dirInfo.FullName, MAX_USER_REPORT_SAVES_PER_COMBAT, ref filesRemaining);
								// The budget drops by the nested count minus the number kept. For
								// example, 6 nested saves with 4 kept takes 2.
								savesRemaining -= saveDirInfo.subSaveCount - numSavesCount;
							}
						}
						else if (!saveDirInfo.doNotDelete)
						{
							// The folder is counted first and deleted if it used up the last of
							// either budget.
							--savesRemaining;
							filesRemaining -= saveDirInfo.fileCount;
							if (savesRemaining <= 0 || filesRemaining <= 0)
							{
								try
								{
									FileUtils.DeleteDirectory(saveDirInfo.dirInfo);
								}
								catch (Exception)
								{
									Debug.LogError("Could not delete save named " + saveDirInfo.dirInfo.FullName);
								}
							}
						}
					}
					else if (!saveDirInfo.doNotDelete)
					{
						try
						{
							FileUtils.DeleteDirectory(saveDirInfo.dirInfo);
						}
						catch (Exception)
						{
							Debug.LogError("Could not delete save named " + saveDirInfo.dirInfo.FullName);
						}
					}
				}

				// Fired on the worker thread after every deletion attempt has finished.
				EventShortenRunSavesCompleted.Trigger();
			});
		}

		/// <summary>
		/// Keeps the newest nested Save_ folders while fewer than maxSubDirsAllowed are kept and
		/// the file budget stays above zero after counting them, and deletes the rest. Sub-folders
		/// without Save_ in their name are left alone. It throws if the source folder is missing.
		/// </summary>
		static int ShortenIfCombatSave(string sourceDirName, int maxSubDirsAllowed, ref int filesRemaining)
		{
			int numSubDirCopied = 0;
			DirectoryInfo info = new DirectoryInfo(sourceDirName);

			if (!info.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}
			List<DirectoryInfo> saveDirInfos = new List<DirectoryInfo>(info.GetDirectories());
			saveDirInfos.Sort((DirectoryInfo lhs, DirectoryInfo rhs) =>
			{
				return rhs.Name.CompareTo(lhs.Name);
			});
			foreach (var subDir in saveDirInfos)
			{
				if (subDir.Name.Contains(SAVE_FOLDER_NAME))
				{
					// Count max json files within directory
					int numFiles = Directory.GetFiles(subDir.FullName, $"*{JSON_FILE_TYPE}", SearchOption.AllDirectories).Length;
					// Keep saves up to max amount
					if (numSubDirCopied < maxSubDirsAllowed && filesRemaining - numFiles > 0)
					{
						// The comparison is strict, so a folder that would bring filesRemaining to
						// exactly 0 is deleted.
						++numSubDirCopied;
						filesRemaining -= numFiles;
					}
					else
					{
						// Delete otherwise
						FileUtils.DeleteDirectory(subDir);
					}
				}
			}

			// take into account for valid source direction per save folder
			numSubDirCopied = Mathf.Max(numSubDirCopied,1); 
			// At least 1 is returned even when everything inside was deleted.
			return numSubDirCopied;
		}
		
		/// <summary>
		/// Recovers counters from RunLoadPath. For example, ".../Save_0005_Combat/Save_0003" sets
		/// SaveNumber 5 and, because a combat file exists there, CombatSaveNumber 3. A path with
		/// one Save_ only sets SaveNumber. A path with none is treated as a run folder and
		/// searched.
		/// </summary>
		static SaveValidationAction CanUpdateRunSaveFolderAndNumber(out string lastSavePath)
		{
			lastSavePath = "";

			int subsaveNameCount = Regex.Matches(RunLoadPath, $"{SAVE_FOLDER_NAME}").Count;
			if (subsaveNameCount == 2)
			{
				int iSaveNameStart = RunLoadPath.IndexOf(SAVE_FOLDER_NAME);

				 ParseInvariantUtils.TryParse(RunLoadPath.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER),
					out SaveNumber);

				// Which counter receives the second number depends on which mode file exists in
				// that nested folder, checked altar first, then combat, then embark.
				if (File.Exists(RunLoadPath + RunSaveFile.ALTAR_OF_HOPE.m_FilePath))
				{
					iSaveNameStart = RunLoadPath.IndexOf(SAVE_FOLDER_NAME, iSaveNameStart + SAVE_FOLDER_NAME.Length);

					ParseInvariantUtils.TryParse(RunLoadPath.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER),
						out AltarOfHopeSaveNumber);
				}
				else if (File.Exists(RunLoadPath + RunSaveFile.COMBAT.m_FilePath))
				{
					iSaveNameStart = RunLoadPath.IndexOf(SAVE_FOLDER_NAME, iSaveNameStart + SAVE_FOLDER_NAME.Length);

					ParseInvariantUtils.TryParse(RunLoadPath.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER),
						out CombatSaveNumber);
				}
				else if(File.Exists(RunLoadPath + RunSaveFile.EMBARK.m_FilePath))
				{
					iSaveNameStart = RunLoadPath.IndexOf(SAVE_FOLDER_NAME, iSaveNameStart + SAVE_FOLDER_NAME.Length);

					ParseInvariantUtils.TryParse(RunLoadPath.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER),
						out EmbarkSaveNumber);
				}
				lastSavePath = RunLoadPath;
			}
			else if (subsaveNameCount == 1)
			{
				int iSaveNameStart = RunLoadPath.LastIndexOf(SAVE_FOLDER_NAME);

				 ParseInvariantUtils.TryParse(RunLoadPath.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER),
					out SaveNumber);

				lastSavePath = RunLoadPath;
			}
			else
			{
				// A run folder with no usable save clears both paths and the counters and reports
				// DONT_LOAD with MISSING_DATA.
				lastSavePath = GetMostRecentNodeRunSaveFile(RunLoadPath);
				if (StringUtils.IsNullOrEmpty(lastSavePath))
				{
					Debug.LogError($"Couldn't find proper folder to load from at {RunLoadPath}");
					ClearRunSaveLoadPath();
					SaveNumber = 0;
					ResetCombatSaveFolder();
					s_saveFailureReason = SaveFailureReason.MISSING_DATA;
					return SaveValidationAction.DONT_LOAD;
				}
			}
			return SaveValidationAction.SAVE_IS_VALID;
		}
		/// <summary>
		/// Walks the run's Save_ folders newest first and returns the first usable one, descending
		/// into grouped folders. It then deletes every Save_ folder numbered above the chosen one,
		/// so newer unusable saves are removed for good. Returns "" when nothing is usable.
		/// </summary>
		public static string GetMostRecentNodeRunSaveFile(string nodeSaveFolderUrl, RunSaveFolder folder = null)
		{
			string foundPath = "";
			// Saved so that candidates rejected by the folder filter do not leave their validation
			// errors behind.
			SaveValidationAction prevSaveValidationAction = s_saveValidationAction;
			SaveFailureReason prevFailureReason = s_saveFailureReason;
			List<DirectoryInfo> files = new List<DirectoryInfo>(new DirectoryInfo(nodeSaveFolderUrl).GetDirectories());
			{
				files.Sort((DirectoryInfo lhs, DirectoryInfo rhs) =>
				{
					return rhs.Name.CompareTo(lhs.Name);
				});
			}
			bool containsSubSaveFolder = false;
			foreach (var subSave in files)
			{
				containsSubSaveFolder = false;
				if (subSave.Name.Contains(SAVE_FOLDER_NAME))
				{
					int iSaveNameStart = subSave.Name.LastIndexOf(SAVE_FOLDER_NAME);

					// SaveNumber is overwritten for every candidate that parses, so after the loop
					// it holds the chosen save's number, which the delete pass below compares
					// against.
					if (ParseInvariantUtils.TryParse(
						subSave.Name.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER), out SaveNumber))
					{
						bool isValid = false;
						// A grouped folder counts as usable if any nested save in it is valid;
						// that check itself deletes invalid nested saves.
						if (FolderContainsSaveFolders(subSave.FullName))
						{
							if (!StringUtils.IsNullOrEmpty(GetMostRecentGroupedSaveFile(subSave.FullName)))
							{
								isValid = true;
								containsSubSaveFolder = true;
							}
						}
						else
						{
							// For a plain folder this check may raise the verdict to DONT_LOAD.
							isValid = IsValidRunSubSaveDirectory(subSave.FullName);
						}
						
						if (isValid)
						{
							if (folder != null)
							{
								// With a filter, such as the inn folder during backtracking, a
								// usable save without that sub-folder is skipped and the previous
								// verdict is restored.
								if (Directory.Exists(subSave + folder.GetFolderPath()))
								{
									foundPath = subSave.FullName;
									break;
								}
								else
								{
									s_saveValidationAction = prevSaveValidationAction;
									s_saveFailureReason = prevFailureReason;
									continue;
								}
							}
							
							foundPath = subSave.FullName;
							// Errors recorded while rejecting newer saves are cleared once a
							// usable one is found.
							ResetSaveValidationState();
							break;
						}
						else
						{	
							if (folder != null)
							{
								s_saveValidationAction = prevSaveValidationAction;
								s_saveFailureReason = prevFailureReason;
							}
						}
					}
				}
			}
			if (containsSubSaveFolder && !StringUtils.IsNullOrEmpty(foundPath))
			{
				// Resolves the grouped folder to its newest valid nested save and sets the
				// matching nested counter.
				foundPath = GetMostRecentGroupedSaveFile(foundPath);
				if (!StringUtils.IsNullOrEmpty(foundPath))
				{
					ResetSaveValidationState();
				}
			}
			if(!StringUtils.IsNullOrEmpty(foundPath))
			{
				foreach (var subSave in files)
				{
					if (subSave.Name.Contains(SAVE_FOLDER_NAME))
					{
						int iSaveNameStart = subSave.Name.LastIndexOf(SAVE_FOLDER_NAME);
						int loadedSaveNumber;
						if (ParseInvariantUtils.TryParse(
							subSave.Name.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER), out loadedSaveNumber))
						{
							// Deletes saves newer than the chosen one, including valid ones that
							// were skipped by the filter.
							if (loadedSaveNumber > SaveNumber)
							{
								Directory.Delete(subSave.FullName, true);
							}
						}
					}
				}
			}

			return foundPath;
		}
		/// <summary>
		/// Returns the newest valid nested Save_ folder and sets the combat, altar or embark
		/// counter from the mode file it contains. Invalid nested saves newer than it are deleted,
		/// and "" is returned when none is valid.
		/// </summary>
		public static string GetMostRecentGroupedSaveFile(string saveFolderUrl)
		{
			string foundPath = "";
			List<DirectoryInfo> files = new List<DirectoryInfo>(new DirectoryInfo(saveFolderUrl).GetDirectories());
			{
				files.Sort((DirectoryInfo lhs, DirectoryInfo rhs) =>
				{
					return rhs.Name.CompareTo(lhs.Name);
				});
			}
			
			foreach (var subSave in files)
			{
				if (subSave.Name.Contains(SAVE_FOLDER_NAME))
				{
					int iSaveNameStart = subSave.Name.LastIndexOf(SAVE_FOLDER_NAME);
					int loadedSavedNumber;
					if (ParseInvariantUtils.TryParse(
						subSave.Name.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER), out loadedSavedNumber))
					{
						bool isValid = IsValidRunSubSaveDirectory(subSave.FullName);
						if (isValid)
						{
							foundPath = subSave.FullName;
							if (File.Exists(subSave + RunSaveFile.ALTAR_OF_HOPE.m_FilePath))
							{
								AltarOfHopeSaveNumber = loadedSavedNumber;
							}
							else if (File.Exists(subSave + RunSaveFile.COMBAT.m_FilePath))
							{
								CombatSaveNumber = loadedSavedNumber;
							}
							else if (File.Exists(subSave + RunSaveFile.EMBARK.m_FilePath))
							{
								EmbarkSaveNumber = loadedSavedNumber;
							}
							break;
						}
						else
						{
							Directory.Delete(subSave.FullName, true);
						}
					}
				}
			}
			return foundPath;
		}

		/// <summary>
		/// True as soon as any sub-folder name has Save_ followed by four characters that parse as
		/// a number; this separates grouped folders from plain node saves.
		/// </summary>
		public static bool FolderContainsSaveFolders(string folderUrl)
		{
			if(string.IsNullOrEmpty(folderUrl))
			{
				return false;
			}
			List<DirectoryInfo> files = new List<DirectoryInfo>(new DirectoryInfo(folderUrl).GetDirectories());
			{
				files.Sort((DirectoryInfo lhs, DirectoryInfo rhs) =>
				{
					return rhs.Name.CompareTo(lhs.Name);
				});
			}
			
			foreach (var subSave in files)
			{
				if (subSave.Name.Contains(SAVE_FOLDER_NAME))
				{
					int iSaveNameStart = subSave.Name.LastIndexOf(SAVE_FOLDER_NAME);
					int loadSaveNumber;
					if (ParseInvariantUtils.TryParse(
						subSave.Name.Substring(iSaveNameStart + SAVE_FOLDER_NAME.Length, LENGTH_OF_SAVE_NUMBER), out loadSaveNumber))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Setting a nested counter to zero means the next save in that mode opens a new outer
		/// Save_ folder, because UpdateSaveFolderAndNumber bumps SaveNumber only when the counter
		/// is zero.
		/// </summary>
		public static void ResetAltarOfHopeSaveFolder()
		{
			AltarOfHopeSaveNumber = 0;
		}
		public static void ResetCombatSaveFolder()
		{
			CombatSaveNumber = 0;
		}

		public static void ResetEmbarkSaveFolder()
		{
			EmbarkSaveNumber = 0;
		}
		/// <summary>
		/// The combat folder must be created because its presence is what HasCombatSave and
		/// GetGameModeTypeFromSave detect.
		/// </summary>
		static void SaveCombat(string saveDirPath)
		{
			Directory.CreateDirectory(saveDirPath + RunSaveFolder.COMBAT.GetFolderPath());
			TrySaveRunFile(saveDirPath + RunSaveFile.COMBAT.m_FilePath, RunSaveFile.COMBAT, CombatBhv.Instance.SaveToJson());
			TrySaveRunFile(saveDirPath + RunSaveFile.COMBAT_SCENARIO_DATA.m_FilePath, RunSaveFile.COMBAT_SCENARIO_DATA, RunBhv.Instance.CombatScenarioData.SaveToJson());
		}

		/// <summary>
		/// Reuses the path and counter parsing of CanUpdateRunSaveFolderAndNumber, so it must run
		/// after RunLoadPath has been set. Failures are recorded as a sub-save verdict for the next
		/// TryLoadRun.
		/// </summary>
		public static void TryLoadCombat(bool isValidationOnly)
		{
			if (GetIsRunLoadDisabled())
			{
				return;
			}
			string lastSavePath = "";
			if (CanUpdateRunSaveFolderAndNumber(out lastSavePath) != SaveValidationAction.DONT_LOAD)
			{
				bool result = File.Exists(lastSavePath + RunSaveFile.COMBAT.m_FilePath);
				if (result)
				{
					JObject combatJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(lastSavePath + RunSaveFile.COMBAT.m_FilePath), false);
					if (combatJson != null)
					{
						if (ValidateRunFileVersion(combatJson, RunSaveFile.COMBAT))
						{
							if (!isValidationOnly)
							{
								CombatBhv.Instance.LoadFromJson(combatJson);
							}
						}
						else
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
				}
				if (!result)
				{
					UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.COMBAT, true);
				}
			}
		}

		/// <summary>
		/// Returns true only when the scenario data parsed and was handed to the run. If the
		/// scenario JSON parses but yields no scenario data, it returns false without changing the
		/// verdict.
		/// </summary>
		public static bool LoadCombatScenarioData()
		{
			bool result = false;
			if (GetIsRunLoadDisabled())
			{
				return false;
			}
			string lastSavePath = "";
			if (CanUpdateRunSaveFolderAndNumber(out lastSavePath) != SaveValidationAction.DONT_LOAD)
			{
				bool isValid = File.Exists(lastSavePath + RunSaveFile.COMBAT_SCENARIO_DATA.m_FilePath);
				if (isValid)
				{
					JObject combatScenarioDataJson = JsonSerializationUtils.TryParse(
						FileUtils.ReadAllText(lastSavePath + RunSaveFile.COMBAT_SCENARIO_DATA.m_FilePath), false);
					if (combatScenarioDataJson != null)
					{
						CombatScenarioData combatScenarioData = CombatScenarioData.FromJson(combatScenarioDataJson);
						if (combatScenarioData != null)
						{
							result = true;
							RunBhv.Instance.SetCombatScenario(combatScenarioData, true);
						}
					}
					else
					{
						isValid = false;
					}
				}
				if (!isValid)
				{
					UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.COMBAT_SCENARIO_DATA);
				}
			}

			return result;
		}

		/// <summary>
		/// Presence of the combat folder alone decides this; it reports false while run loading is
		/// disabled.
		/// </summary>
		public static bool HasCombatSave(string saveFilePath)
		{
			bool result = false;
			if (!GetIsRunLoadDisabled())
			{
				result = Directory.Exists(saveFilePath + RunSaveFolder.COMBAT.GetFolderPath());
			}
			return result;
		}

		/// <summary>
		/// The inn folder created here is what backtracking to an inn looks for.
		/// </summary>
		static void SaveInn(string saveDirPath)
		{
			Directory.CreateDirectory(saveDirPath + RunSaveFolder.INN.GetFolderPath());
			TrySaveRunFile(saveDirPath + RunSaveFile.INN.m_FilePath, RunSaveFile.INN, InnBhv.Instance.SaveToJson());
		}

		/// <summary>
		/// Follows the same pattern as TryLoadCombat, for the inn file.
		/// </summary>
		public static void TryLoadInn(bool isValidationOnly)
		{
			if (GetIsRunLoadDisabled())
			{
				return;
			}
			string lastSavePath = "";
			if (CanUpdateRunSaveFolderAndNumber(out lastSavePath) != SaveValidationAction.DONT_LOAD)
			{
				bool result = File.Exists(lastSavePath + RunSaveFile.INN.m_FilePath);
				if (result)
				{
					JObject innJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(lastSavePath + RunSaveFile.INN.m_FilePath), false);
					if (innJson != null)
					{
						if (ValidateRunFileVersion(innJson, RunSaveFile.INN))
						{
							if (!isValidationOnly)
							{
								InnBhv.Instance.LoadFromJson(innJson);
							}
						}
						else
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
				}
				if (!result)
				{
					UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.INN, true);
				}
			}
		}
		public static bool HasInnSave(string saveFilePath)
		{
			bool result = false;
			if (!GetIsRunLoadDisabled())
			{
				result = HasInnSavePath(saveFilePath);
			}
			return result;
		}

		/// <summary>
		/// Skips the load-disabled check, so ShortenRunSaves can protect the newest inn save
		/// regardless of that switch.
		/// </summary>
		public static bool HasInnSavePath(string saveFilePath)
		{
			return Directory.Exists(saveFilePath + RunSaveFolder.INN.GetFolderPath());
		}

		/// <summary>
		/// Nothing is written, not even the folder, unless the altar system is active, so an
		/// inactive altar leaves no altar save to detect.
		/// </summary>
		static void SaveAltarOfHope(string saveDirPath)
		{
			if(!AltarOfHopeBhv.Instance.HasActiveSystem)
			{
				return;
			}
			Directory.CreateDirectory(saveDirPath + RunSaveFolder.ALTAR_OF_HOPE.GetFolderPath());
			TrySaveRunFile(saveDirPath + RunSaveFile.ALTAR_OF_HOPE.m_FilePath, RunSaveFile.ALTAR_OF_HOPE, AltarOfHopeBhv.Instance.SaveToJson());
		}

		/// <summary>
		/// Follows the same pattern as TryLoadCombat, for the altar file.
		/// </summary>
		public static void TryLoadAltarOfHope(bool isValidationOnly)
		{
			if (GetIsRunLoadDisabled())
			{
				return;
			}
			string lastSavePath = "";
			if (CanUpdateRunSaveFolderAndNumber(out lastSavePath) != SaveValidationAction.DONT_LOAD)
			{
				bool result = File.Exists(lastSavePath + RunSaveFile.ALTAR_OF_HOPE.m_FilePath);
				if (result)
				{
					JObject altarOfHopeJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(lastSavePath + RunSaveFile.ALTAR_OF_HOPE.m_FilePath),
						false);
					if (altarOfHopeJson != null)
					{
						if (ValidateRunFileVersion(altarOfHopeJson, RunSaveFile.ALTAR_OF_HOPE))
						{
							if (!isValidationOnly)
							{
								AltarOfHopeBhv.Instance.LoadFromJson(altarOfHopeJson);
							}
						}
						else
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
				}
				if (!result)
				{
					UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.ALTAR_OF_HOPE, true);
				}
			}
		}
		
		public static bool HasAltarOfHopeSave(string saveFilePath)
		{
			bool result = false;
			if (!GetIsRunLoadDisabled())
			{
				result = HasAltarOfHopeSavePath(saveFilePath);
			}
			return result;
		}
		public static bool HasAltarOfHopeSavePath(string saveFilePath)
		{
			return Directory.Exists(saveFilePath + RunSaveFolder.ALTAR_OF_HOPE.GetFolderPath());
		}

		/// <summary>
		/// Without a started embark no folder is created, so HasEmbarkSave stays false.
		/// </summary>
		static void SaveEmbark(string saveDirPath)
		{
			if(!EmbarkBhv.Instance.EmbarkIsStarted)
			{
				return;
			}
			Directory.CreateDirectory(saveDirPath + RunSaveFolder.EMBARK.GetFolderPath());
			TrySaveRunFile(saveDirPath + RunSaveFile.EMBARK.m_FilePath, RunSaveFile.EMBARK, EmbarkBhv.Instance.SaveToJson());
		}

		/// <summary>
		/// Unlike the other mode loaders, this does not check the file's version before loading.
		/// </summary>
		public static void LoadEmbark()
		{
			if (GetIsRunLoadDisabled())
			{
				return;
			}
			string lastSavePath = "";
			if (CanUpdateRunSaveFolderAndNumber(out lastSavePath) != SaveValidationAction.DONT_LOAD)
			{
				bool result = File.Exists(lastSavePath + RunSaveFile.EMBARK.m_FilePath);
				if (result)
				{
					JObject embarkJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(lastSavePath + RunSaveFile.EMBARK.m_FilePath), false);
					if (embarkJson != null)
					{
						EmbarkBhv.Instance.LoadFromJson(embarkJson);
					}
					else
					{
						result = false;
					}
				}
				if (!result)
				{
					UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.EMBARK);
				}
			}
		}

		public static bool HasEmbarkSave(string saveFilePath)
		{
			bool result = false;
			if (!GetIsRunLoadDisabled())
			{
				result = HasEmbarkSavePath(saveFilePath);
			}
			return result;
		}

		public static bool HasEmbarkSavePath(string saveFilePath)
		{
			return Directory.Exists(saveFilePath + RunSaveFolder.EMBARK.GetFolderPath());
		}

		/// <summary>
		/// Any debug systems installer disables all saving and loading, except in demo builds.
		/// </summary>
		private static bool GetIsSaveLoadDisabled()
		{
			return ((CombatSystemsInstaller.IsDebug || InnSystemsInstaller.IsDebug || AltarOfHopeSystemsInstaller.IsDebug) && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.IS_DEMO_BUILD));
		}

		/// <summary>
		/// Each switch below combines the global debug check with its own editor preference.
		/// </summary>
		private static bool GetIsRunSaveDisabled()
		{
			return (GetIsSaveLoadDisabled() || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_SAVE_RUN));
		}

		private static bool GetIsRunLoadDisabled()
		{
			return (GetIsSaveLoadDisabled() || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_LOAD_RUN));
		}

		private static bool GetIsProfileSaveDisabled()
		{
			return (GetIsSaveLoadDisabled() || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_SAVE_PROFILE));
		}

		private static bool GetIsProfileLoadDisabled()
		{
			return (GetIsSaveLoadDisabled() || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_LOAD_PROFILE));
		}

		/// <summary>
		/// Runs at play start, alongside ResetForExpPlayMode, to clear paths and counters left from
		/// a previous session.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		static void Init()
		{
			ClearRunSaveLoadPath();
			RunStartDate = "";
			SaveNumber = 0;
			ResetCombatSaveFolder();
			ResetAltarOfHopeSaveFolder();
			ResetEmbarkSaveFolder();
		}

		/// <summary>
		/// SaveNumber starts at -1 and the combat counter at 0, so the combat update inside
		/// UpdateSaveFolderAndNumber raises SaveNumber to 0 and the combat counter to 1. Because
		/// both paths were cleared, a new timestamped folder is chosen and old runs are pruned.
		/// </summary>
		public static void StartNewRunSaveFolder()
		{
			ClearRunSaveLoadPath();
			RunStartDate = "";
			SaveNumber = -1;
			ResetCombatSaveFolder();
			ResetAltarOfHopeSaveFolder();
			ResetEmbarkSaveFolder();
			++s_runCounter;
			s_runGuid = Guid.NewGuid();
			UpdateSaveFolderAndNumber(GameModeType.COMBAT);
			if (GetIsRunSaveDisabled())
			{
				return;
			}
			Directory.CreateDirectory(RunSavePath);
		}
		/// <summary>
		/// Stored as a full path so later Contains matches and parent lookups work on a consistent
		/// form; empty input is ignored.
		/// </summary>
		static void SetRunLoadPath(string runLoadPath)
		{
			if(!StringUtils.IsNullOrEmpty(runLoadPath))
			{
				DirectoryInfo info = new DirectoryInfo(runLoadPath);
				if(info != null)
				{
					RunLoadPath = info.FullName;
				}
				else
				{
					Debug.LogErrorFormat("Trying to set RunLoadPath to invalid path");
				}
			}
		}
		public static void SetRunSavePath(string runSavePath)
		{
			if(!StringUtils.IsNullOrEmpty(runSavePath))
			{
				DirectoryInfo info = new DirectoryInfo(runSavePath);
				if(info != null)
				{
					RunSavePath = info.FullName;
				}
				else
				{
					Debug.LogErrorFormat("Trying to set RunSavePath to invalid path");
				}
			}
		}

		/// <summary>
		/// Leaving RunSavePath empty makes the next save choose a run folder again.
		/// </summary>
		public static void ClearRunSaveLoadPath()
		{
			RunLoadPath = "";
			RunSavePath = "";
		}

		public static int GetRunCounter()
		{
			return s_runCounter;
		}

		public static Guid GetRunGuid()
		{
			return s_runGuid;
		}

		/// <summary>
		/// Chooses the run folder if none is set, then advances the counters for the mode being
		/// saved. For example, from SaveNumber 3 an inn save gives 4 and resets the nested
		/// counters. A combat save then gives SaveNumber 5 with combat 1, and the next combat save
		/// gives combat 2 under the same folder.
		/// </summary>
		public static void UpdateSaveFolderAndNumber(GameModeType currentGameMode)
		{
			if (StringUtils.IsNullOrEmpty(RunSavePath))
			{
				bool continueFromSave = false;
				if (!StringUtils.IsNullOrEmpty(RunLoadPath))
				{
					string currentProfileRunSavesPath = GetCurrentProfileRunSavesPath(false);
					// The load path continues this run only if it lies inside the current
					// profile's run-saves folder.
					continueFromSave = RunLoadPath.Contains(currentProfileRunSavesPath);
				}
				if (continueFromSave)
				{
					// Strips the loaded save's Save_ levels to reuse its timestamped run folder.
					SetRunSavePath(GetSaveDirFromRunPath(RunLoadPath));
				}
				else
				{
					string runSavesRootPath = GetRunSavesRootPath(!GetIsRunSaveDisabled());

					// A new run folder is named after the current local time, to the second.
					RunStartDate = DateTime.Now.ToString(SAVE_TIMESTAMP_FORMAT);
					SetRunSavePath(runSavesRootPath + "/" + RunStartDate);

					EventRunSaveCreated.Trigger(RunStartDate);
					// Pruning happens here, before the new folder is created, so it never counts
					// the new folder.
					DeleteOldRunSaves();
				}
			}
			if (currentGameMode == GameModeType.COMBAT)
			{
				if (CombatSaveNumber == 0)
				{
					SaveNumber++;
				}
				CombatSaveNumber++;
			}
			else if(currentGameMode == GameModeType.ALTAR_OF_HOPE)
			{
				if(AltarOfHopeSaveNumber == 0)
				{
					SaveNumber++;
				}
				AltarOfHopeSaveNumber++;
			}
			else if (currentGameMode == GameModeType.EMBARK)
			{
				if (EmbarkSaveNumber == 0)
				{
					SaveNumber++;
				}

				EmbarkSaveNumber++;
			}
			else
			{
				// Any other mode gets its own outer folder and ends any nested sequence.
				SaveNumber++;
				ResetCombatSaveFolder();
				ResetAltarOfHopeSaveFolder();
				ResetEmbarkSaveFolder();
			}
		}

		/// <summary>
		/// Climbs one level per Save_ in the path. For example,
		/// ".../&lt;timestamp&gt;/Save_0005_Combat/Save_0003" becomes ".../&lt;timestamp&gt;", and
		/// a path without Save_ is returned unchanged.
		/// </summary>
		static string GetSaveDirFromRunPath(string runPath)
		{
			int subsaveNameCount = Regex.Matches(runPath, $"{SAVE_FOLDER_NAME}").Count;
			if (subsaveNameCount == 2)
			{
				return Directory.GetParent(Directory.GetParent(runPath).FullName).FullName;
			}
			else if (subsaveNameCount == 1)
			{
				return Directory.GetParent(runPath).FullName;
			}
			else
			{
				return runPath;
			}
		}

		/// <summary>
		/// Builds the folder from the counters. For example, SaveNumber 5 and CombatSaveNumber 2
		/// give RunSavePath + "/Save_0005_Combat/Save_0002". Combat and embark use fixed names,
		/// while other modes use the node name and nest only for the altar.
		/// </summary>
		public static string GetSaveDirPath(string nodeTypeName, GameModeType currentGameMode)
		{
			string nodeRunSaveName = nodeTypeName;
			if (currentGameMode == GameModeType.COMBAT)
			{
				nodeRunSaveName = "Combat";
			}
			else if (currentGameMode == GameModeType.EMBARK)
			{
				nodeRunSaveName = "Embark";
			}
			else if (nodeRunSaveName == null)
			{
				nodeRunSaveName = RunBhv.Instance.RunManager.LastReachedNodeTypeName;
			}

			string saveDirPath = RunSavePath + "/Save_" + SaveNumber.ToString(SAVE_NUMBER_FORMAT) + "_" + nodeRunSaveName;
			if (currentGameMode == GameModeType.COMBAT)
			{
				saveDirPath = saveDirPath + "/Save_" + CombatSaveNumber.ToString(SAVE_NUMBER_FORMAT);
			}
			else if(currentGameMode == GameModeType.ALTAR_OF_HOPE)
			{
				saveDirPath = saveDirPath + "/Save_" + AltarOfHopeSaveNumber.ToString(SAVE_NUMBER_FORMAT);
			}
			else if(currentGameMode == GameModeType.EMBARK)
			{
				saveDirPath = saveDirPath + "/Save_" + EmbarkSaveNumber.ToString(SAVE_NUMBER_FORMAT);
			}
			return saveDirPath;
		}

		/// <summary>
		/// Removes every sub-folder of the profiles root but leaves the files there, so profile
		/// JSON files survive.
		/// </summary>
		public static void DeleteAllSaves()
		{
			DirectoryInfo dirToDelete = new DirectoryInfo(PROFILES_SAVE_ROOT_PATH);
			if (dirToDelete.Exists)
			{
				List<DirectoryInfo> subDirsToDelete = new List<DirectoryInfo>(dirToDelete.GetDirectories());
				if (subDirsToDelete != null)
				{
					foreach (var subDir in subDirsToDelete)
					{
						subDir.Delete(true);
					}
				}
			}
		}

		/// <summary>
		/// Legacy saves exist when the old profiles folder holds at least one sub-folder whose name
		/// starts with "profile_".
		/// </summary>
		public static bool DoLegacySavesExist()
		{
			DirectoryInfo info = new DirectoryInfo(LEGACY_PROFILES_SAVE_ROOT_PATH);
			if (info.Exists)
			{
				List<DirectoryInfo> subDirs = new List<DirectoryInfo>(info.GetDirectories());
				if( subDirs != null)
				{
					foreach (var dir in subDirs)
					{
						if (dir.Name.StartsWith("profile_"))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private static bool DoAdditionalSavesExist(out List<string> paths)
		{
			paths = new List<string>();

			// Because the save path was changed from company name to platform ID
			// we need to search for and copy save from the old profile directory
			DirectoryInfo info = new DirectoryInfo(SAVE_FILES_ROOT_PATH);
			var platformID = PlatformMgr.Instance.GetPlatformID();

			if (info.Exists)
			{
				List<DirectoryInfo> subDirs = new List<DirectoryInfo>(info.GetDirectories());
				if (subDirs != null)
				{
					foreach (var dir in subDirs)
					{
						// This is a rudimentary check and it's assumed that if a directory other
						// than our platformID exists, it is what we're looking for
						if (!dir.Name.Equals(platformID) && !dir.Name.Equals(PROFILE_DIR))
						{
							var subSubDirs = new List<DirectoryInfo>(dir.GetDirectories());
							foreach(var subSubDir in subSubDirs)
							{
								if(subSubDir.Name.Equals(PROFILE_DIR))
								{
									// Collects every other sub-folder of the save root that has
									// its own profiles folder, skipping the current platform's
									// folder and the legacy profiles folder.
									paths.Add(dir.FullName);
								}
							}
						}
					}
				}
			}
			return (paths.Count > 0);
		}

		public static void DeleteLegacySaves()
		{
			DirectoryInfo info = new DirectoryInfo(LEGACY_PROFILES_SAVE_ROOT_PATH);
			if (info.Exists)
			{
				info.Delete(true);
			}
		}

		/// <summary>
		/// Unlike DeleteAllSaves, this also deletes the files at the profiles root, so the profiles
		/// themselves go.
		/// </summary>
		public static void DeleteAllSavesAndProfiles()
		{
			DirectoryInfo folderToDelete = new DirectoryInfo(PROFILES_SAVE_ROOT_PATH);
			if (folderToDelete.Exists)
			{
				List<FileInfo> filesToDelete = new List<FileInfo>(folderToDelete.GetFiles());
				foreach (var file in filesToDelete)
				{
					file.Delete();
				}
				List<DirectoryInfo> dirsToDelete = new List<DirectoryInfo>(folderToDelete.GetDirectories());
				foreach (var dir in dirsToDelete)
				{
					dir.Delete(true);
				}
			}
		}
		/// <summary>
		/// The pattern matches zips with an underscore in the name, which includes the timestamp
		/// archives made by DeleteOldRunSaves.
		/// </summary>
		private static void DeleteAllCompressedSaveFiles(DirectoryInfo saveFolderDir)
		{
			if (saveFolderDir.Exists)
			{
				List<FileInfo> filesToDelete = new List<FileInfo>(saveFolderDir.GetFiles($"*_*.zip"));
				foreach (var file in filesToDelete)
				{
					file.Delete();
				}
			}
		}

		/// <summary>
		/// The build version comes from the save context and is null when no context is given; the
		/// run counter and GUID are the current static values.
		/// </summary>
		public static JObject GetVersionJson(SaveGameContext saveGameContext)
		{
			JObject versionJson = new JObject();

			versionJson.Add(BUILD_VERSION_ID, saveGameContext?.Version);
			versionJson.Add(RUN_COUNT_ID, s_runCounter);
			versionJson.Add(RUN_GUID_ID, s_runGuid.ToString());

			return versionJson;
		}

		/// <summary>
		/// Same fields as GetVersionJson, but the build version is read directly instead of from a
		/// save context.
		/// </summary>
		public static JObject SaveVersionToJson()
		{
			return new JObject
			{
				{ BUILD_VERSION_ID, VersionInfoUtils.GetVersionNumber() },
				{ RUN_COUNT_ID, s_runCounter },
				{ RUN_GUID_ID, s_runGuid.ToString() }
			};
		}
		public static bool TrySetRunLoadPathToMostRecentValidRunSaveFile(RunSaveFolder folder = null)
		{
			bool isValid = false;
			// Both paths are cleared first, so on failure RunLoadPath stays empty and the next
			// save picks a run folder again.
			ClearRunSaveLoadPath();
			string foundPath = GetMostRecentValidRunSaveFile(folder);
			if(foundPath != null)
			{
				SetRunLoadPath(foundPath);
				isValid = true;
			}
			return isValid;
		}
		/// <summary>
		/// Only the newest timestamped run folder is searched; if it has no usable save the result
		/// is null, and older runs are not tried.
		/// </summary>
		public static string GetMostRecentValidRunSaveFile(RunSaveFolder folder = null)
		{
			string foundPath = null;

			{
				string runSaveRootPath = GetRunSavesRootPath(false);
				if (Directory.Exists(runSaveRootPath))
				{
					string[] dirs = Directory.GetDirectories(runSaveRootPath);
					if (dirs.Length > 0)
					{
						Array.Sort(dirs, StringComparer.InvariantCulture); // This date naming convention puts oldest first

						// Find the most recent valid directory
						int mostRecentIdx = (dirs.Length - 1);
						// Names that are not timestamps are skipped and logged.
						while (mostRecentIdx >= 0 && !IsValidRunSaveDirectoryOrFile(dirs[mostRecentIdx]))
						{
							Debug.Log($"Invalid File in SaveFolder : {Path.GetFileNameWithoutExtension(dirs[mostRecentIdx])}");
							--mostRecentIdx;
						}

						if (mostRecentIdx >= 0)
						{
							foundPath = GetMostRecentNodeRunSaveFile(dirs[mostRecentIdx], folder);
						}
						else
						{
							Debug.Log("No valid save found");
						}
					}
					else
					{
						Debug.Log("No save directories found");
					}
				}
				else
				{
					Debug.Log("Could not find RunSavesRoot");
				}
			}
			// GetMostRecentNodeRunSaveFile reports "nothing found" as an empty string, which is
			// turned into null here for callers.
			if (foundPath == "")
			{
				foundPath = null;
			}
			return foundPath;
		}

		/// <summary>
		/// Returns the newest zip in the run-saves root whose name is a timestamp, or null.
		/// </summary>
		public static string GetPrevRunZippedSaveFile()
		{
			string foundPath = null;

			string runSaveRootPath = GetRunSavesRootPath(false);
			if (Directory.Exists(runSaveRootPath))
			{
				string[] dirs = Directory.GetFiles(runSaveRootPath, $"*.zip");
				if (dirs.Length > 0)
				{
					Array.Sort(dirs, StringComparer.InvariantCulture); // This date naming convention puts oldest first

					// Find the most recent valid directory
					int mostRecentIdx = (dirs.Length - 1);
					while (mostRecentIdx >= 0 && !IsValidRunSaveDirectoryOrFile(dirs[mostRecentIdx]))
					{
						--mostRecentIdx;
					}

					if (mostRecentIdx >= 0)
					{
						foundPath = dirs[mostRecentIdx];
					}
				}
			}
			if (foundPath == "")
			{
				foundPath = null;
			}
			return foundPath;
		}

		/// <summary>
		/// Tests only the name without its extension, so run folders and their zip archives both
		/// pass, while a name such as Save_0001_Inn does not.
		/// </summary>
		public static bool IsValidRunSaveDirectoryOrFile(string directory)
		{
			return DateTime.TryParseExact(Path.GetFileNameWithoutExtension(directory), SAVE_TIMESTAMP_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result);
		}

		/// <summary>
		/// Checks for save file validity over all current save file types for respective dependencies
		/// by iterating over all run save file types.
		/// </summary>
		/// <param name="subDirectory"></param>
		/// <returns></returns>
		public static bool IsValidRunSubSaveDirectory(string subDirectory)
		{
			bool result = true;
			// Loading old-version saves skips every check and accepts the folder.
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.LOAD_OLD_VERSION_SAVES))
			{
				return result;
			}
			bool isNewFormat = false;
			RunSaveFileScheme currentSaveFileScheme;
			// The folder counts as new-format if any new-scheme file exists together with its
			// sub-folder; only files of the detected scheme, or those marked BOTH, are checked
			// afterwards.
			foreach(var runSaveFile in CustomEnum<RunSaveFile>.GetInstances())
			{
				if(runSaveFile.m_SaveFileScheme == RunSaveFileScheme.NEW &&
					Directory.Exists(subDirectory + runSaveFile.m_RunSaveFolder.GetFolderPath())
					&& File.Exists(subDirectory + runSaveFile.m_FilePath))
				{
					isNewFormat = true;
					break;
				}
			}
			if(isNewFormat)
			{
				currentSaveFileScheme = RunSaveFileScheme.NEW;
			}
			else
			{
				currentSaveFileScheme = RunSaveFileScheme.OLD;
			}
			foreach (var runSaveFile in CustomEnum<RunSaveFile>.GetInstances())
			{
				if(runSaveFile.m_SaveFileScheme != currentSaveFileScheme && runSaveFile.m_SaveFileScheme != RunSaveFileScheme.BOTH)
				{
					continue;
				}
				// Files whose sub-folder is absent are skipped, which is why a save without a
				// combat folder is not asked for combat files.
				if(!Directory.Exists(subDirectory + runSaveFile.m_RunSaveFolder.GetFolderPath()))
				{
					continue;
				}
				string fileUrl = subDirectory + runSaveFile.m_FilePath;
				if (!File.Exists(fileUrl))
				{
					// A missing file is allowed only if its missing action is RESET_FILE; any
					// other missing file sets DONT_LOAD and stops the check.
					if (runSaveFile.m_MissingSaveValidationAction == SaveValidationAction.RESET_FILE)
					{
						continue;
					}
					else
					{
						Debug.Log($"Save missing file {fileUrl}");
						result = false;
						UpdateSaveValidation(SaveValidationAction.DONT_LOAD, SaveFailureReason.MISSING_DATA);
						break;
					}
				}
				// Each present file must parse as a JSON object; the first failure sets DONT_LOAD
				// and stops the check.
				string runSaveFileText = FileUtils.ReadAllText(fileUrl);
				try
				{
					JObject.Parse(runSaveFileText);
				}
				catch (Exception e)
				{
					Debug.Log($"Save {fileUrl} invalid: {e}");
					result = false;
					UpdateSaveValidation(SaveValidationAction.DONT_LOAD, SaveFailureReason.MISSING_DATA);
					break;
				}
			}
			// New-format saves also need every file in the actors folder to parse.
			if(currentSaveFileScheme == RunSaveFileScheme.NEW)
			{
				string actorPath = subDirectory + RunSaveFolder.ACTORS.GetFolderPath();
				if (Directory.Exists(actorPath))
				{
					string[] actorFiles = Directory.GetFiles(actorPath);
					foreach (var actorFile in actorFiles)
					{
						string actorText = File.ReadAllText(actorFile);
						try
						{
							JObject.Parse(actorText);
						}
						catch (Exception e)
						{
							Debug.Log($"Save {actorFile} invalid: {e}");
							result = false;
							UpdateSaveValidation(SaveValidationAction.DONT_LOAD, SaveFailureReason.MISSING_DATA);
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The action comes from the file type's dependency table and the reason from the file's
		/// last recorded failure. With isSubSave, the combined verdict after the update is copied
		/// into the sub-save state.
		/// </summary>
		public static void UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile invalidSaveFile, bool isSubSave = false)
		{
			UpdateSaveValidation(invalidSaveFile.GetSaveValidationActionFromDepenendencies(), invalidSaveFile.m_SaveFailureReason);
			if(isSubSave)
			{
				s_subSaveValidationAction = s_saveValidationAction;
			}
		}

		/// <summary>
		/// Keeps the most severe action. An equal action replaces the reason, a milder action is
		/// ignored, and everything is ignored while old-version loading is enabled.
		/// </summary>
		static void UpdateSaveValidation(SaveValidationAction action, SaveFailureReason reason)
		{
			if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.LOAD_OLD_VERSION_SAVES))
			{
				return;
			}
			if(action >= s_saveValidationAction)
			{
				s_saveValidationAction = action;
				s_saveFailureReason = reason;
			}
		}
		/// <summary>
		/// The sub-save verdict is not reset here.
		/// </summary>
		public static void ResetSaveValidationState()
		{
			s_saveValidationAction = SaveValidationAction.NO_SAVE;
			s_saveFailureReason = SaveFailureReason.NO_SAVE;
		}

		public static SaveValidationAction GetLastSaveValidationAction()
		{
			return s_saveValidationAction;
		}

		public static SaveFailureReason GetLastSaveFailureReason()
		{
			return s_saveFailureReason;
		}

		/// <summary>
		/// Copies the current run folder and the profile's files into a temporary SaveFiles tree
		/// and zips it. It falls back to the run folder of RunLoadPath when nothing has been saved
		/// yet, and returns null when no run folder exists.
		/// </summary>
		public static string MakeGameSaveZipFileForUserReports()
		{
			string zippedPath = null;

			string tempPath = Application.temporaryCachePath;
			string tempFolder = tempPath + SAVE_DIR_NAME;

			// Make sure already exists is false
			if (Directory.Exists(tempFolder))
			{
				Directory.Delete(tempFolder, true);
			}
			string sourcePath = RunSavePath;
			// Get last path if no save previously made
			if (StringUtils.IsNullOrEmpty(sourcePath) ||!Directory.Exists(sourcePath))
			{
				sourcePath = GetSaveDirFromRunPath(RunLoadPath);
			}

			if (!StringUtils.IsNullOrEmpty(sourcePath) && Directory.Exists(sourcePath))
			{
				// The run folder's parent is the profile run-saves folder, so the temp copy keeps
				// the same profiles/<folder>/<run> layout.
				string profileName = Directory.GetParent(sourcePath).Name;
				string saveName = Path.GetFileNameWithoutExtension(sourcePath);

				// Transfer to temp folder
				{
					string transferPath = tempFolder + "/" + PROFILE_DIR + "/" + profileName + "/" + saveName;
					DirectoryCopy(sourcePath, transferPath, true);
				}

				// Make zipfile from temp
				zippedPath = tempPath + TEMPORARY_USER_REPORT_SAVES_ZIP_FILE;
				if (File.Exists(zippedPath))
				{
					File.Delete(zippedPath);
				}

				// Copies four files: profile, narration, tutorial and collection. The profiles
				// folder already exists because the run copy above created it.
				uint profileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();

				string sourceProfileFileName = $"profile_{profileGuid}{JSON_FILE_TYPE}";
				string sourceProfilePath = PROFILES_SAVE_ROOT_PATH + "/" + sourceProfileFileName;
				string destProfileFilePath = tempFolder + "/" + PROFILE_DIR + "/" + sourceProfileFileName;
				File.Copy(sourceProfilePath, destProfileFilePath);

				string sourceNarrationFileName = NarrationMgr.GetSaveFilename(profileGuid);
				string sourceNarrationPath = PROFILES_SAVE_ROOT_PATH + "/" + sourceNarrationFileName;
				string destNarrationPath = tempFolder + "/" + PROFILE_DIR + "/" + sourceNarrationFileName;
				File.Copy(sourceNarrationPath, destNarrationPath);

				string sourceTutorialMgrFileName = TutorialMgr.GetSaveFilename(profileGuid);
				string sourceTutorialMgrPath = PROFILES_SAVE_ROOT_PATH + "/" + sourceTutorialMgrFileName;
				string destTutorialMgrPath = tempFolder + "/" + PROFILE_DIR + "/" + sourceTutorialMgrFileName;
				File.Copy(sourceTutorialMgrPath, destTutorialMgrPath);

				string sourcePlayerCollectionMgrFileName = PlayerCollectionMgr.GetSaveFilename(profileGuid);
				string sourcePlayerCollectionMgrPath = PROFILES_SAVE_ROOT_PATH + "/" + sourcePlayerCollectionMgrFileName;
				string destPlayerCollectionMgrPath = tempFolder + "/" + PROFILE_DIR + "/" + sourcePlayerCollectionMgrFileName;
				File.Copy(sourcePlayerCollectionMgrPath, destPlayerCollectionMgrPath);

				// The last argument is includeBaseDirectory, so the zip's top entry is the
				// SaveFiles folder.
				ZipFile.CreateFromDirectory(tempFolder, zippedPath, CompressionLevel.Fastest, true);
			}
			else
			{
				return zippedPath;
			}
			return zippedPath;
		}

		/// <summary>
		/// Same as MakeGameSaveZipFileForUserReports without the run folder; it returns null when
		/// the profiles root is missing.
		/// </summary>
		public static string MakeProfileOnlyZipFileForUserReports()
		{
			string zippedPath = null;

			string tempPath = Application.temporaryCachePath;
			string tempFolder = tempPath + SAVE_DIR_NAME;

			// Make sure already exists is false
			if (Directory.Exists(tempFolder))
			{
				Directory.Delete(tempFolder, true);
			}
			// Created explicitly because no run copy creates the profiles folder here.
			Directory.CreateDirectory(tempFolder + "/" + PROFILE_DIR);
			if (Directory.Exists(PROFILES_SAVE_ROOT_PATH))
			{
				// Make zipfile from temp
				zippedPath = tempPath + TEMPORARY_USER_REPORT_SAVES_ZIP_FILE;
				if (File.Exists(zippedPath))
				{
					File.Delete(zippedPath);
				}

				uint profileGuid = ProfileBhv.Instance.GetCurrentProfileGuid();

				string sourceProfileFileName = $"profile_{profileGuid}{JSON_FILE_TYPE}";
				string sourceProfilePath = PROFILES_SAVE_ROOT_PATH + "/" + sourceProfileFileName;
				string destProfileFilePath = tempFolder + "/" + PROFILE_DIR + "/" + sourceProfileFileName;
				File.Copy(sourceProfilePath, destProfileFilePath);

				string sourceNarrationFileName = NarrationMgr.GetSaveFilename(profileGuid);
				string sourceNarrationPath = PROFILES_SAVE_ROOT_PATH + "/" + sourceNarrationFileName;
				string destNarrationPath = tempFolder + "/" + PROFILE_DIR + "/" + sourceNarrationFileName;
				File.Copy(sourceNarrationPath, destNarrationPath);

				string sourceTutorialMgrFileName = TutorialMgr.GetSaveFilename(profileGuid);
				string sourceTutorialMgrPath = PROFILES_SAVE_ROOT_PATH + "/" + sourceTutorialMgrFileName;
				string destTutorialMgrPath = tempFolder + "/" + PROFILE_DIR + "/" + sourceTutorialMgrFileName;
				File.Copy(sourceTutorialMgrPath, destTutorialMgrPath);

				string sourcePlayerCollectionMgrFileName = PlayerCollectionMgr.GetSaveFilename(profileGuid);
				string sourcePlayerCollectionMgrPath = PROFILES_SAVE_ROOT_PATH + "/" + sourcePlayerCollectionMgrFileName;
				string destPlayerCollectionMgrPath = tempFolder + "/" + PROFILE_DIR + "/" + sourcePlayerCollectionMgrFileName;
				File.Copy(sourcePlayerCollectionMgrPath, destPlayerCollectionMgrPath);

				ZipFile.CreateFromDirectory(tempFolder, zippedPath, CompressionLevel.Fastest, true);
			}
			else
			{
				return zippedPath;
			}
			return zippedPath;
		}

		/// <summary>
		/// Copies files and, if requested, all sub-folders recursively. It throws if the source is
		/// missing, and without overwriteFiles an existing destination file makes the copy throw.
		/// </summary>
		static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overwriteFiles = false)
		{
			// Get the subdirectories for the specified directory.
			DirectoryInfo dir = new DirectoryInfo(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			DirectoryInfo[] dirs = dir.GetDirectories();

			Directory.CreateDirectory(destDirName);

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string tempPath = Path.Combine(destDirName, file.Name);
				file.CopyTo(tempPath, overwriteFiles);
			}

			// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					string tempPath = Path.Combine(destDirName, subdir.Name);
					DirectoryCopy(subdir.FullName, tempPath, copySubDirs, overwriteFiles);
				}
			}
		}

		/// <summary>
		/// Like the other overload, but at each level only folders without Save_ are always copied,
		/// while Save_ folders are copied newest first until maxSubDirsAllowed is reached. Each
		/// copied folder advances the counter, including those without Save_.
		/// </summary>
		static int DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, int maxSubDirsAllowed)
		{
			int numSubDirCopied = 0;
			bool hasFiles = false;
			// Get the subdirectories for the specified directory.
			DirectoryInfo dir = new DirectoryInfo(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			Directory.CreateDirectory(destDirName);

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string tempPath = Path.Combine(destDirName, file.Name);
				file.CopyTo(tempPath, false);
				hasFiles = true;
			}

			// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs)
			{
				List<DirectoryInfo> runSaveDirsToCopy = new List<DirectoryInfo>(new DirectoryInfo(sourceDirName).GetDirectories());
				// This naming convention puts most recent first
				runSaveDirsToCopy.Sort((DirectoryInfo lhs, DirectoryInfo rhs) =>
				{
					return rhs.Name.CompareTo(lhs.Name);
				});
				foreach (var subDir in runSaveDirsToCopy)
				{
					// Because the counter also counts non-Save_ folders, those consume the quota
					// too; for example, with a limit of 2 and one plain folder sorted first, only
					// one Save_ folder follows.
					if (!subDir.Name.Contains(SAVE_FOLDER_NAME) || numSubDirCopied < maxSubDirsAllowed)
					{
						string tempPath = Path.Combine(destDirName, subDir.Name);
						DirectoryCopy(subDir.FullName, tempPath, copySubDirs, maxSubDirsAllowed);
						++numSubDirCopied;
					}
				}
			}

			// take into account for valid source direction per save folder
			if (hasFiles)
			{
				// A folder with files of its own reports 1; otherwise it reports how many
				// sub-folders were copied.
				return 1;
			}
			return numSubDirCopied;
		}
	}
}
