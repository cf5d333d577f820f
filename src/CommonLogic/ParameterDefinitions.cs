/*
 * ScriptableObject asset that holds a serialized list of ParameterData. On OnEnable it builds a
 * name-to-parameter map and a cached name array from that list. Every lookup and SetValue goes
 * through the map, so UpdateCachedData must run again after the list changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.CommonLogic
{
    [CreateAssetMenu(menuName = "TalbeVik/Parameter Definitions")]
    public class ParameterDefinitions : ScriptableObject, IParameterSource
    {
        [SerializeField, HideInInspector]
        private List<ParameterData> m_Parameters = new List<ParameterData>();

        Dictionary<string, IDynamicParameter> m_ParameterMap = new Dictionary<string, IDynamicParameter>();

        string[] m_CachedNames;

        void GenerateMap()
        {
            m_ParameterMap.Clear();
            foreach (ParameterData data in m_Parameters)
            {
                if (data.Parameter != null && !string.IsNullOrEmpty(data.Parameter.Name))
                {
                    // Dictionary.Add throws on a duplicate name, leaving the map with only the
                    // entries added before it. Entries with no parameter or an empty name are
                    // skipped.
                    m_ParameterMap.Add(data.Parameter.Name, data.Parameter);
                }
            }
        }

        private void OnEnable()
        {
            UpdateCachedData();
        }

        public void SetValue(string name, object value)
        {
            if (!m_ParameterMap.ContainsKey(name))
            {
                Debug.LogErrorFormat("Parameter of name {0} not defined", name, this);
                return;
            }

            // Types must match exactly: passing int 5 to a float parameter logs this error and
            // sets nothing. A null value skips this check and reaches the cast in
            // BaseParameter.SetValue, which throws when T is a value type.
            if (value != null &&
                m_ParameterMap[name].ValueType != value.GetType())
            {
                Debug.LogErrorFormat("Parameter '{0}' does not have a value of type {1}", name, value.GetType());
                return;
            }

            m_ParameterMap[name].SetValue(value);
        }

        public void UpdateCachedData()
        {
            m_CachedNames = new string[m_Parameters.Count];
            for (int i = m_Parameters.Count - 1; i > -1; --i)
            {
                // Each name is stored at its own index, so names keep list order. An entry with no
                // parameter leaves a null name.
                m_CachedNames[i] = m_Parameters[i].Parameter?.Name;
            }
            GenerateMap();
        }

        public bool HasParameter(string name)
        {
            return m_ParameterMap.ContainsKey(name);
        }

        public void SetParameter(string name, IDynamicParameter param)
        {
            // Changes only the map, so a name added here is found by GetParameter but not returned
            // by GetParameterNames.
            m_ParameterMap[name] = param;
        }

        public IDynamicParameter GetParameter(string name)
        {
            if (m_ParameterMap.ContainsKey(name))
            {
                return m_ParameterMap[name];
            }

            return null;
        }

        public string[] GetParameterNames()
        {
            return m_CachedNames;
        }

        public bool IsPopulated => m_Parameters.Count > 0;
        public List<ParameterData> Parameters => m_Parameters;
    }
}
