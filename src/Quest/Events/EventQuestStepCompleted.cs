/*
 * Event broadcast whenever a single quest step completes. It carries the step's type, the step's
 * id and the id of the quest that owns the step. The private constructor means Trigger is the only
 * way to build and send one.
 */
using Assets.Code.Events;

namespace Assets.Code.Quest.Events
{
    public class EventQuestStepCompleted : EventBase
    {
        private EventQuestStepCompleted(QuestStepType questStepType, string questStepId, string questId)
        {
            m_QuestStepType = questStepType;
            m_QuestStepId = questStepId;
            m_QuestId = questId;
        }

        public static void Trigger(QuestStepType questStepType, string questStepId, string questId)
        {
            // QuestTracker calls this once per step it marks complete, before the owning quest's
            // own completion event.
            EventManager.TriggerEvent(new EventQuestStepCompleted(questStepType, questStepId, questId));
        }

        public readonly QuestStepType m_QuestStepType;
        public readonly string m_QuestStepId;
        public readonly string m_QuestId;
    }
}
