using RedExternal;

using ArrayUtils = Assets.Code.Utils.ArrayUtils;

namespace Assets.Code.Audio.Narration
{
    /// <summary>
    /// Information for how often a narration type may occur.
    /// </summary>
    public class NarrationOccurrenceInfo
    {
        /// <summary>
        /// Which scope the occurrence limit is counted in, for example once per profile or once per
        /// run.
        /// </summary>
        public readonly NarrationOccurrenceType m_occurrenceType;
        /// <summary>
        /// Taken as given. No range check is made here, so zero or negative values pass through
        /// unchanged.
        /// </summary>
        public readonly int m_maxOccurrences;

        public NarrationOccurrenceInfo(NarrationOccurrenceType occurrenceType, int maxOccurrences)
        {
            m_occurrenceType = occurrenceType;
            m_maxOccurrences = maxOccurrences;
        }

        /// <summary>
        /// Tries to create a NarrationOccurrenceInfo from the given member variables.
        /// </summary>
        /// <param name="occurrenceTypeStr"></param>
        /// <param name="maxOccurrences"></param>
        /// <returns>Null if the given arguments couldn't be used for creation. This will give a warning.
        /// The created instance otherwise.</returns>
        public static NarrationOccurrenceInfo TryCreate(string occurrenceTypeStr, int maxOccurrences)
        {
            // Null and empty are both rejected before the cast, so an empty CSV cell is reported
            // as "missing" rather than "unrecognized".
            if (string.IsNullOrEmpty(occurrenceTypeStr))
            {
                RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.NARRATION_TAG, "Missing occurrence type for NarrationOccurrenceInfo.");
                return null;
            }

            NarrationOccurrenceType occurrenceType;
            // The text must match one of the lower-cased names in NarrationOccurrenceType, for
            // example "biome" or "altar_of_hope".
            if (!NarrationOccurrenceType.TryToCast(occurrenceTypeStr, out occurrenceType))
            {
                RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.NARRATION_TAG, "Unrecognized NarrationOccurrenceType \"" + occurrenceTypeStr + "\".");
                return null;
            }

            // maxOccurrences is not validated. Any int read from the CSV is accepted.
            return new NarrationOccurrenceInfo(occurrenceType, maxOccurrences);
        }
    }
}
