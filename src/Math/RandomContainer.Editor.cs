/*
 * Holds identifier names and Unity random states in two parallel lists, because JsonUtility cannot
 * serialize a Dictionary. PopulateDictionaryFromData rebuilds the map from those lists.
 */
using Assets.Code.Utils.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Math
{
    [System.Serializable]
    public class RandomContainerSave
    {
        [SerializeField] private List<string> m_identifiers = new List<string>();
        [SerializeField] private List<UnityEngine.Random.State> m_randomStates = new List<UnityEngine.Random.State>();
        public bool isInitialRandomStates = false;

        public void AddRandomState(string identifier, UnityEngine.Random.State randomState)
        {
            m_identifiers.Add(identifier);
            m_randomStates.Add(randomState);
        }

        public string ToJson()
        {
            return UnityEngine.JsonUtility.ToJson(this);
        }

        public void PopulateDictionaryFromData(Dictionary<string, UnityEngine.Random.State> dictionary)
        {
            dictionary.Clear();

            // AddRandomState keeps both lists the same length, and the shared index relies on
            // that. Add throws ArgumentException if one identifier was stored twice.
            for (int i = m_identifiers.Count - 1; i > -1 ; --i)
            {
                dictionary.Add(m_identifiers[i], m_randomStates[i]);
            }
        }
    }
}
