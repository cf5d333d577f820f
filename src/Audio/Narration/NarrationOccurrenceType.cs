using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System;


namespace Assets.Code.Audio.Narration
{
    /// <summary>
    /// Event where a Narration may occur.
    /// </summary>
    public class NarrationOccurrenceType : CustomEnum<NarrationOccurrenceType>
    {
        #region Construction
        /// <summary>
        /// Don't call this constructor directly. Use Cast() instead.
        /// </summary>
        /// <param name="name"></param>
        public NarrationOccurrenceType(string name) : base(name)
        {

        }
        #endregion

        /// <summary>
        /// Once per profile.
        /// </summary>
        [StaticInitializer]
        public static readonly NarrationOccurrenceType PROFILE = new NarrationOccurrenceType(nameof(PROFILE).ToLowerInvariant());
        /// <summary>
        /// Once per run.
        /// </summary>
        public static readonly NarrationOccurrenceType RUN = new NarrationOccurrenceType(nameof(RUN).ToLowerInvariant());
        /// <summary>
        /// Each name is the field name lower-cased, so BIOME becomes "biome". CSV occurrence
        /// columns have to use this spelling.
        /// </summary>
        public static readonly NarrationOccurrenceType BIOME = new NarrationOccurrenceType(nameof(BIOME).ToLowerInvariant());
        public static readonly NarrationOccurrenceType NODE = new NarrationOccurrenceType(nameof(NODE).ToLowerInvariant());
        public static readonly NarrationOccurrenceType COMBAT = new NarrationOccurrenceType(nameof(COMBAT).ToLowerInvariant());
        /// <summary>
        /// Renaming a field changes the string it is looked up by, which breaks any CSV rows that
        /// use the old name.
        /// </summary>
        public static readonly NarrationOccurrenceType INN = new NarrationOccurrenceType(nameof(INN).ToLowerInvariant());
        public static readonly NarrationOccurrenceType ALTAR_OF_HOPE = new NarrationOccurrenceType(nameof(ALTAR_OF_HOPE).ToLowerInvariant());


    }
}
