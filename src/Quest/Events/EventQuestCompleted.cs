/*
 * Event broadcast when a whole quest completes. Trigger is the only way to build and send it,
 * because the constructor is private.
 */
using Assets.Code.Events;

namespace Assets.Code.Quest.Events
{
    public class EventQuestCompleted : EventBase
    {
        private EventQuestCompleted(string questId)
        {
            m_QuestId = questId;
        }

        public static void Trigger(string questId)
        {
            // Builds the event with the quest id and hands it straight to the event manager.
            EventManager.TriggerEvent(new EventQuestCompleted(questId));
        }

        public readonly QuestStepType m_QuestStepType;
        public readonly string m_QuestStepId;
        public readonly string m_QuestId;
    }
}
