/*
 * Records and queries the completion of quests and their steps. Completing a quest also takes an
 * IUnlockContainer, and completing a step takes the QuestDefinition it belongs to.
 */
using Assets.Code.Unlock;

namespace Assets.Code.Quest
{
    public interface IQuestTracker
    {
        void AddQuestComplete(QuestDefinition questDefinition, IUnlockContainer unlockContainer);
        void AddQuestStepComplete(QuestStepDefinition questStepDefinition, QuestDefinition questDefinition);

        bool GetIsQuestComplete(QuestDefinition questDefinition);
        bool GetIsQuestStepComplete(QuestStepDefinition questStepDefinition);
    }
}
