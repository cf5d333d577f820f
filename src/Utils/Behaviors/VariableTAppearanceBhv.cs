/*
 * Shows one child object of a component according to where a value falls among a list of
 * thresholds and hides the others, with a base object shown below all of them. The value comes
 * from an assigned scriptable parameter unless that source is disabled or absent; otherwise the
 * last value passed to SetAppearance is used. In play mode, enabling the component applies the
 * current value and subscribes to the parameter's changes, and disabling it unsubscribes.
 * Subclasses supply only the minimum and maximum threshold values.
 */
using Assets.Code.Data;
using Assets.Code.Utils.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    /// <summary>
    /// Base class for various component appearance logic.
    /// </summary>
    [ExecuteInEditMode()]
    public abstract partial class VariableTAppearanceBhv<ValueType, ScriptableObjectType> : MonoBehaviour
        where ValueType : IComparable<ValueType>, IEquatable<ValueType>
        where ScriptableObjectType : ScriptableParameter<ValueType>
    {
        [Serializable]
        public class AppearanceThreshold
        {
            /// <summary>
            /// Fixed threshold. When m_dynamicThreshold is set, its value replaces this one at each
            /// SetAppearance; changes to that parameter are not listened for, so they take effect
            /// on the next SetAppearance.
            /// </summary>
            [DynamicRange("../GetMinValue", "../GetMaxValue")]
            [SerializeField]
            public ValueType m_threshold;

            [SerializeField]
            public ScriptableObjectType m_dynamicThreshold;

            [SerializeField]
            public GameObject m_target;
        }

        /// <summary>
        /// Order matters: the last entry the value reaches wins, so entries must be in ascending
        /// threshold order for the highest reached threshold to be shown.
        /// </summary>
        [SerializeField]
        private List<AppearanceThreshold> m_thresholds = new List<AppearanceThreshold>();

        [SerializeField]
        private ScriptableObjectType m_scriptableValue;

        [SerializeField]
        private GameObject m_base;

        /// <summary>
        /// When true, change events are ignored and GetValue returns the cached m_value instead of
        /// the parameter's value.
        /// </summary>
        private bool m_DisableScriptableValue = false;

        /// <summary>
        /// Last value applied by SetAppearance; together with m_hasAppearance it lets unforced
        /// calls with an unchanged value return early.
        /// </summary>
        private ValueType m_value;

        private bool m_hasAppearance = false;

        /// <summary>
        /// The parameter actually subscribed to, kept apart from m_scriptableValue so OnDisable
        /// removes the listener from the same object even if the field was reassigned meanwhile.
        /// </summary>
        private ScriptableObjectType m_subscribedToParameter;

        /// <summary>
        /// Holds the serialized field's name as text for lookups by name.
        /// </summary>
        public static string PROPERT_NAME_SCRIPTABLE_VALUE = $"m_scriptableValue";

        #region DynamicRangeCallback

        /// <summary>
        /// Bounds named by the DynamicRange attribute on m_threshold.
        /// </summary>
        public abstract ValueType GetMinValue();

        public abstract ValueType GetMaxValue();

        #endregion DynamicRangeCallback

        void OnEnable()
        {
            // Edit mode gets neither the initial appearance nor the subscription. The call is
            // forced because m_hasAppearance and m_value can persist from an earlier enable and
            // would otherwise make it a no-op.
            if (m_scriptableValue != null && Application.IsPlaying(this))
            {
                SetAppearance(GetValue(), true);

                //
                // listen for parameter changes
                m_scriptableValue.AddChangeListener(Handle_ScriptableParameterChange, false);
                m_subscribedToParameter = m_scriptableValue;
            }
        }

        void OnDisable()
        {
            if (m_subscribedToParameter != null)
            {
                m_subscribedToParameter.RemoveChangeListener(Handle_ScriptableParameterChange);
                m_subscribedToParameter = null;
            }
        }

        private void Handle_ScriptableParameterChange(ScriptableParameter<ValueType> scriptableParameter)
        {
            if (m_DisableScriptableValue)
            {
                return;
            }

            // Unforced, so a notification carrying the value already shown changes nothing.
            SetAppearance(scriptableParameter.value, false);
        }

        public void DisableScriptableValue(bool disabled)
        {
            m_DisableScriptableValue = disabled;
        }

        public ValueType GetValue()
        {
            return (m_DisableScriptableValue == false && m_scriptableValue != null ? m_scriptableValue.value : m_value);
        }

        /// <summary>
        /// Shows the target of the last threshold the value reaches (thresholds are in ascending
        /// order, a dynamic threshold overriding the fixed one) and hides the other targets; below
        /// every threshold the base is shown. Unless forced, a value already shown changes nothing.
        /// </summary>
        public void SetAppearance(ValueType value, bool force = false)
        {
            if (!force && m_hasAppearance && m_value.Equals(value))
            {
                return;
            }

            m_value = value;
            m_hasAppearance = true;

            GameObject activeTarget = m_base;
            // Worked example: with thresholds 10 for A and 20 for B, a value of 15 reaches only 10
            // and shows A, 25 reaches both and shows B, and 5 reaches none and shows the base.
            foreach (var threshold in m_thresholds)
            {
                ValueType thresholdValue = threshold.m_dynamicThreshold != null ? threshold.m_dynamicThreshold.value : threshold.m_threshold;
                if (value.CompareTo(thresholdValue) >= 0)
                {
                    activeTarget = threshold.m_target;
                }
            }

            foreach (var threshold in m_thresholds)
            {
                if (threshold.m_target != null && threshold.m_target != activeTarget)
                {
                    threshold.m_target.SetActive(false);
                }
            }

            if (m_base != null && m_base != activeTarget)
            {
                m_base.SetActive(false);
            }

            // If the reached threshold has no target, activeTarget is null: every target and the
            // base are hidden and nothing is shown.
            if (activeTarget != null)
            {
                activeTarget.SetActive(true);
            }
        }

        /// <summary>
        /// Search through the object's parented heirarchy for the first active state which matches any
        /// element in the thresholds array of game objects and return that match (or the base).
        /// </summary>
        public GameObject GetActiveChild()
        {
            // Only direct children are scanned, in sibling order, by their own active flag. The
            // base is returned when no active child matches, whether or not the base is active.
            for (int i = 0; i < transform.childCount; ++i)
            {
                var child = transform.GetChild(i).gameObject;
                if (child.activeSelf == true)
                {
                    //
                    // check if the child is part of the threshold
                    bool foundMatch = false;
                    foreach (var threshold in m_thresholds)
                    {
                        if (threshold.m_target == child)
                        {
                            foundMatch = true;
                        }
                    }

                    //
                    // return valid active child
                    if (foundMatch == true)
                    {
                        return child;
                    }
                }
            }

            //
            // else; default base
            return m_base;
        }

        public void SetBaseAppearance(GameObject newBase)
        {
            // Does not refresh the shown objects, and an unforced SetAppearance with the current
            // value returns early, so call ForceUpdate to apply the new base.
            m_base = newBase;
        }

        [ContextMenu("Force Update")]
        public void ForceUpdate()
        {
            // Reapplies the current value and picks up changes to dynamic thresholds or to the
            // base.
            SetAppearance(GetValue(), true);
        }
    }
}
