/*
 * Stores a profile's finished and viewed tutorial types and converts them to and from JSON through
 * per-field serialization. TutorialMgr keeps one instance, and it fills that instance from a
 * loaded copy with Clear followed by CopyTo.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Tutorial
{
    [Serializable]
    public class TutorialSaveInstance : IJsonSerializable
    {
        private List<TutorialType> m_FinishedTutorialTypes;
        private List<TutorialType> m_ViewedTutorialTypes;

        public List<TutorialType> FinishedTutorials => m_FinishedTutorialTypes;
        public List<TutorialType> ViewedTutorials => m_ViewedTutorialTypes;

        public TutorialSaveInstance()
        {
            m_FinishedTutorialTypes = new List<TutorialType>();
            m_ViewedTutorialTypes = new List<TutorialType>();
        }

        /// <summary>
        /// Appends rather than replaces, so the target must be cleared first to avoid duplicate
        /// entries.
        /// </summary>
        public void CopyTo(TutorialSaveInstance other)
        {
            other.m_FinishedTutorialTypes.AddRange(m_FinishedTutorialTypes);
            other.m_ViewedTutorialTypes.AddRange(m_ViewedTutorialTypes);
        }

        public JToken ToJson()
        {
            // Sorting by name makes the saved order stable. Only the finished list has its
            // duplicates removed, and both live lists are changed in place.
            Comparison<TutorialType> comparison = (a, b) => a.GetName().CompareTo(b.GetName());
            m_FinishedTutorialTypes.Sort(comparison);
            m_ViewedTutorialTypes.Sort(comparison);

            m_FinishedTutorialTypes.RemoveAllDuplicates();

            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public static TutorialSaveInstance FromJson(JToken data)
        {
            TutorialSaveInstance instance = JsonSerializationUtils.PerFieldFromJson<TutorialSaveInstance>(data);

            // We currently do not support the scenario of trying to load this data from a save folder with a different
            // corpus of tutorials, where an instance may not be cast successfully.
            instance.m_FinishedTutorialTypes.RemoveAll(t => t == null);
            // Null entries are removed from both lists, so later Contains and comparison-by-name
            // calls never meet a null.
            instance.m_ViewedTutorialTypes.RemoveAll(t => t == null);

            return instance;
        }

        public void Clear()
        {
            m_FinishedTutorialTypes.Clear();
            m_ViewedTutorialTypes.Clear();
        }
    }
}
