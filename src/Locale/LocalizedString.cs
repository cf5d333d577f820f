/*
 * Unity-serializable pairing of a localization key with its text. The single-argument constructor
 * builds text-only values with a null key, and the key can then be assigned once.
 */
using System;
using UnityEngine;

namespace Assets.Code.Locale
{
    [Serializable]
    public class LocalizedString
    {
        [SerializeField]
        private string m_LocKey;

        [SerializeField]
        private string m_Text;

        public LocalizedString(string locKey, string text)
        {
            m_LocKey = locKey;
            m_Text = text;
        }

        public LocalizedString(string defaultText)
        {
            m_LocKey = null;
            m_Text = defaultText;
        }

        public string LocKey
        {
            get { return m_LocKey; }
            set
            {
                // The key can only be assigned while it is null or empty; once set, later
                // assignments are silently ignored.
                if (string.IsNullOrEmpty(m_LocKey))
                {
                    m_LocKey = value;
                }
            }
        }

        public string Text { get { return m_Text; } }

        public static int Comparer(LocalizedString a, LocalizedString b)
        {
            // Orders by key using culture-sensitive string.CompareTo, and throws when the first
            // argument's key is null.
            return a.m_LocKey.CompareTo(b.m_LocKey);
        }
    }
}
