/*
 * Lists the base directories run saves can live under: Unity's persistent data path, a backup
 * folder inside it, and the current working directory for the editor.
 */
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public class RunSaveLocation : CustomEnum<RunSaveLocation>
    {
        #region CONSTANTS
        private const string SAVE_FILE_BACKUP_DIR = "/SaveFilesBackup";
        #endregion
        [StaticInitializer]
        public static RunSaveLocation DEFAULT = new RunSaveLocation(nameof(RunSaveLocation.DEFAULT).ToLowerInvariant(), UnityEngine.Application.persistentDataPath);
        /// <summary>
        /// Plain concatenation, so the backup path is persistentDataPath followed by
        /// "/SaveFilesBackup" with no trailing separator.
        /// </summary>
        public static RunSaveLocation BACKUP = new RunSaveLocation(nameof(RunSaveLocation.BACKUP).ToLowerInvariant(), UnityEngine.Application.persistentDataPath + SAVE_FILE_BACKUP_DIR);
        public static RunSaveLocation EDITOR = new RunSaveLocation(nameof(RunSaveLocation.EDITOR).ToLowerInvariant(), ".");

        string m_Path;
        public string Path { get { return m_Path; } }

        RunSaveLocation(string name, string path) : base(name)
        {
            m_Path = path;
        }
    }
}
