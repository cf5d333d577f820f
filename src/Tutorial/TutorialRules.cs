/*
 * Holds numeric thresholds for tutorial triggers in readonly fields. The constructor fills them
 * from the "tutorial_rules" section of the given CSV text through CsvUtils. The initializers are
 * the values before parsing, and m_noTorchTutorialLimit starts at 0.
 */
using Assets.Code.Rules;
using Assets.Code.Utils;

namespace Assets.Code.Tutorial
{
    public class TutorialRules : IRules
    {
        public readonly int m_noTorchTutorialLimit;
        public readonly int m_academicViewCombatLimit = 2;
        public readonly int m_academicViewRoundLimit = 2;
        public readonly int m_affinityTutorialLimit = 3;
        public readonly int m_doomTutorialLimit = 1;
        public readonly int m_doomMaxTutorialLimit = 4;
        /// <summary>
        /// The two float limits are fractions: 0.75 and 0.9 of a whole.
        /// </summary>
        public readonly float m_drivingHealingPercentLimit = 0.75f;
        public readonly int m_drivingInfoViewLimit = 2;
        public readonly int m_innIntroLimit = 2;
        public readonly float m_inventoryFullPercentLimit = 0.9f;
        public readonly int m_stressTutorialLimit = 5;
        public readonly int m_torchBasicsTutorialLimit = 60;
        public readonly int m_lowTorchTutorialLimit = 35;
        public readonly int m_trophiesTutorialBiomeEnterLimit = 3;

        public TutorialRules(string csvText)
        {
            CsvUtils.ParseText(csvText, "tutorial_rules", this, true, null);
        }
    }
}
