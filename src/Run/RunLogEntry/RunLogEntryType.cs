/*
 * Defines display priorities and entry kinds as CustomEnum classes. Each priority owns a 100-wide
 * band of values derived from its EnumValue. Each entry type stores a display value counted down
 * from the top of its priority's band by its own EnumValue, so types sharing a priority get
 * distinct values within that band.
 */
using Assets.Code.Utils;
using System;

namespace Assets.Code.Run.RunLogEntry
{
    public class RunLogEntryDisplayPriority : CustomEnum<RunLogEntryDisplayPriority>
    {
        /// <summary>
        /// Width of each priority band.
        /// </summary>
        private const int DISPLAY_PRIORITY_RANGE = 100;

        /// <summary>
        /// Names are stored lower-case, for example "low".
        /// </summary>
        public static readonly RunLogEntryDisplayPriority LOW = new RunLogEntryDisplayPriority("LOW".ToLowerInvariant());
        public static readonly RunLogEntryDisplayPriority DEFAULT = new RunLogEntryDisplayPriority("DEFAULT".ToLowerInvariant());
        public static readonly RunLogEntryDisplayPriority HIGH = new RunLogEntryDisplayPriority("HIGH".ToLowerInvariant());

        /// <summary>
        /// For a priority whose EnumValue is 1, RangeStart is 100 and RangeEnd is 199.
        /// </summary>
        public int RangeStart { get { return EnumValue * DISPLAY_PRIORITY_RANGE; } }
        public int RangeEnd { get { return (EnumValue + 1) * DISPLAY_PRIORITY_RANGE - 1; } }

        private RunLogEntryDisplayPriority(string name)
            : base(name)
        {
        }
    }

    public class RunLogEntryType : CustomEnum<RunLogEntryType>
    {
        /// <summary>
        /// Derived once in the constructor and never changed afterwards.
        /// </summary>
        public readonly int m_DisplayPrirorityValue;

        public static readonly RunLogEntryType INN = new RunLogEntryType("INN".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType INN_BONUS = new RunLogEntryType("INN_BONUS".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType RESERVE = new RunLogEntryType("RESERVE".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType BIOME_GOAL = new RunLogEntryType("BIOME_GOAL".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType QUIRK = new RunLogEntryType("QUIRK".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType BOSS_KILL = new RunLogEntryType("BOSS_KILL".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType HERO_DEATH = new RunLogEntryType("HERO_DEATH".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType RELATIONSHIP = new RunLogEntryType("RELATIONSHIP".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType MELTDOWN = new RunLogEntryType("MELTDOWN".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType HIRE_RETURN = new RunLogEntryType("HIRE_RETURN".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        /// <summary>
        /// The only type with HIGH priority; every other type uses DEFAULT.
        /// </summary>
        public static readonly RunLogEntryType END_RUN = new RunLogEntryType("END_RUN".ToLowerInvariant(), RunLogEntryDisplayPriority.HIGH);
        public static readonly RunLogEntryType RUN_GOAL = new RunLogEntryType("RUN_GOAL".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);
        public static readonly RunLogEntryType REMOVE_DISEASE = new RunLogEntryType("REMOVE_DISEASE".ToLowerInvariant(), RunLogEntryDisplayPriority.DEFAULT);

        private RunLogEntryType(string name, RunLogEntryDisplayPriority displayPriority)
            : base(name)
        {
            // Counts down from the band's top. For example, with RangeEnd 199 and a type whose
            // EnumValue is 3, the value is 196. It stays inside the band only while the type's
            // EnumValue is at most 99.
            m_DisplayPrirorityValue = displayPriority.RangeEnd - EnumValue;
        }
    }
}
