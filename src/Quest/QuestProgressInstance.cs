using Assets.Code.Data;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using System;

namespace Assets.Code.Quest
{
    /// <summary>
    /// Progress for one quest, read from and written to a tracker. The current step is the first
    /// incomplete step in definition order, and a quest with no incomplete steps counts as
    /// complete.
    /// </summary>
    public class QuestProgressInstance
    {
        public readonly QuestDefinition m_QuestDefinition;
        public readonly IQuestTracker m_QuestTracker;
        public readonly IUnlockContainer m_UnlockContainer;

        private readonly DataContainer m_RunDataContainer;

        public QuestProgressInstance(QuestDefinition questDefinition, IQuestTracker questTracker, IUnlockContainer unlockContainer)
        {
            m_QuestDefinition = questDefinition;
            m_QuestTracker = questTracker;
            m_UnlockContainer = unlockContainer;

            m_RunDataContainer = new DataContainer();
        }

        public bool GetIsQuestComplete()
        {
            // A quest with no steps counts as complete immediately.
            return this.GetCurrentQuestStepDefinition() == null;
        }

        public bool GetIsQuestStepComplete(QuestStepDefinition questStep)
        {
            bool isComplete = false;
            // Steps that do not belong to this quest are reported as not complete, even if the
            // tracker has them.
            if (ListUtils.Contains(m_QuestDefinition.QuestSteps, questStep))
            {
                isComplete = m_QuestTracker.GetIsQuestStepComplete(questStep);
            }
            return isComplete;
        }

        public QuestStepDefinition GetCurrentQuestStepDefinition()
        {
            QuestStepDefinition currentQuestStep = null;
            // Completion is read from the tracker each call. Nothing is cached here.
            foreach (QuestStepDefinition questStep in m_QuestDefinition.QuestSteps)
            {
                if (!m_QuestTracker.GetIsQuestStepComplete(questStep))
                {
                    currentQuestStep = questStep;
                    break;
                }
            }
            return currentQuestStep;
        }

        // returns true if the current questStep matched the type and value and was marked complete
        public bool CheckCurrentQuestStep(QuestStepType questStepType, string questStepString)
        {
            bool wasStepCompleted = false;

            // get the current quest step
            QuestStepDefinition currentQuestStep = this.GetCurrentQuestStepDefinition();

            // verify type and value
            if (currentQuestStep != null
                && currentQuestStep.m_QuestStepType == questStepType
                && currentQuestStep.QuestTypeString == questStepString)
            {
                // mark as complete
                m_QuestTracker.AddQuestStepComplete(currentQuestStep, m_QuestDefinition);
                wasStepCompleted = true;

                // check if that was the last quest step
                if (ListUtils.Last(m_QuestDefinition.QuestSteps) == currentQuestStep)
                {
                    // mark the quest as complete if this was the final quest step
                    m_QuestTracker.AddQuestComplete(m_QuestDefinition, m_UnlockContainer);
                }
            }
            // Refreshes only on change, so the run container moves to the next step's data, or is
            // left empty once the quest is complete.
            if (wasStepCompleted)
            {
                RefreshDataContainers();
            }
            return wasStepCompleted;
        }

        public void RefreshDataContainers()
        {
            // blank out data container
            m_RunDataContainer.Clear();

            // get the current quest step
            QuestStepDefinition currentQuestStep = this.GetCurrentQuestStepDefinition();

            // add in data container from quest step definition
            if (currentQuestStep != null)
            {
                m_RunDataContainer.AddChild(currentQuestStep.RunDataContainer);
            }
        }

        // ----- ACCCESSORS -----

        // Data containers
        public DataContainer RunDataContainer
        {
            get { return m_RunDataContainer; }
        }
    }
}
