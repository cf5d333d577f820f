/*
 * Names the subfolders a run's save files are grouped into and whether each one is required.
 * RunSaveFile prefixes GetFolderPath() to its file names to build relative paths.
 */
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Utils.Serialization
{
    public class RunSaveFolder : CustomEnum<RunSaveFolder>
    {
        [StaticInitializer]
        public static RunSaveFolder ROOT = new RunSaveFolder(nameof(RunSaveFolder.ROOT).ToLowerInvariant(), true);
        public static RunSaveFolder ACTORS = new RunSaveFolder(nameof(RunSaveFolder.ACTORS).ToLowerInvariant(), true);
        public static RunSaveFolder COMBAT = new RunSaveFolder(nameof(RunSaveFolder.COMBAT).ToLowerInvariant(), false);
        public static RunSaveFolder INN = new RunSaveFolder(nameof(RunSaveFolder.INN).ToLowerInvariant(), false);
        public static RunSaveFolder ALTAR_OF_HOPE = new RunSaveFolder(nameof(RunSaveFolder.ALTAR_OF_HOPE).ToLowerInvariant(), false);
        public static RunSaveFolder EMBARK = new RunSaveFolder(nameof(RunSaveFolder.EMBARK).ToLowerInvariant(), false);


        /// <summary>
        /// True only for ROOT and ACTORS.
        /// </summary>
        public readonly bool m_IsRequired;

        RunSaveFolder(string name, bool isRequired) : base(name)
        {
            m_IsRequired = isRequired;
        }

        public string GetFolderPath()
        {
            string folderPath = "/";
            // Reference comparison with ROOT: ROOT yields "/" and any other folder yields "/" +
            // GetName() + "/", so a file name can be appended directly.
            if (this != RunSaveFolder.ROOT)
            {
                folderPath += GetName() + "/";
            }
            return folderPath;
        }
    }
}
