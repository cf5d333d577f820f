/*
 * Holds stage coach slot settings read from CSV text, following the same pattern as HeroRules.
 * Slot counts for general, trophy, pet and torch slots default to one. The parameterless
 * constructor creates the general, trophy and pet unlock lists. The CSV constructor chains to it
 * and then passes ParseText a callback that appends unlocks into the list for the general, trophy
 * or pet key, returning false for any other key. The lists are exposed as read-only views.
 */
using System.Collections.Generic;
using Assets.Code.Rules;
using Assets.Code.Unlock;
using Assets.Code.Utils;

namespace Assets.Code.Game
{
    public class StageCoachRules : IRules
    {
        private const string CSV_KEY_GENERAL_SLOT_UNLOCKS = "general_slot_unlocks";
        private const string CSV_KEY_TROPHY_SLOT_UNLOCKS = "trophy_slot_unlocks";
        private const string CSV_KEY_PET_SLOT_UNLOCKS = "pet_slot_unlocks";

        /// <summary>
        /// Each slot count starts at 1 through its field initializer.
        /// </summary>
        public readonly int m_GeneralNumberOfSlots = 1;
        List<Unlock.UnlockDefinition> m_GeneralSlotUnlocks;

        public readonly int m_TrophyNumberOfSlots = 1;
        List<Unlock.UnlockDefinition> m_TrophySlotUnlocks;

        public readonly int m_PetNumberOfSlots = 1;
        List<Unlock.UnlockDefinition> m_PetSlotUnlocks;

        public readonly int m_TorchNumberOfSlots = 1;
        List<Unlock.UnlockDefinition> m_TorchSlotUnlocks;

        public StageCoachRules()
        {
            // Created before parsing, because the CSV callback appends into these instances.
            m_GeneralSlotUnlocks = new List<Unlock.UnlockDefinition>();
            m_TrophySlotUnlocks = new List<Unlock.UnlockDefinition>();
            m_PetSlotUnlocks = new List<Unlock.UnlockDefinition>();
        }

        /// <summary>
        /// Chaining to this() guarantees the lists exist before the parse callback first runs.
        /// </summary>
        public StageCoachRules(string csvText) : this()
        {
            CsvUtils.ParseText(csvText, "stage_coach_rules", this, true, (key, cells) =>
            {
                var success = false;

                // Only these three keys are handled; an unrecognised key leaves success false and
                // returns it.
                switch (key)
                {
                    case CSV_KEY_GENERAL_SLOT_UNLOCKS:
                        success = Unlock.UnlockParse.ParseCellsIntoUnlocks(cells, GetType(), null, m_GeneralSlotUnlocks);
                        break;
                    case CSV_KEY_TROPHY_SLOT_UNLOCKS:
                        success = Unlock.UnlockParse.ParseCellsIntoUnlocks(cells, GetType(), null, m_TrophySlotUnlocks);
                        break;
                    case CSV_KEY_PET_SLOT_UNLOCKS:
                        success = Unlock.UnlockParse.ParseCellsIntoUnlocks(cells, GetType(), null, m_PetSlotUnlocks);
                        break;
                }

                return success;
            });
        }

        /// <summary>
        /// Each property returns the stored list itself, not a copy, so callers see later additions
        /// but cannot add entries.
        /// </summary>
        public IReadOnlyList<Unlock.UnlockDefinition> GeneralSlotUnlocks { get { return m_GeneralSlotUnlocks; } }
        public IReadOnlyList<Unlock.UnlockDefinition> TrophySlotUnlocks { get { return m_TrophySlotUnlocks; } }
        public IReadOnlyList<Unlock.UnlockDefinition> PetSlotUnlocks { get { return m_PetSlotUnlocks; } }
        public IReadOnlyList<Unlock.UnlockDefinition> TorchSlotUnlocks { get { return m_TorchSlotUnlocks; } }
    }
}
