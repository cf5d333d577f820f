/*
 * Builds the same sorted key-to-texts table as the English data, but for one foreign ISO code,
 * reading gettext .po files whose names match that code. Each msgctxt is a key and each msgstr is
 * appended to it, so entries that share a context, within one file or across files, collect into
 * one array. Loading waits for the first query and runs once through TryLoadStrings. Files that
 * fail to load are logged and skipped, and the rest are still merged.
 */
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Locale
{
    public class ForeignLocalizationData : ILocalizationData
    {
        /// <summary>
        /// ISO code used both to build the .po filename and in error messages.
        /// </summary>
        private string m_iso;

        private List<KeyValuePair<string, string[]>> m_strings;
        private Dictionary<string, int> m_stringIndices;

        public ForeignLocalizationData(string iso)
        {
            m_iso = iso;
        }

        private bool TryPopulateStrings()
        {
            // Set before the ISO check, so a failure leaves empty, non-null lists and no retry
            // happens.
            m_strings = new List<KeyValuePair<string, string[]>>();
            m_stringIndices = new Dictionary<string, int>();

            if (string.IsNullOrEmpty(m_iso))
            {
                Debug.LogError("Missing ForeignLocalizationData ISO for path.");
                return false;
            }

            Comparer<KeyValuePair<string, string[]>> comparer = Comparer<KeyValuePair<string, string[]>>.Create((a, b) =>
            {
                return a.Key.CompareTo(b.Key);
            });

            // Looks under FOREIGN_SOURCE_PATH for files named, for example, "fr.po" when m_iso is
            // "fr".
            IEnumerable<string> filePaths = FileUtils.GetValidFilePathsRecursive(LocalizationUtil.FOREIGN_SOURCE_PATH, m_iso + ".po");
            foreach (string filePath in filePaths)
            {
                PoFile file = PoFile.Load(filePath);
                if (file == null)
                {
                    Debug.LogError(string.Format("Couldn't load PoFile at \"{0}\".", filePath));
                    continue;
                }

                foreach (PoFile.LocalizationData datum in file.Data)
                {
                    KeyValuePair<string, string[]> dataKVP = new KeyValuePair<string, string[]>(datum.msgctxt, null/* unused val*/);
                    // The binary search keeps the list ordered by msgctxt; a negative result is
                    // the complement of the insertion point.
                    int idx = m_strings.BinarySearch(0, m_strings.Count, dataKVP, comparer);
                    //https://msdn.microsoft.com/en-us/library/w4e7fxsh(v=vs.110).aspx
                    //returns the index that it is found at, or the bitcomplement of where it should go on not found

                    string[] additionalVals;
                    if (idx >= 0)
                    {
                        additionalVals = m_strings[idx].Value;
                        ArrayUtils.Append(ref additionalVals, datum.msgstr);
                        // Rewritten as a new pair, since a KeyValuePair's value cannot be changed
                        // in place.
                        m_strings[idx] = new KeyValuePair<string, string[]>(datum.msgctxt, additionalVals);
                    }
                    else
                    {
                        additionalVals = new string[1];
                        additionalVals[0] = datum.msgstr;
                        int index = ~idx;//<- bitcomplement of where it should go
                        m_strings.Insert(index, new KeyValuePair<string, string[]>(datum.msgctxt, additionalVals));
                    }
                }
            }

            //only add the stuff that can be valid (not what we just did above)
            for (int i = 0; i < m_strings.Count; i++)
            {
                // Indices are recorded only now, after every insert has finished shifting
                // positions.
                m_stringIndices.Add(m_strings[i].Key, i);
            }

            // Returns true even when no file matched, which leaves zero keys.
            return true;
        }

        private bool TryLoadStrings()
        {
            // Lazily load strings.
            if (m_strings == null && !TryPopulateStrings())
            {
                Debug.LogError(string.Format("Couldn't load ForeignLocalizationData using \"{0}\" ISO.", m_iso));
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

            // index must lie in 0..GetUniqueLocKeyCount()-1.
            return m_strings[index].Key;
        }

        public string[] GetLocalizedStrings(string key)
        {
            if (!TryLoadStrings())
            {
                return null;
            }

            int index;
            // A missing msgctxt gives null, the same as a failed load, so callers cannot tell the
            // two apart.
            if (!m_stringIndices.TryGetValue(key, out index))
            {
                // No key error.
                return null;
            }

            return m_strings[index].Value;
        }
    }
}
