/*
 * Declares every file that makes up a saved run as a fixed set of descriptors. Each descriptor
 * pairs a file name with its format version, the folder it lives in, the save scheme it belongs to
 * and what to do when it is missing. The private constructor builds each relative path once from
 * the folder path, the name and ".json". GetSaveValidationActionFromDepenendencies combines a
 * file's own missing-file action with those of the files it depends on, walking m_Dependencies
 * recursively and keeping the highest enum value.
 */
using System.Collections.Generic;
using Assets.Code.Utils.Attributes;
using static Assets.Code.Utils.Serialization.SaveUtils;

namespace Assets.Code.Utils.Serialization
{
    public class RunSaveFile : CustomEnum<RunSaveFile>
    {
        #region CONSTANTS

        private const string FILE_FORMAT = ".json";

        public static readonly int DEFAULT_RUN_SAVE_FILE_VERSION = 0;

        /// <summary>
        /// Static field initializers run in textual order, so these version numbers must stay above
        /// the instances that read them; moved below, MAP would be built while MAP_VERSION still
        /// held 0 instead of 13.
        /// </summary>
        private static readonly int MAP_VERSION = 13;
        private static readonly int RANDOM_VERSION = 0;
        private static readonly int INVENTORY_VERSION = 0;
        private static readonly int STAGECOACH_VERSION = 0;
        private static readonly int ROSTER_VERSION = 0;
        private static readonly int GAME_MANAGER_VERSION = 0;
        private static readonly int RUN_VALUES_VERSION = 0;
        private static readonly int ACT_OUT_MANAGER_VERSION = 3;
        private static readonly int RUN_MANAGER_VERSION = 6;
        private static readonly int RUN_LOG_MANAGER_VERSION = 0;
        private static readonly int AFFINITY_MANAGER_VERSION = 2;
        private static readonly int RUN_OPTIONS_VERSION = 0;
        private static readonly int LOOT_MANAGER_VERSION = 1;
        private static readonly int COMBAT_VERSION = 0;
        private static readonly int COMBAT_SCENARIO_DATA_VERSION = 0;
        private static readonly int INN_VERSION = 0;
        private static readonly int ALTAR_OF_HOPE_VERSION = 0;
        private static readonly int VERSION_VERSION = 0;
        private static readonly int EMBARK_VERSION = 0;
        private static readonly int LAST_RUN_SCORE_VERSION = 0;
        private static readonly int ACTORS_VERSION = 0;
        private static readonly int RUN_FILE_VERSION = 0;
        private static readonly int CAMPAIGN_VERSION = 0;

        public static readonly int BACK_TRACK_INN_VERSION = 2;

        #endregion

