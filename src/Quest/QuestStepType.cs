/*
 * Custom enum of quest step kinds. Each kind states whether its steps need a quest-type string.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Quest
{
    public class QuestStepType : CustomEnum<QuestStepType>
    {
        private QuestStepType(string name, bool hasQuestTypeString) : base(name)
        {
            m_HasQuestTypeString = hasQuestTypeString;
        }

        [StaticInitializer]
        public readonly static QuestStepType STAGE_COACH_UPGRADE_EQUIP = new QuestStepType("STAGE_COACH_UPGRADE_EQUIP".ToLowerInvariant(), true);
        public readonly static QuestStepType INN_BONUS = new QuestStepType("INN_BONUS".ToLowerInvariant(), true);
        public readonly static QuestStepType LOOT = new QuestStepType("LOOT".ToLowerInvariant(), false);

        /// <summary>
        /// True for STAGE_COACH_UPGRADE_EQUIP and INN_BONUS, false for LOOT.
        /// </summary>
        public readonly bool m_HasQuestTypeString;
    }
}
