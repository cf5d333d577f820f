/*
 * Loads quest definitions from a text resource database into a string-keyed library, then checks
 * that no two PROFILE quests share a quest step. InitInternal builds one QuestDefinition from each
 * resource's name and data, calls its Init, and adds it in database order. Validate runs once all
 * elements are added, because it compares every pair of PROFILE quests in the library. Duplicates
 * are only logged and the boolean result is not used by InitInternal.
 */
using System;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Inn;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Quirk;
using Assets.Code.Resource;
using Assets.Code.UI;
using Assets.Code.Unlock;
using Assets.Code.Utils;

namespace Assets.Code.Quest
{
    /// <summary>
    /// Library of quests keyed by id; its elements are read elsewhere through
    /// SingletonMonoBehaviour&lt;Library&lt;string, QuestDefinition&gt;&gt;.
    /// </summary>
    public class LibraryQuest : Library<string, QuestDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            int numOfElements = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numOfElements; i++)
            {
                ResourceText resourceDefinition = m_ResourceDatabase.GetResourceAtIndex(i);
                // The resource name becomes the quest id, and the resource data is the CSV text
                // that the QuestDefinition constructor parses.
                QuestDefinition newLibraryElement = new QuestDefinition(resourceDefinition.m_Name, resourceDefinition.m_Data);
                newLibraryElement.Init();
                this.AddLibraryElement(newLibraryElement);
            }

            // check validity
            Validate();
        }

        private bool Validate()
        {
            bool isValid = true;
            int numOfElements = this.GetNumberOfLibraryElements();
            for (int i = 0; i < numOfElements; i++)
            {
                QuestDefinition questDefinition = GetLibraryElementAtIndex(i);
                if (questDefinition.m_QuestType == QuestType.PROFILE)
                {
                    // Starting at i + 1 compares each unordered pair once. With PROFILE quests A,
                    // B and C it checks A–B, A–C and B–C, and it never checks a quest against
                    // itself.
                    for (int j = i + 1; j < numOfElements; j++)
                    {
                        QuestDefinition otherQuestDefinition = GetLibraryElementAtIndex(j);
                        if (otherQuestDefinition.m_QuestType == QuestType.PROFILE)
                        {
                            foreach (QuestStepDefinition questStepDefinition in questDefinition.QuestSteps)
                            {
                                if (otherQuestDefinition.QuestSteps.Contains(questStepDefinition))
                                {
                                    // Each shared step is reported under the later quest's id, so
                                    // a step shared by three quests is logged for each pair, three
                                    // times in all.
                                    Debug.LogError("Quest: [" + otherQuestDefinition.m_Id + "] has duplicate quest step [" + questStepDefinition.m_Id + "]");
                                    isValid = false;
                                }
                            }
                        }
                    }
                }
            }

            return isValid;
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return this.m_ResourceDatabase;
        }

        /// <summary>
        /// Returns true to the base Library's empty-elements hook for this library.
        /// </summary>
        protected override bool GetIsEmptyElementsValid()
        {
            return true;
        }
    }
}