        /// <summary>
        /// Each entry's path is its folder's path plus name plus ".json": MAP sits in ROOT, whose
        /// path is "/", so its m_FilePath is "/map.json", while COMBAT below becomes "/" + the
        /// COMBAT folder's GetName() + "/combat.json".
        /// </summary>
        [StaticInitializer]
        public static readonly RunSaveFile MAP = new RunSaveFile("map", MAP_VERSION, RunSaveFolder.ROOT, SaveValidationAction.BACK_TRACK_INN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.BOTH);
        public static readonly RunSaveFile RANDOM = new RunSaveFile("random", RANDOM_VERSION, RunSaveFolder.ROOT, SaveValidationAction.BACK_TRACK_ROW, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile INVENTORY = new RunSaveFile("inventory", INVENTORY_VERSION, RunSaveFolder.ROOT, SaveValidationAction.SAVE_IS_VALID, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile STAGECOACH = new RunSaveFile("stagecoach", STAGECOACH_VERSION, RunSaveFolder.ROOT, SaveValidationAction.SAVE_IS_VALID, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        /// <summary>
        /// ROSTER is one of three entries whose missing file maps to INVALIDATE_CAMPAIGN; ACTORS
        /// and CAMPAIGN are the other two.
        /// </summary>
        public static readonly RunSaveFile ROSTER = new RunSaveFile("roster", ROSTER_VERSION, RunSaveFolder.ROOT, SaveValidationAction.INVALIDATE_CAMPAIGN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile GAME_MANAGER = new RunSaveFile("gameMgr", GAME_MANAGER_VERSION, RunSaveFolder.ROOT, SaveValidationAction.INVALIDATE_RUN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile RUN_VALUES = new RunSaveFile("run_values", RUN_VALUES_VERSION, RunSaveFolder.ROOT, SaveValidationAction.SAVE_IS_VALID, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile ACT_OUT_MANAGER = new RunSaveFile("act_out_manager", ACT_OUT_MANAGER_VERSION, RunSaveFolder.ROOT, SaveValidationAction.RESET_FILE, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile RUN_MANAGER = new RunSaveFile("run_manager", RUN_MANAGER_VERSION, RunSaveFolder.ROOT, SaveValidationAction.INVALIDATE_RUN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile RUN_LOG_MANAGER = new RunSaveFile("run_log_manager", RUN_LOG_MANAGER_VERSION, RunSaveFolder.ROOT, SaveValidationAction.SAVE_IS_VALID, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile AFFINITY_MANAGER = new RunSaveFile("affinity_manager", AFFINITY_MANAGER_VERSION, RunSaveFolder.ROOT, SaveValidationAction.RESET_FILE, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile RUN_OPTIONS = new RunSaveFile("run_options", RUN_OPTIONS_VERSION, RunSaveFolder.ROOT, SaveValidationAction.SAVE_IS_VALID, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        public static readonly RunSaveFile LOOT_MANAGER = new RunSaveFile("loot_manager", LOOT_MANAGER_VERSION, RunSaveFolder.ROOT, SaveValidationAction.SAVE_IS_VALID, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        /// <summary>
        /// COMBAT and COMBAT_SCENARIO_DATA share the COMBAT folder, which RunSaveFolder marks as
        /// not required, and both answer a missing file with BACK_TRACK_ROW.
        /// </summary>
        public static readonly RunSaveFile COMBAT = new RunSaveFile("combat", COMBAT_VERSION, RunSaveFolder.COMBAT, SaveValidationAction.BACK_TRACK_ROW, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.BOTH);
        public static readonly RunSaveFile COMBAT_SCENARIO_DATA = new RunSaveFile("combat_scenario_data", COMBAT_SCENARIO_DATA_VERSION, RunSaveFolder.COMBAT, SaveValidationAction.BACK_TRACK_ROW, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.BOTH);
        public static readonly RunSaveFile INN = new RunSaveFile("inn", INN_VERSION, RunSaveFolder.INN, SaveValidationAction.INVALIDATE_RUN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.BOTH);
        public static readonly RunSaveFile ALTAR_OF_HOPE = new RunSaveFile("altar_of_hope", ALTAR_OF_HOPE_VERSION, RunSaveFolder.ALTAR_OF_HOPE, SaveValidationAction.INVALIDATE_RUN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.BOTH);
        public static readonly RunSaveFile EMBARK = new RunSaveFile("embark", EMBARK_VERSION, RunSaveFolder.EMBARK, SaveValidationAction.BACK_TRACK_INN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.BOTH);
        public static readonly RunSaveFile VERSION = new RunSaveFile("version", VERSION_VERSION, RunSaveFolder.ROOT, SaveValidationAction.SAVE_IS_VALID, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.OLD);
        /// <summary>
        /// The only entry whose missing-file failure reason is NO_FAILURE; every other entry
        /// reports MISSING_DATA.
        /// </summary>
        public static readonly RunSaveFile LAST_RUN_SCORE = new RunSaveFile("last_run_score", LAST_RUN_SCORE_VERSION, RunSaveFolder.ROOT, SaveValidationAction.RESET_FILE, SaveFailureReason.NO_FAILURE, RunSaveFileScheme.OLD);
        /// <summary>
        /// ACTORS, RUN and CAMPAIGN are the only NEW-scheme files, and ACTORS is stored in ROOT,
        /// not in the ACTORS folder.
        /// </summary>
        public static readonly RunSaveFile ACTORS = new RunSaveFile("actors", ACTORS_VERSION, RunSaveFolder.ROOT, SaveValidationAction.INVALIDATE_CAMPAIGN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.NEW);
        public static readonly RunSaveFile RUN = new RunSaveFile("run", RUN_FILE_VERSION, RunSaveFolder.ROOT, SaveValidationAction.INVALIDATE_RUN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.NEW);
        public static readonly RunSaveFile CAMPAIGN = new RunSaveFile("campaign", CAMPAIGN_VERSION, RunSaveFolder.ROOT, SaveValidationAction.INVALIDATE_CAMPAIGN, SaveFailureReason.MISSING_DATA, RunSaveFileScheme.NEW);

        public readonly RunSaveFolder m_RunSaveFolder;
        public readonly string m_FilePath;
        public readonly int m_Version;
        /// <summary>
        /// Starts empty, since the constructor never fills it. The dependency walk recurses through
        /// it with no record of visited files, so entries must not form a cycle or the recursion
        /// would never end.
        /// </summary>
        public List<RunSaveFile> m_Dependencies;
        public readonly RunSaveFileScheme m_SaveFileScheme;
        public readonly SaveValidationAction m_MissingSaveValidationAction = SaveValidationAction.SAVE_IS_VALID;
        /// <summary>
        /// Not readonly, unlike the other settings, so it can change after construction; the
        /// constructor seeds it with the reason to report when the file is missing.
        /// </summary>
        public SaveFailureReason m_SaveFailureReason = SaveFailureReason.NO_FAILURE;

        /// <summary>
        /// Private, so the static fields above are the complete set of instances; m_FilePath is
        /// computed here once and stored as a readonly string.
        /// </summary>
        RunSaveFile(string name, int version, RunSaveFolder runSaveFolder, SaveValidationAction missingSaveValidationAction, SaveFailureReason missingSaveFailureReason, RunSaveFileScheme saveFileScheme) : base(name)
        {
            m_RunSaveFolder = runSaveFolder;
            m_MissingSaveValidationAction = missingSaveValidationAction;
            m_SaveFailureReason = missingSaveFailureReason;
            m_FilePath = m_RunSaveFolder.GetFolderPath() + name + FILE_FORMAT;
            m_Version = version;
            m_Dependencies = new List<RunSaveFile>();
            m_SaveFileScheme = saveFileScheme;
        }

        /// <summary>
        /// Returns the highest SaveValidationAction among this file and everything it depends on,
        /// transitively, comparing by the enum's underlying value, so the enum's declaration order
        /// decides which action wins. With an empty m_Dependencies the loop does nothing and the
        /// file's own m_MissingSaveValidationAction comes back unchanged.
        /// </summary>
        public SaveValidationAction GetSaveValidationActionFromDepenendencies()
        {
            SaveValidationAction saveValidationAction = m_MissingSaveValidationAction;
            foreach (RunSaveFile saveFile in m_Dependencies)
            {
                // Recursing instead of reading saveFile.m_MissingSaveValidationAction lets
                // indirect dependencies raise the result too.
                SaveValidationAction dependencyAction = saveFile.GetSaveValidationActionFromDepenendencies();
                if (dependencyAction > saveValidationAction)
                {
                    saveValidationAction = dependencyAction;
                }
            }
            return saveValidationAction;
        }

        #region INITIALIZERS

        /// <summary>
        /// Its body adds no dependencies, so every m_Dependencies list stays empty and each file's
        /// validation action is just its own.
        /// </summary>
        [StaticInitializer]
        public static void InitializeSaveFileDependencies()
        {
        }
		#endregion
    }
}
