using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Story
{
    /// <summary>
    /// A set of draw-tag swaps and removals. From and To tags are paired by index, so both lists
    /// must be the same length.
    /// </summary>
    public class StoryChoiceReplacementDefinition : SerializedLibraryElement<StoryChoiceReplacementDefinition>
    {
        public readonly IReadOnlyList<string> m_FromDrawTags = new List<string>();
        public readonly IReadOnlyList<string> m_ToDrawTags = new List<string>();
        public readonly IReadOnlyList<string> m_RemoveDrawTags = new List<string>();

        public StoryChoiceReplacementDefinition(string id, string csvText)
            : base(id)
        {
            CsvUtils.ParseText(csvText, id, this, true, null);
        }
        public void Init()
        {
        }
        /// <summary>
        /// Tag checks wait until PostInit, because the full set of draw tags exists only once every
        /// story choice has loaded.
        /// </summary>
        public void PostInit()
        {
            PostInitValidate();
        }
        public override bool Validate()
        {
            bool isValidDefinition = true;

            // A length mismatch is logged, but the definition still counts as valid.
            if (m_FromDrawTags.Count != m_ToDrawTags.Count)
            {
                ValidationCheckUtils.LogValidationFail($"StoryChoiceReplacement: [{m_Id}] m_FromDrawTags and m_ToDrawTags are not the same size");
            }

            return isValidDefinition;
        }
        public void PostInitValidate()
        {
            void ValidateStoryDrawTags(IReadOnlyList<string> drawTags)
            {
                foreach (string drawTag in drawTags)
                {
                    if (!LibraryStoryChoice.LibraryStoryChoiceInstance.AllDrawTags.Contains(drawTag))
                    {
                        ValidationCheckUtils.LogValidationFail($"StoryChoiceReplacement: [{m_Id}] has invalid draw tag [{drawTag}]");
                    }
                }
            }

            ValidateStoryDrawTags(m_FromDrawTags);
            ValidateStoryDrawTags(m_ToDrawTags);
            ValidateStoryDrawTags(m_RemoveDrawTags);
        }
    }

    public static class StoryChoiceReplacementParse
    {
        public const string CSV_KEY_STORY_CHOICE_REPLACEMENTS = "story_choice_replacements";

        /// <summary>
        /// Cell 0 holds the row key; every later cell is a replacement id. Missing ids are logged
        /// and skipped, and the result is true if at least one id resolved.
        /// </summary>
        public static bool ParseTextIntoNodeReplacements(string[] cells, Type type, string id, List<StoryChoiceReplacementDefinition> destinationStoryChoiceReplacements)
        {
            bool hasParsed = false;
            for (int i = 1; i < cells.Length; i++)
            {
                string libraryId = cells[i];
                StoryChoiceReplacementDefinition storyChoiceReplacement = SingletonMonoBehaviour<Library<string, StoryChoiceReplacementDefinition>>.Instance.GetLibraryElement(libraryId);
                if (storyChoiceReplacement != null)
                {
                    destinationStoryChoiceReplacements.Add(storyChoiceReplacement);
                    hasParsed = true;
                }
                else
                {
                    ValidationCheckUtils.LogValidationFail($@"{type.Name}: {id} has missing story choice replacement with id: {libraryId}");
                }
            }
            return hasParsed;
        }
    }
}
