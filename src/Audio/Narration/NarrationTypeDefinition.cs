using Assets.Code.Library;
using Assets.Code.Utils;
using RedExternal;
using System;
using System.Collections.Generic;

using ArrayUtils = Assets.Code.Utils.ArrayUtils;
using CsvUtils = Assets.Code.Utils.CsvUtils;
using ListUtils = Assets.Code.Utils.ListUtils;

namespace Assets.Code.Audio.Narration
{
    /// <summary>
    /// Info tied to how a NarrationType behaves.
    /// </summary>
    public class NarrationTypeDefinition : ILibraryElement<NarrationType>
    {
        public readonly NarrationType m_id;
        
        /// <summary>
        /// The chance for this narration to play after it's been entered into queue.
        /// Results in a value between: [0,1]
        /// </summary>
        public readonly float m_chance;
        /// <summary>
        /// From CSV. Raw string values for constructing the occurrence infos.
        /// </summary>
        private readonly List<string> m_occurrenceTypes;
        /// <summary>
        /// From CSV. Raw int values for constructing the occurrence infos.
        /// </summary>
        private readonly List<int> m_maxOccurrences;
        /// <summary>
        /// The built structures for managing how many times a narration can possibly occur before
        /// it becomes silenced.
        /// </summary>
        public readonly NarrationOccurrenceInfo[] m_occurrenceInfos;

        /// <summary>
        /// Constructs this NarrationTypeDefinition from CSV string values.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="csvText"></param>
        public NarrationTypeDefinition(string id, string csvText)
        {
            // Resolves the id to the shared instance. IsKeyEqual compares by reference and depends
            // on this.
            m_id = NarrationType.Cast(id);

            m_occurrenceTypes = new List<string>();
            m_maxOccurrences = new List<int>();
            // Fills m_chance and the two raw lists by reflection from the CSV row, so those field
            // names must match the CSV columns.
            CsvUtils.ParseText(csvText, id, this, true);

            if (!ListUtils.IsNullOrEmpty(m_occurrenceTypes))
            {
                // Sized from the type list. m_maxOccurrences is indexed in step with it, so both
                // CSV columns need the same number of entries.
                m_occurrenceInfos = new NarrationOccurrenceInfo[m_occurrenceTypes.Count];
                for (int i = 0; i < m_occurrenceTypes.Count; i++)
                {
                    string occurrenceType = m_occurrenceTypes[i];
                    int maxOccurrence = m_maxOccurrences[i];
                    NarrationOccurrenceInfo occurrenceInfo = NarrationOccurrenceInfo.TryCreate(occurrenceType, maxOccurrence);
                    if (occurrenceInfo == null)
                    {
                        RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.NARRATION_TAG, "Couldn't create NarrationOccurrenceInfo from type \"" + occurrenceType + "\".");
                        // The slot is left null, so array positions stay aligned with the CSV
                        // columns.
                        continue;
                    }

                    m_occurrenceInfos[i] = occurrenceInfo;
                }
            }
        }

        #region ILibraryElement Implementation
        public NarrationType GetKey()
        {
            return m_id;
        }

        public bool IsKeyEqual(NarrationType key)
        {
            // Reference equality holds only because Cast hands back one instance per name.
            return ReferenceEquals(m_id, key);
        }

        public bool Validate()
        {
            // The chance must lie in [0,1], inclusive at both ends. Occurrence infos are not
            // checked here.
            return
                m_id != null &&
                m_chance >= 0f && m_chance <= 1f;
        }
        #endregion

        public NarrationOccurrenceInfo FindOccurrenceInfo(NarrationOccurrenceType occurrenceType)
        {
            // With no occurrence columns, or an empty array, this returns null, meaning no limit
            // is defined for that scope.
            if (ArrayUtils.IsNullOrEmpty(m_occurrenceInfos))
                return null;

            // Returns the first match, so if the CSV lists the same occurrence type twice, the
            // later limit is ignored.
            return Array.Find(m_occurrenceInfos, (info) => { return info != null && ReferenceEquals(info.m_occurrenceType, occurrenceType); });
        }
    }
}
