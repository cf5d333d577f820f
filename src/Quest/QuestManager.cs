/*
 * Tracks progress on quests and turns game events into quest step checks. Init subscribes to
 * events and creates one progress instance for each PROFILE quest in the quest library; the
 * current profile serves as both tracker and unlock container. Each instance's run data container
 * becomes a child of the manager's container. Stage coach inventory additions and inn START
 * transitions go to CheckAllCurrentQuestSteps, which offers a step type and string to every
 * instance. The query methods read completion back from these instances.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Resource;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Unlock;
using Assets.Code.Utils;

namespace Assets.Code.Quest
{
    public class QuestManager
    {
        /// <summary>
        /// Root container tagged SourceType.QUEST. Its children are the per-quest containers, and
        /// each of those holds the current step's container.
        /// </summary>
        private DataContainer m_RunDataContainer;
        private List<QuestProgressInstance> m_QuestProgressInstances = new List<QuestProgressInstance>();

        public QuestManager()
        {
            // Built in the constructor, so RunDataContainer is non-null before Init runs.
            m_RunDataContainer = new DataContainer(SourceType.QUEST);
        }

        public void Init()
        {
            AddEventListeners();

            // initialize profile quest instances
            int numOfQuestDefinitions = SingletonMonoBehaviour<Library<string, QuestDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int i = 0; i < numOfQuestDefinitions; i++)
            {
                QuestDefinition questDefinition = SingletonMonoBehaviour<Library<string, QuestDefinition>>.Instance.GetLibraryElementAtIndex(i);
                // Only PROFILE quests get instances here. Quests of other types are not advanced
                // by events and count as incomplete in every query.
                if (questDefinition.m_QuestType == QuestType.PROFILE)
                {
                    // The profile is passed twice, once as the quest tracker that stores completed
                    // steps and once as the unlock container that receives completion unlocks.
                    QuestProgressInstance profileQuest = new QuestProgressInstance(questDefinition, SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile(), SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile());
                    this.AddQuestProgressInstance(profileQuest);
                }
            }
        }

        /// <summary>
        /// Removes only the listeners. The instances and child containers stay, so a second Init
        /// adds another instance for each profile quest.
        /// </summary>
        public void Destroy()
        {
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);
        }

        private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange inventoryItemQtyChangeEvent)
        {
            // Only additions count, and only when the target inventory belongs to the stage coach.
            // The added item's id is the string matched against step data.
            if (inventoryItemQtyChangeEvent.IsAdd
                && SingletonMonoBehaviour<Assets.Code.Run.RunBhv>.Instance.StageCoach.GetIsStageCoachInventory(inventoryItemQtyChangeEvent.m_inventory))
            {
                this.CheckAllCurrentQuestSteps(QuestStepType.STAGE_COACH_UPGRADE_EQUIP, inventoryItemQtyChangeEvent.m_itemDef.m_id);
            }
        }

        private void HandleEventInnStateChanged(EventInnStateChanged innStateChangedEvent)
        {
            // Only the transition into START triggers checks. Each active inn bonus is offered
            // separately, so two bonuses can complete two steps in sequence within one event.
            if (innStateChangedEvent.m_ToInnState == InnState.START)
            {
                foreach (InnBonusDefinition innBonusDef in innStateChangedEvent.m_InnBonusDefinitions)
                {
                    this.CheckAllCurrentQuestSteps(QuestStepType.INN_BONUS, innBonusDef.m_Id);
                }
            }
        }

        /// <summary>
        /// The order is fixed: store the instance, refresh its container so it holds the current
        /// step's data, then attach it under the manager's container.
        /// </summary>
        private void AddQuestProgressInstance(QuestProgressInstance questProgressInstance)
        {
            m_QuestProgressInstances.Add(questProgressInstance);
            questProgressInstance.RefreshDataContainers();
            m_RunDataContainer.AddChild(questProgressInstance.RunDataContainer);
        }

        public void CheckAllCurrentQuestSteps(QuestStepType questStepType, string questStepString)
        {
            // While this editor pref is set, checks are skipped. Events that arrive then are not
            // queued, so those steps have to be met again later.
            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.RUN_QUEST_PAUSE_PROGRESS))
            {
                RedExternal.RedDebug.Log(TextBasedEditorPrefsBaseType.QUEST_TAG, "Checking questStepType: [" + questStepType.GetName() + "] questStepString: [" + questStepString + "]");
                foreach (QuestProgressInstance questProgressInstance in m_QuestProgressInstances)
                {
                    // Every instance is checked, and each advances at most its own current step.
                    // One event can therefore complete a step in several quests, but only one step
                    // per quest.
                    questProgressInstance.CheckCurrentQuestStep(questStepType, questStepString);
                }
            }
        }

        public bool GetIsQuestComplete(string questId)
        {
            bool isComplete = false;
            foreach (QuestProgressInstance questProgressInstance in m_QuestProgressInstances)
            {
                // True if any instance with that quest id is complete. An unknown id, or a
                // non-profile quest with no instance, gives false.
                if (questProgressInstance.m_QuestDefinition.m_Id == questId
                    && questProgressInstance.GetIsQuestComplete())
                {
                    isComplete = true;
                    break;
                }
            }
            return isComplete;
        }

        public bool GetIsQuestStepComplete(string questStepId)
        {
            bool isComplete = false;
            // get definition
            QuestStepDefinition questStepDef = SingletonMonoBehaviour<Library<string, QuestStepDefinition>>.Instance.GetLibraryElement(questStepId);
            if (questStepDef != null)
            {
                // search progress instances
                foreach (QuestProgressInstance questProgressInstance in m_QuestProgressInstances)
                {
                    // Instances whose quest lacks this step report false, so only quests that
                    // contain the step are consulted.
                    if (questProgressInstance.GetIsQuestStepComplete(questStepDef))
                    {
                        isComplete = true;
                        break;
                    }
                }
            }
            return isComplete;
        }

        public bool GetIsQuestStepCurrent(string questStepId)
        {
            bool isCurrent = false;
            // search progress instances
            foreach (QuestProgressInstance questProgressInstance in m_QuestProgressInstances)
            {
                // The current step is the first incomplete one. It is null for a finished quest,
                // which the null check skips.
                QuestStepDefinition currentQuestStep = questProgressInstance.GetCurrentQuestStepDefinition();
                if (currentQuestStep != null && currentQuestStep.m_Id == questStepId)
                {
                    isCurrent = true;
                    break;
                }
            }
            return isCurrent;
        }

        public IReadOnlyList<QuestDefinition> GetQuestsWithCompletedQuestStepId(string questStepId)
        {
            // get definition
            QuestStepDefinition questStepDef = SingletonMonoBehaviour<Library<string, QuestStepDefinition>>.Instance.GetLibraryElement(questStepId);
            return this.GetQuestsWithCompletedQuestStep(questStepDef);
        }

        public IReadOnlyList<QuestDefinition> GetQuestsWithCompletedQuestStep(QuestStepDefinition questStep)
        {
            // Stays null when nothing matches, so callers receive null rather than an empty list.
            List<QuestDefinition> retList = null;
            if (questStep != null)
            {
                // search progress instances
                foreach (QuestProgressInstance questProgressInstance in m_QuestProgressInstances)
                {
                    if (questProgressInstance.GetIsQuestStepComplete(questStep))
                    {
                        if (retList == null)
                        {
                            retList = new List<QuestDefinition>();
                        }
                        retList.Add(questProgressInstance.m_QuestDefinition);
                    }
                }
            }
            // Null for a null step, or when no quest has completed it.
            return retList;
        }

        public IReadOnlyList<QuestDefinition> GetQuestsWithQuestStepTypeString(string questTypeString)
        {
            List<QuestDefinition> retList = null;
            // search progress instances
            foreach (QuestProgressInstance questProgressInstance in m_QuestProgressInstances)
            {
                foreach (QuestStepDefinition questStepDef in questProgressInstance.m_QuestDefinition.QuestSteps)
                {
                    // A quest is added once for each matching step, so a quest with two steps of
                    // the same type string appears twice in the list. The list is null when
                    // nothing matches.
                    if (questTypeString == questStepDef.QuestTypeString)
                    {
                        if (retList == null)
                        {
                            retList = new List<QuestDefinition>();
                        }
                        retList.Add(questProgressInstance.m_QuestDefinition);
                    }
                }
            }
            return retList;
        }

        // ----- ACCCESSORS -----

        // Data containers
        public DataContainer RunDataContainer
        {
            get { return m_RunDataContainer; }
        }
    }
}
