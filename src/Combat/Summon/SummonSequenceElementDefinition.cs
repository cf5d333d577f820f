/*
 * Defines one step of a summon sequence and the helper that resolves sequence ids from CSV. The
 * definition parses its any-conditions and all-conditions lists from CSV rows, and Validate checks
 * that a set actor class id exists in the actor class library. SummonSequenceParse turns a CSV row
 * of element ids into definitions looked up from the library, keeping their order and logging ids
 * it cannot resolve. A controller configuration therefore depends on these elements being loaded
 * before it.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Condition;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat.Summon
{
    public class SummonSequenceElementDefinition : SerializedLibraryElement<SummonSequenceElementDefinition>
    {
        /// <summary>
        /// Two separate condition lists filled from the any_conditions and all_conditions rows;
        /// exposed read-only at the end of the class.
        /// </summary>
        private List<ConditionDefinition> m_AnyConditions;
        private List<ConditionDefinition> m_AllConditions;

        public readonly string m_ActorClassId;
        public readonly SummonLocationType m_LocationType;

        public readonly bool m_IfRoom;

        public SummonSequenceElementDefinition(string id, string csvText) : base(id)
        {
            m_AnyConditions = new List<ConditionDefinition>();
            m_AllConditions = new List<ConditionDefinition>();

            // Each row's key picks a parser; unknown keys return false from the delegate.
            CsvUtils.ParseText(csvText, m_Id, this, true, delegate (string key, string[] cells)
            {
                bool didParse = false;

                switch (key)
                {
                    case "any_conditions":
                        // Several rows with the same key append to the same list rather than
                        // replacing it.
                        didParse = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AnyConditions);
                        break;

                    case "all_conditions":
                        didParse = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AllConditions);
                        break;
                }

                return didParse;
            });
        }

        public void Init()
        {
            
        }

        public override bool Validate()
        {
            bool isValid = true;

            // A null class id skips the check entirely, so the definition passes validation.
            if(m_ActorClassId != null)
            {
                // A class id that is set but has no matching entry in the actor class library logs
                // a failure and makes the definition invalid.
                if(SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(m_ActorClassId) == null)
                {
                    ValidationCheckUtils.LogValidationFail(String.Format("Effect:[{0}] has invalid actor class id {1}]", m_Id, m_ActorClassId));
                    isValid = false;
                }
            }

            return isValid;
        }

        public IReadOnlyList<ConditionDefinition> AnyConditions => m_AnyConditions;
        public IReadOnlyList<ConditionDefinition> AllConditions => m_AllConditions;
    }

    public static class SummonSequenceParse
    {
        public const string CSV_KEY_SEQUENCE = "sequence";

        /// <summary>
        /// Returns true if at least one id resolved; an empty row, or a row with no known ids,
        /// returns false.
        /// </summary>
        public static bool ParseTextIntoSummonSequence(string[] cells, Type type, string id, List<SummonSequenceElementDefinition> destinationSummonSequenceElements)
        {
            bool didParse = false;

            // Starts at 1 because cell 0 holds the row key.
            for (int i = 1; i < cells.Length; i++)
            {
                string elementId = cells[i];

                // A repeated id is looked up and appended again, so the same element can appear
                // more than once in the sequence.
                SummonSequenceElementDefinition summonSequenceElement = SingletonMonoBehaviour<Library<string, SummonSequenceElementDefinition>>.Instance.GetLibraryElement(elementId);

                if (summonSequenceElement != null)
                {
                    destinationSummonSequenceElements.Add(summonSequenceElement);
                    didParse = true;
                }
                else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    // Ids that do not resolve are skipped and logged unless the skip-validation
                    // debug preference is on, in which case they are dropped silently.
                    ValidationCheckUtils.LogValidationFail(
                        $"{type.Name}: {id} has missing affinity tick trigger with id: {elementId}");
                }
            }

            return didParse;
        }       
    }
}
