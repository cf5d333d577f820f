/*
 * Loads the English text from a source directory into a key-sorted list where each key maps to
 * every text found for it, then answers key-count, key-by-index and key-to-texts queries. Nothing
 * is read until the first query: each public method calls TryLoadStrings, which populates the data
 * once through TryPopulateStrings. The sorted list gives a stable index order for GetUniqueLocKey,
 * while the dictionary maps a key back to its list position for GetLocalizedStrings.
 */
using Assets.Code.Locale.Sources;
using Assets.Code.Utils;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Code.Locale
{
    public class EnglishLocalizationData : ILocalizationData
    {
        private string m_path;

        /// <summary>
        /// Kept sorted by key with unique keys; a key met more than once gains extra texts in its
        /// array.
        /// </summary>
        private List<KeyValuePair<string, string[]>> m_strings;
        /// <summary>
        /// Key to position in m_strings; only meaningful once m_strings has stopped changing.
        /// </summary>
        private Dictionary<string, int> m_stringIndices;

        public EnglishLocalizationData()
        {
            string path = LocalizationUtil.ENGLISH_SOURCE_PATH;
            m_path = path;
        }

        private bool TryPopulateStrings(string path)
        {
            // Assigned before any check, so after a failed load both stay empty but non-null, and
            // TryLoadStrings will not try again; later queries see zero keys.
            m_strings = new List<KeyValuePair<string, string[]>>();
            m_stringIndices = new Dictionary<string, int>();

            // Check path.
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError("Missing EnglishLocalizationData path.");
                return false;
            }

            if (!Directory.Exists(path))
            {
                Debug.LogError(string.Format("Missing directory \"{0}\".", path));
                return false;
            }

            TextFileSource source = new TextFileSource(path, true);
            LocalizedString[] data;
            // Only a Ready status is accepted; any other status leaves the data empty.
            LocalizationSourceStatus status = source.TryGetData(out data);
            if (status != LocalizationSourceStatus.Ready)
            {
                Debug.LogError("EnglishLocalizationData status was not ready.");
                return false;
            }

            Comparer<KeyValuePair<string, string[]>> comparer = Comparer<KeyValuePair<string, string[]>>.Create((a, b) =>
            {
                return a.Key.CompareTo(b.Key);
            });

            foreach (LocalizedString datum in data)
            {
                KeyValuePair<string, string[]> dataKVP = new KeyValuePair<string, string[]>(datum.LocKey, null/* unused val*/);
                // Worked example: keys "b", "a", "b" arrive. The first "b" searches an empty list,
                // gets ~0 and is inserted at 0. "a" sorts before "b" and goes to 0. The second "b"
                // is found at 1, and its array becomes two texts in arrival order.
                int idx = m_strings.BinarySearch(0, m_strings.Count, dataKVP, comparer);
                //https://msdn.microsoft.com/en-us/library/w4e7fxsh(v=vs.110).aspx
                //returns the index that it is found at, or the bitcomplement of where it should go on not found

                string[] additionalVals;
                if (idx >= 0)
                {
                    additionalVals = m_strings[idx].Value;
                    ArrayUtils.Append(ref additionalVals, datum.Text);
                    // Replaced as a new pair because a KeyValuePair's Value cannot be set in
                    // place.
                    m_strings[idx] = new KeyValuePair<string, string[]>(datum.LocKey, additionalVals);
                }
                else
                {
                    additionalVals = new string[1];
                    additionalVals[0] = datum.Text;
                    int index = ~idx;//<- bitcomplement of where it should go
                    m_strings.Insert(index, new KeyValuePair<string, string[]>(datum.LocKey, additionalVals));
                }
            }

            //only add the stuff that can be valid (not what we just did above)
            for (int i = 0; i < m_strings.Count; i++)
            {
                // Filled only after all inserts, since each Insert shifts later positions; keys
                // are unique by now, so Add cannot meet a duplicate.
                m_stringIndices.Add(m_strings[i].Key, i);
            }

            return true;
        }

        private bool TryLoadStrings()
        {
            // Lazily load strings.
            if (m_strings == null && !TryPopulateStrings(m_path))
            {
                Debug.LogError(string.Format("Couldn't load English localization data (path: {0}).", m_path));
                return false;
            }

            return true;
        }

        // Interface Implementations

        // ILocalizationData
        public int GetUniqueLocKeyCount()
        {
            if (!TryLoadStrings())
            {
                return 0;
            }

            return m_strings.Count;
        }

        public string GetUniqueLocKey(int index)
        {
            if (!TryLoadStrings())
            {
                return null;
            }

            // No bounds check: index must be in 0..GetUniqueLocKeyCount()-1, or the list indexer
            // throws.
            return m_strings[index].Key;
        }

        public string[] GetLocalizedStrings(string key)
        {
            if (!TryLoadStrings())
            {
                return null;
            }

            int index;
            if (!m_stringIndices.TryGetValue(key, out index))
            {
                // No key error.
                return null;
            }

            // Returns the stored array itself, so changes a caller makes to it show up in later
            // lookups.
            return m_strings[index].Value;
        }
    }
}
