/*
 * Named collection of editor prefs kept sorted by name, with a foldout key built as the name plus
 * "_foldout_key" and linear lookup by member name.
 */
using System;
using System.Collections.Generic;

namespace Assets.Code.Utils
{
    public class TextBasedEditorPrefsGroup
    {

        private List<TextBasedEditorPrefsBaseType> m_editorPrefsMembers;
        private string m_name;
        private string m_foldoutKey;
        private static string FOLDOUT_KEY_SUFFIX = "_foldout_key";

        public TextBasedEditorPrefsGroup(string name)
        {
            m_name = name;
            m_foldoutKey = name + FOLDOUT_KEY_SUFFIX;

            m_editorPrefsMembers = new List<TextBasedEditorPrefsBaseType>();
        }

        public void Add(TextBasedEditorPrefsBaseType editorPrefsObject)
        {
            m_editorPrefsMembers.Add(editorPrefsObject);
            // The list is re-sorted on every Add, so members come back in name order: adding "b"
            // then "a" gives ["a", "b"].
            m_editorPrefsMembers.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        }

        public string GetName()
        {
            return m_name;
        }

        public string GetFoldoutKey()
        {
            return m_foldoutKey;
        }

        public List<TextBasedEditorPrefsBaseType> GetMembers()
        {
            // The live list is returned, so a caller that adds to it directly bypasses the sorting
            // in Add.
            return m_editorPrefsMembers;
        }

        /// <summary>
        /// Linear scan that returns the first member with an equal name, or null when none matches.
        /// </summary>
        public TextBasedEditorPrefsBaseType GetMemberByName(string name)
        {
            foreach (var t in m_editorPrefsMembers)
            {
                if (t.GetName() == name)
                {
                    return t;
                }
            }
            return null;
        }

        public List<string> GetListOfMemberNames()
        {
            List<string> memberNames = new List<string>();
            foreach (var row in m_editorPrefsMembers)
            {
                string name = row.GetName();
                // Members with a null or empty name are left out of the returned list.
                if (name != null && name != "")
                {
                    memberNames.Add(name);
                }
            }
            return memberNames;
        }

    }
}
