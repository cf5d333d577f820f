/*
 * Serves localized strings parsed from serialized text lines. Parsing runs lazily on the first
 * TryGetData, and the result is sorted by key and cached. Later calls return the cached array
 * while Ready, or null with Error after a failed parse; nothing in this class retries.
 */
using System;
using UnityEngine;
using Assets.Code.Utils;

namespace Assets.Code.Locale.Sources
{
    public class RawTextSource : TextSource
    {
        [SerializeField]
        private string[] m_csvLines;

        private LocalizedString[] m_data;

        /// <summary>
        /// Starts at NotLoaded, the enum's default value, which is what makes the first TryGetData
        /// parse.
        /// </summary>
        private LocalizationSourceStatus m_status;

        public override LocalizationSourceStatus TryGetData(out LocalizedString[] data)
        {
            if (m_status == LocalizationSourceStatus.NotLoaded)
            {
                // Reached only once per instance, because either branch moves the status away from
                // NotLoaded.
                if (TryParseLines(m_csvLines, out m_data))
                {
                    m_status = LocalizationSourceStatus.Ready;
                }
                else
                {
                    Debug.LogError("Couldn't load RawTextSource.");
                    m_status = LocalizationSourceStatus.Error;
                }
            }
            
            if (m_status == LocalizationSourceStatus.Ready)
            {
                data = m_data;
                return m_status;
            }

            data = null;
            return m_status;
        }

        private static bool TryParseLines(string[] lines, out LocalizedString[] data)
        {
            if (!LocalizationSourceParser.TryParseLines(lines, out data))
            {
                Debug.LogError("Couldn't parse source lines.");
                return false;
            }

            // Sorted by key with LocalizedString.Comparer, which requires a non-null key on every
            // entry it compares.
            Array.Sort(data, LocalizedString.Comparer);

            return true;
        }
    }
}
