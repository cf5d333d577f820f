using System;
using Assets.Code.Library;
using Assets.Code.Utils;
using UnityEngine;
using System.Collections.Generic;
using Assets.Code.Story;
using RedExternal;

namespace Assets.Code.Quest
{
    /// <summary>
    /// Resolves quest step ids from CSV cells against the quest step library.
    /// </summary>
    public static class QuestStepParse
    {
        public const String CSV_KEY_QUEST_STEPS = "quest_steps";

        public static bool ParseTextIntoQuestSteps(string[] cells, Type type, string id, List<QuestStepDefinition> destinationQuestSteps)
        {
            bool questStepsAdded = false;

            // cells[0] is skipped. Every later cell is treated as a step id, and a failed lookup
            // logs an error but the loop continues. Example: cells ["x", "a", "b"] with only "a"
            // known adds "a", logs "b", and returns true. The result is false only when no cell
            // resolves.
            for (int i = 1; i < cells.Length; i++)
            {
                var questStepId = cells[i];
                var questStepDef = Library<string, QuestStepDefinition>.Instance.GetLibraryElement(questStepId);
                if (questStepDef != null)
                {
                    destinationQuestSteps.Add(questStepDef);
                    questStepsAdded = true;
                }
                else
                {
                    Debug.LogError(type + ": " + id + " has missing quest step with id: " + questStepId);
                }
            }

            return questStepsAdded;
        }
    }
}
