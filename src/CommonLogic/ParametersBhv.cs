/*
 * MonoBehaviour that exposes a ParameterDefinitions asset as a parameter source. It works on a
 * private copy so runtime changes do not alter the shared asset. Awake makes the copy and applies
 * the serialized start values, and until a copy exists LiveParameterDefinition falls back to the
 * asset itself. ExecuteAlways makes Awake and OnDestroy also run in edit mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.CommonLogic
{
    [ExecuteAlways]
    public class ParametersBhv : MonoBehaviour, IParameterSource
    {
        [SerializeField, HideInInspector]
        private List<ParameterData> m_StartData = new List<ParameterData>();

        [SerializeField]
        private ParameterDefinitions m_Parameters;
        private ParameterDefinitions m_ParametersInstance;

        private void Awake()
        {
            if (m_Parameters != null)
            {
                m_ParametersInstance = Instantiate(m_Parameters);
            }

            foreach (ParameterData data in m_StartData)
            {
                // SetValue on the copy needs each name to already exist with an exactly matching
                // value type. Otherwise it only logs an error.
                SetParameter(data.Parameter.Name, data.Parameter.GetValue());
            }
        }

        private void OnDestroy()
        {
            // Destroy is not allowed outside play mode, so edit mode uses DestroyImmediate.
            if (Application.IsPlaying(this))
            {
                Destroy(m_ParametersInstance);
            }
            else
            {
                DestroyImmediate(m_ParametersInstance);
            }
        }

        public void SetParameter(string key, object value)
        {
            // Does nothing when no copy exists, so unlike the overload below it never writes to
            // the shared asset. An IDynamicParameter argument binds to that more specific
            // overload.
            m_ParametersInstance?.SetValue(key, value);
        }

        public bool HasParameter(string name)
        {
            return LiveParameterDefinition != null && LiveParameterDefinition.HasParameter(name);
        }


        public IDynamicParameter GetParameter(string name)
        {
            if (LiveParameterDefinition != null)
            {
                return LiveParameterDefinition.GetParameter(name);
            }

            return null;
        }

        public void SetParameter(string name, IDynamicParameter param)
        {
            if (LiveParameterDefinition != null)
            {
                LiveParameterDefinition.SetParameter(name, param);
            }
        }

        public string[] GetParameterNames()
        {
            if (LiveParameterDefinition != null)
            {
                return LiveParameterDefinition.GetParameterNames();
            }

            return Array.Empty<string>();
        }

        public bool IsPopulated
        {
            get
            {
                bool value = false;
                if (LiveParameterDefinition != null)
                {
                    value = LiveParameterDefinition.IsPopulated;
                }

                return value;
            }
        }

        /// <summary>
        /// Has no null check, so it throws when no asset is assigned.
        /// </summary>
        public List<ParameterData> Parameters => LiveParameterDefinition.Parameters;

        public ParameterDefinitions LiveParameterDefinition
        {
            get
            {
                if (m_ParametersInstance != null)
                {
                    return m_ParametersInstance;
                }
                return m_Parameters;
            }
        }
    }
}
