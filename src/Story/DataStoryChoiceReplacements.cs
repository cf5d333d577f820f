/*
 * Keeps a list of story choice replacement definitions read from CSV rows keyed
 * "story_choice_replacements" and applies them to lists of draw tags. AddInternal appends the
 * definitions of another container of the same type, so merged containers act as one list.
 * GetOverrideDrawTags works in two passes over that list: it first removes tags named for removal,
 * then maps each remaining tag through each definition's from/to pairs, in list order.
 */
using Assets.Code.Data;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;

namespace Assets.Code.Story
{
    public class DataStoryChoiceReplacements : DataContainer
    {
        // ------------------------------------------------------------------------------
        // Private Members
        // ------------------------------------------------------------------------------

        private List<StoryChoiceReplacementDefinition> m_StoryChoiceReplacements;

        // ------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------

        public DataStoryChoiceReplacements()
        {
            m_StoryChoiceReplacements = new List<StoryChoiceReplacementDefinition>();
        }

        public DataStoryChoiceReplacements(string parseId, string csvText)
            : this()
        {
            // Rows whose key is not a member of this class go to the callback, which matches the
            // key ignoring case. A key other than "story_choice_replacements" returns false, so
            // the row counts as not parsed.
            CsvUtils.ParseText(csvText, parseId, this,ignoreKeyCase: true,nonMemberParseLine: (key, cells) =>
            {
                bool parsed = false;

                switch (key)
                {
                    case "story_choice_replacements":
                        // The parsed definitions are appended to m_StoryChoiceReplacements rather
                        // than replacing it.
                        parsed = StoryChoiceReplacementParse.ParseTextIntoNodeReplacements(cells, GetType(), parseId, m_StoryChoiceReplacements);
                        break;
                }

                return parsed;
            });
        }

        // ------------------------------------------------------------------------------
        // Abstract Overrides
        // ------------------------------------------------------------------------------

        protected override void AddInternal(IAddable addable)
        {
            // The cast throws if the addable is some other container type. Duplicate definitions
            // are appended as they are.
            DataStoryChoiceReplacements data = (DataStoryChoiceReplacements)addable;
            m_StoryChoiceReplacements.AddRange(data.m_StoryChoiceReplacements);
        }

        protected override void InitInternal()
        {
        }

        protected override bool ValidateInternal()
        {
            return true;
        }

        // ------------------------------------------------------------------------------
        // Public Methods
        // ------------------------------------------------------------------------------

        public IReadOnlyList<string> GetOverrideDrawTags(IReadOnlyList<string> sourceDrawTags)
        {
            // Works on a copy, so the caller's list is left unchanged.
            List<string> result = new List<string>(sourceDrawTags);
            foreach (StoryChoiceReplacementDefinition storyChoiceReplacement in m_StoryChoiceReplacements)
            {
                // Every definition's removals run before any replacement, so a tag produced by a
                // replacement is never removed.
                result.RemoveAll(drawTag => storyChoiceReplacement.m_RemoveDrawTags.Contains(drawTag));
            }

            for (int drawTagIndex = 0; drawTagIndex < result.Count; drawTagIndex++)
            {
                // Definitions are applied one after another, and the tag is read again for each
                // one (next line), so replacements chain. For example, if A maps "a" to "b" and B
                // maps "b" to "c", then "a" ends as "c".
                foreach (StoryChoiceReplacementDefinition storyChoiceReplacement in m_StoryChoiceReplacements)
                {
                    string rawDrawTag = result[drawTagIndex];
                    for (int fromDrawTagIndex = 0; fromDrawTagIndex < storyChoiceReplacement.m_FromDrawTags.Count; fromDrawTagIndex++)
                    {
                        string fromDrawTag = storyChoiceReplacement.m_FromDrawTags[fromDrawTagIndex];
                        // Inside one definition the first matching from-tag wins. m_ToDrawTags is
                        // read at the same index, so it needs an entry for every index of
                        // m_FromDrawTags.
                        if (rawDrawTag == fromDrawTag)
                        {
                            result[drawTagIndex] = storyChoiceReplacement.m_ToDrawTags[fromDrawTagIndex];
                            break;
                        }
                    }
                }
            }
            return result;
        }

        // ------------------------------------------------------------------------------
        // Properties
        // ------------------------------------------------------------------------------

        public IReadOnlyList<StoryChoiceReplacementDefinition> StoryChoiceReplacements
        {
            get { return m_StoryChoiceReplacements; }
        }
    }
}
