/*
 * Sets a CanvasGroup's alpha by passing a float through an animation curve. The float comes from a
 * single scriptable parameter and an array of them, reduced to the highest or the lowest value.
 * Each parameter is subscribed for change notifications on enable and on validate, and every
 * change re-evaluates the alpha. A hash set records the subscriptions, so a parameter listed twice
 * is subscribed once and RemoveListeners can unsubscribe it. It runs in edit mode as well as in
 * play mode.
 */
using UnityEngine;

using Assets.Code.Data;
using System.Collections.Generic;
using System;
using Assets.Code.Utils;
using Assets.Code.Tests;

namespace Assets.Code.UI
{

    [RequireComponent(typeof(CanvasGroup))]
    [ExecuteAlways]
    public class SetCanvasGroupByScriptableFloatBhv : MonoBehaviour, IMonobehaviourValidationTest
    {
        #region Serialized Fields
        [SerializeField]
        private ScriptableFloatParameter m_FloatParameter;

        /// <summary>
        /// When true the highest of all assigned values wins; otherwise the lowest wins.
        /// </summary>
        [SerializeField]
        private bool m_UseHighestValue;

        [SerializeField]
        private ScriptableFloatParameter[] m_FloatParameters = new ScriptableFloatParameter[0];

        [SerializeField]
        private AnimationCurve m_AlphaCurve = AnimationCurve.Linear(1f, 1f, 1f, 0f);

        #endregion

        #region Private Fields

        private CanvasGroup m_CanvasGroup;

        void OnEnable()
        {
            m_CanvasGroup = GetComponent<CanvasGroup>();
            AddListeners();
            Evaluate();
        }

        void OnDisable()
        {
            RemoveListeners();
        }

        /// <summary>
        /// Inspector edits can change which parameters are assigned, so the subscriptions are
        /// rebuilt from scratch.
        /// </summary>
        void OnValidate()
        {
            //we should never end up with duplicated listeners
            RemoveListeners();
            AddListeners();
        }

        void AddListeners()
        {
            if (m_FloatParameter != null)
            {
                AddListener(m_FloatParameter);
            }
            foreach (ScriptableFloatParameter floatParameter in m_FloatParameters)
            {
                if (floatParameter != null)
                {
                    AddListener(floatParameter);
                }
            }

        }

        void AddListener(ScriptableFloatParameter floatParameter)
        {
            if (m_SubscribedFloatParameters.Contains(floatParameter))
            {
                // This seems to be valid case when not using play mode in editor, but the object is still enabled
                return;
            }

            // Unity destroys parameters when exiting playmode; no need to clear out old subscriptions,
            // and in fact doing so cause null reference exceptions.
            floatParameter.AddChangeListener(OnFloatParameterChange, false);
            m_SubscribedFloatParameters.Add(floatParameter);
        }

        void RemoveListeners()
        {
            // Destroyed parameters compare equal to null and are skipped, but the set is still
            // cleared so AddListeners starts fresh.
            foreach (ScriptableFloatParameter subscribedParameter in m_SubscribedFloatParameters)
            {
                if (subscribedParameter != null)
                {
                    subscribedParameter.RemoveChangeListener(OnFloatParameterChange);
                }
            }

            m_SubscribedFloatParameters.Clear();
        }

        void OnFloatParameterChange(ScriptableParameter<float> changeEvent)
        {
            Evaluate();
        }

        void Evaluate()
        {
            // OnValidate can attach listeners before OnEnable caches the group, so changes that
            // arrive then are ignored.
            if (m_CanvasGroup == null)
            {
                return;
            }

            // Example: a single parameter of 0.2 and array values of 0.5 and 0.1 give 0.5 with
            // m_UseHighestValue and 0.1 without it; when no single parameter is set, the first
            // assigned array entry starts the comparison.
            float? value;
            if (m_FloatParameter != null)
            {
                value = m_FloatParameter.value;
            }
            else
            {
                value = null;
            }
            
            foreach (ScriptableFloatParameter floatParameter in m_FloatParameters)
            {
                // As in AddListeners, unassigned array entries are skipped.
                if (floatParameter == null)
                {
                    continue;
                }
                float otherValue = floatParameter.value;

                if (value.HasValue)
                {
                    if (!((m_UseHighestValue && otherValue > value) || (!m_UseHighestValue && otherValue < value)))
                    {
                        continue;
                    }
                }

                value = otherValue;
            }

            // With no parameter assigned at all, the alpha is left as it was.
            if (value.HasValue)
            {
                m_CanvasGroup.alpha = m_AlphaCurve.Evaluate(value.Value);
            }
        }

        public void SerializedFieldValidationTest()
        {
            for (int i = 0; i < m_FloatParameters.Length; i++)
            {

            }
        }
        #endregion
        //There are duplicates in the array sometimes.
        HashSet<ScriptableFloatParameter> m_SubscribedFloatParameters = new HashSet<ScriptableFloatParameter>();
    }
}
