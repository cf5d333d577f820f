/*
 * Int parameter whose value is the sum of other int parameter assets. It subscribes to each listed
 * parameter and, whenever one changes, recomputes the sum and writes it through the normal value
 * setter, so its own listeners fire via the shared storage. Subscriptions are tracked in a set so
 * each source is hooked once and can be unhooked on disable or when removed in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Data
{
    [CreateAssetMenu(menuName = PATH_ASSET_CREATE_MENU_SCRIPTABLE_PARAMETER + "Int Sum")]
    public class ScriptableIntSumParameter : ScriptableIntParameter
    {
        [SerializeField]
        private ScriptableIntParameter[] m_parametersToSum = System.Array.Empty<ScriptableIntParameter>();

        private HashSet<ScriptableIntParameter> m_subscribedParameters = new HashSet<ScriptableIntParameter>();

        protected override void OnEnable()
        {
            base.OnEnable();
            
            foreach (ScriptableIntParameter parameter in m_parametersToSum)
            {
                if (parameter != null && !m_subscribedParameters.Contains(parameter))
                {
                    parameter.AddChangeListener(Handle_ParameterChange);
                    m_subscribedParameters.Add(parameter);
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Unhooks everything hooked, including entries since removed from the array.
            foreach (ScriptableIntParameter parameter in m_subscribedParameters)
            {
                if (parameter != null)
                {
                    parameter.RemoveChangeListener(Handle_ParameterChange);
                }
            }

            m_subscribedParameters.Clear();
        }

        /// <summary>
        /// Syncs hooks with the edited array: changing {A, B} to {B, C} hooks C and unhooks A,
        /// leaving B alone.
        /// </summary>
        private void OnValidate()
        {
            foreach (ScriptableIntParameter parameter in m_parametersToSum)
            {
                if (parameter != null && !m_subscribedParameters.Contains(parameter))
                {
                    parameter.AddChangeListener(Handle_ParameterChange);
                    m_subscribedParameters.Add(parameter);
                }
            }
            
            HashSet<ScriptableIntParameter> parametersToRemove = new HashSet<ScriptableIntParameter>(m_subscribedParameters);
            parametersToRemove.ExceptWith(m_parametersToSum);

            foreach (ScriptableIntParameter parameter in parametersToRemove)
            {
                if (parameter != null)
                {
                    parameter.RemoveChangeListener(Handle_ParameterChange);
                }
            }

            m_subscribedParameters.ExceptWith(parametersToRemove);
        }

        /// <summary>
        /// Recomputes and stores the sum before listeners run, so they read the current total.
        /// </summary>
        public override void Invoke()
        {
            ScriptableParameterValueStorage.SetValue(this, SumParameters());
            base.Invoke();
        }

        /// <summary>
        /// Seeds the storage with the sum, so reads before any source changes give the total rather
        /// than the starting value.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            
            ScriptableParameterValueStorage.SetValue(this, SumParameters());
        }

        /// <summary>
        /// Null slots are skipped; an asset listed twice counts twice though hooked once, so {A, A}
        /// with A = 2 gives 4.
        /// </summary>
        private int SumParameters()
        {
            int sum = 0;
            foreach (ScriptableIntParameter scriptableIntParameter in m_parametersToSum)
            {
                if (scriptableIntParameter != null)
                {
                    sum += scriptableIntParameter.value;
                }
            }

            return sum;
        }

        private void RefreshListeners()
        {
            foreach (ScriptableIntParameter parameter in m_subscribedParameters)
            {
                if (parameter != null && !m_subscribedParameters.Contains(parameter))
                {
                    parameter.AddChangeListener(Handle_ParameterChange);
                }
            }
        }

        /// <summary>
        /// Assigning through value stores only when the sum changed.
        /// </summary>
        private void Handle_ParameterChange(ScriptableParameter<int> changedParameter)
        {
            value = SumParameters();
        }
    }
}
