/*
 * Describes one story alignment by its id, the alignments it is harmonious with and those it is
 * disharmonious with, all read from CSV text. PostInit checks that each referenced id exists in
 * the alignment library. GetAlignmentType classifies another alignment against these lists.
 */
using Assets.Code.Library;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Story
{
    public class StoryAlignmentDefinition : ILibraryElement<string>
    {
        // ------------------------------------------------------------------------------
        // Compound Members
        // ------------------------------------------------------------------------------

        public readonly string m_Id;
        public readonly IReadOnlyList<string> m_HarmoniousAlignments;
        public readonly IReadOnlyList<string> m_DisharmoniousAlignments;

        // ------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------

        public StoryAlignmentDefinition()
        {
            // Both lists start empty. If the CSV sets neither list, every id is classified as
            // NEUTURAL.
            m_HarmoniousAlignments = new List<string>();
            m_DisharmoniousAlignments = new List<string>();
        }

        public StoryAlignmentDefinition(string id, string csvText)
            : this()
        {
            m_Id = id;

            // Fills this definition's fields from the CSV text, with the id as the parse id.
            CsvUtils.ParseText(csvText, m_Id, this);
        }

        public void PostInit()
        {
            // Logs an error for each referenced id that is missing from the library but keeps it
            // in the list. For a correct result, the library must already hold all alignments.
            void ValidateAlignments(IReadOnlyList<string> alignments)
            {
                foreach (string alignmentId in alignments)
                {
                    // Filter out callout if definition is found - if definition is not defined it's a data validation issue
                    if (SingletonMonoBehaviour<Library<string, StoryAlignmentDefinition>>.Instance.GetLibraryElement(
                            alignmentId) == null)
                    {
                        Debug.LogErrorFormat("StoryAlignment: Story {0} has invalid alignment {1}", m_Id, alignmentId);
                    }
                }
            }
            ValidateAlignments(m_HarmoniousAlignments);
            ValidateAlignments(m_DisharmoniousAlignments);
        }

        public StoryAlignmentType GetAlignmentType(StoryAlignmentDefinition alignmentDefinition)
        {
            return GetAlignmentType(alignmentDefinition.m_Id);
        }

        public StoryAlignmentType GetAlignmentType(string alignmentId)
        {
            // The harmonious list is checked first, so an id in both lists gives HARMONIOUS. An id
            // in neither list gives NEUTURAL.
            StoryAlignmentType alignmentType = StoryAlignmentType.NEUTURAL;
            if (m_HarmoniousAlignments.Contains(alignmentId))
            {
                alignmentType = StoryAlignmentType.HARMONIOUS;
            }
            else if (m_DisharmoniousAlignments.Contains(alignmentId))
            {
                alignmentType = StoryAlignmentType.DISHARMONIOUS;
            }
            return alignmentType;
        }

        // ------------------------------------------------------------------------------
        // Overrides
        // ------------------------------------------------------------------------------
        
        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public bool Validate()
        {
            return true;
        }
    }
}
