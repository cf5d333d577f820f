/*
 * Holds one quest parsed from CSV text: its ordered quest steps and the unlocks granted when it is
 * completed. The constructor passes each CSV row to a callback that picks a parser by the row key.
 * Rows keyed "quest_steps" fill the step list, and rows keyed "on_completion_unlocks" fill the
 * unlock list. The callback returns false for any other key. The step order matters, because
 * QuestProgressInstance treats the first incomplete step as the current one and the last step as
 * the one that completes the quest.
 */
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Quest
{
    public class QuestDefinition : SerializedLibraryElement<QuestDefinition>
    {
        public readonly QuestType m_QuestType;

        private List<QuestStepDefinition> m_QuestSteps = new List<QuestStepDefinition>();
        private List<UnlockDefinition> m_OnCompletionUnlocks = new List<UnlockDefinition>();

        public QuestDefinition(string id, string csvText) : base(id)
        {
            // The callback reports whether the row was consumed. A null key or any key other than
            // the two handled ones returns false.
            CsvUtils.ParseText(csvText, m_Id, this, true, delegate (string key, string[] cells)
            {
                bool isParsed = false;
                if (key != null)
                {
                    // The negated test sends "quest_steps" rows to the else branch and tests all
                    // other keys against "on_completion_unlocks".
                    if (!(key == "quest_steps"))
                    {
                        if (key == "on_completion_unlocks")
                        {
                            // GetType() and id are passed to the parsers, which use them in their
                            // own handling of each entry.
                            isParsed = UnlockParse.ParseCellsIntoUnlocks(cells, GetType(), id, m_OnCompletionUnlocks);
                        }
                    }
                    else
                    {
                        isParsed = QuestStepParse.ParseTextIntoQuestSteps(cells, GetType(), id, m_QuestSteps);
                    }
                }
                return isParsed;
            });
        }

        public void Init()
        {
            // nothing to do
        }

        public override bool Validate()
        {
            bool isValid = true;
            // A quest fails validation without a type or without at least one step; both failures
            // are logged before returning.
            if (m_QuestType == null)
            {
                ValidationCheckUtils.LogValidationFail("Quest: [" + m_Id + "] has no m_QuestType");
                isValid = false;
            }
            if (ListUtils.IsEmpty(m_QuestSteps))
            {
                ValidationCheckUtils.LogValidationFail("Quest: [" + m_Id + "] has no quest_steps");
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Linear scan by id that stops at the first match. It returns false when the list is empty
        /// or the id is not present.
        /// </summary>
        public bool GetHasQuestStepId(string questStepId)
        {
            bool hasQuestStepId = false;
            foreach(QuestStepDefinition questStep in m_QuestSteps)
            {
                if (questStep.m_Id == questStepId)
                {
                    hasQuestStepId = true;
                    break;
                }
            }
            return hasQuestStepId;
        }

        // ----- ACCESSORS -----

        public IReadOnlyList<QuestStepDefinition> QuestSteps
        {
            // Exposes the internal list as read-only, in the order the parser appended the steps.
            get { return m_QuestSteps; }
        }

        public IReadOnlyList<UnlockDefinition> OnCompletionUnlocks
        {
            get { return m_OnCompletionUnlocks; }
        }
    }
}
