/*
 * Loads localized strings from every .txt file in a folder, optionally including subfolders, on
 * the first TryGetData. All parsed files are concatenated into one array sorted by key and cached.
 * SetPath with a different path sets the status back to NotLoaded, so the next TryGetData
 * reparses; the same path keeps the cache. A failed load stays in Error until the path changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Assets.Code.Utils;

namespace Assets.Code.Locale.Sources
{
    public class TextFileSource : TextSource
    {
        private string m_path;
        private bool m_includeSubfolders;

        private LocalizedString[] m_data;

        /// <summary>
        /// Default NotLoaded makes the first TryGetData load the files.
        /// </summary>
        private LocalizationSourceStatus m_status;

        public TextFileSource(string path, bool includeSubfolders)
        {
            m_path = path;
            m_includeSubfolders = includeSubfolders;
        }

        public void SetPath(string path)
        {
            if (path != m_path)
            {
                m_path = path;
                m_status = LocalizationSourceStatus.NotLoaded; // trigger reload
            }
        }

        public override LocalizationSourceStatus TryGetData(out LocalizedString[] data)
        {
            if (m_status == LocalizationSourceStatus.NotLoaded)
            {
                if (TryParseFiles(m_path, m_includeSubfolders, out m_data))
                {
                    m_status = LocalizationSourceStatus.Ready;
                }
                else
                {
                    m_status = LocalizationSourceStatus.Error;

                    Debug.LogError("Couldn't load TextFileSource \"" + m_path + "\".");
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

        /// <summary>
        /// Fails only when the folder is missing. Otherwise it returns true even if some files
        /// parse badly or none are found, in which case data is an empty array and the source
        /// becomes Ready.
        /// </summary>
        private static bool TryParseFiles(string path, bool includeSubfolders, out LocalizedString[] data)
        {
            if (!Directory.Exists(path))
            {
                Debug.LogError("Path not found: \"" + path + "\".");
                data = null;
                return false;
            }

            List<KeyValuePair<string, LocalizedString[]>> parsedSources = new List<KeyValuePair<string, LocalizedString[]>>();
            IReadOnlyList<string> sourcePaths = null;

            if (includeSubfolders)
            {
                sourcePaths = FileUtils.GetValidFilePathsRecursive(path, "*.txt");
            }
            else
            {
                sourcePaths = Directory.GetFiles(path, "*.txt");
            }

            foreach (string sourcePath in sourcePaths)
            {
                LocalizedString[] data_;
                // Each file is read with File.ReadAllLines' default UTF-8 decoding.
                if (!LocalizationSourceParser.TryParseLines(File.ReadAllLines(sourcePath), out data_))
                {
                    // A partial parse is kept: whatever strings the parser produced are still
                    // used.
                    Debug.LogError("Couldn't correctly parse all of English loc source \"" + sourcePath + "\", will use what we can.");
                }

                // Files yielding null or no strings are left out entirely.
                if (!ArrayUtils.IsNullOrEmpty(data_))
                {
                    parsedSources.Add(new KeyValuePair<string, LocalizedString[]>(sourcePath, data_));
                }
            }

            // A counting pass sizes the result array once; e.g. files with 3 and 5 strings give
            // length 8, filled as indexes 0–2 and then 3–7.
            int totalLength = 0;
            foreach (KeyValuePair<string, LocalizedString[]> localizedStringMap in parsedSources)
            {
                LocalizedString[] localizedStrings = localizedStringMap.Value;
                totalLength += localizedStrings.Length;
            }

            data = new LocalizedString[totalLength];

            int index = 0;
            foreach (KeyValuePair<string, LocalizedString[]> localizedStringMap in parsedSources)
            {
                LocalizedString[] localizedStrings = localizedStringMap.Value;

                for (int i = 0; i < localizedStrings.Length; ++i)
                {
                    data[index] = localizedStrings[i];
                    ++index;
                }
            }

            // Sorting merges all files into key order; duplicate keys from different files stay as
            // separate entries, in no guaranteed order.
            Array.Sort(data, LocalizedString.Comparer);

            return true;
        }
    }
}
