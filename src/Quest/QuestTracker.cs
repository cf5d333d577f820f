/*
 * Tracks which quests and quest steps a player has completed. Both kinds of id are kept in one
 * list of completed ids. Completing a quest first marks each of its not-yet-complete steps
 * complete, firing a step event for each. It then records the quest id, grants the quest's
 * completion unlocks to the given container, and fires the quest event. The list round-trips
 * through the per-field JSON helpers.
 */
using Assets.Code.Game;
using Assets.Code.Quest.Events;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using RedExternal;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Quest
{
    public class QuestTracker : IJsonSerializable, IQuestTracker
    {
        private List<string> m_QuestCompleteIds;

        public QuestTracker()
        {
            m_QuestCompleteIds = new List<string>();
        }

        public void AddQuestComplete(QuestDefinition questDefinition, IUnlockContainer unlockContainer)
        {
            // A null quest does nothing: no ids, unlocks or events.
            if (questDefinition != null)
            {
                foreach (var questStepDefinition in questDefinition.QuestSteps)
                {
                    // Only incomplete steps are added, so finishing a quest whose steps are partly
                    // done records and announces just the remaining ones.
                    if (!GetIsQuestStepComplete(questStepDefinition))
                    {
                        AddQuestStepComplete(questStepDefinition, questDefinition);
                    }
                }

                AddComplete(questDefinition.m_Id);

                foreach (var unlock in questDefinition.OnCompletionUnlocks)
                {
                    // Unlocks are granted before the completion event fires, so listeners of that
                    // event see them.
                    unlockContainer.AddUnlock(unlock.m_Id);
                }

                EventQuestCompleted.Trigger(questDefinition.m_Id);

                RedDebug.Log(TextBasedEditorPrefsBaseType.QUEST_TAG, "Quest Complete: [" + questDefinition.m_Id + "]");
            }
        }

        public void AddQuestStepComplete(QuestStepDefinition questStepDefinition, QuestDefinition questDefinition)
        {
            if (questStepDefinition != null)
            {
                // Records the step even if it was already recorded. AddQuestComplete checks
                // completion first to avoid duplicates. questDefinition must be non-null here,
                // because its id goes into the event.
                AddComplete(questStepDefinition.m_Id);

                EventQuestStepCompleted.Trigger(questStepDefinition.m_QuestStepType, questStepDefinition.m_Id, questDefinition.m_Id);

                RedDebug.Log(TextBasedEditorPrefsBaseType.QUEST_TAG, "QuestStep complete: [" + questStepDefinition.m_Id + "]");
            }
        }

        private void AddComplete(string completeId)
        {
            // Appends without a duplicate check, so the same id can appear more than once.
            m_QuestCompleteIds.Add(completeId);
        }

        public bool GetIsQuestComplete(QuestDefinition questDefinition)
        {
            bool isComplete = false;
            // A null definition counts as not complete.
            if (questDefinition != null)
            {
                isComplete = GetIsComplete(questDefinition.m_Id);
            }

            return isComplete;
        }

        public bool GetIsQuestStepComplete(QuestStepDefinition questStepDefinition)
        {
            bool isComplete = false;
            if (questStepDefinition != null)
            {
                isComplete = GetIsComplete(questStepDefinition.m_Id);
            }

            return isComplete;
        }

        private bool GetIsComplete(string completeId)
        {
            return m_QuestCompleteIds.Contains(completeId);
        }

        public void Clear()
        {
            // Empties the list in place, forgetting all completed quests and steps.
            m_QuestCompleteIds.Clear();
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public static QuestTracker FromJson(JToken data)
        {
            return JsonSerializationUtils.PerFieldFromJson<QuestTracker>(data);
        }
    }
}
