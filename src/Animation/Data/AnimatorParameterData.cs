/*
 * Serializable description of one animator parameter and the value to apply to it; the inspector
 * draws only the value field that matches the chosen type. SetParameter writes the stored value
 * according to the type. UnsetParameter reverses bool and trigger writes and leaves float and int
 * parameters as they are. The name is hashed once on first use and the id is cached for later
 * calls.
 */
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Animation.Data
{
    [System.Serializable]
    public class 
    AnimatorParameterData
    {
        [SerializeField]
        private
        string m_Name = string.Empty;

        [SerializeField]
        private
        AnimatorControllerParameterType
        m_ParameterType = AnimatorControllerParameterType.Bool;

        /// <summary>
        /// Drawn only while m_ParameterType is Bool; the float and int fields below follow the same
        /// rule. Trigger has no value field.
        /// </summary>
        [SerializeField, Conditional
                        (
                            "m_ParameterType", 
                            ComparisonType.EQUALS, 
                            AnimatorControllerParameterType.Bool, 
                            DisablingType.DONT_DRAW
                        )]
        private
        bool m_BoolValue  = false;

        [SerializeField, Conditional
                        (
                            "m_ParameterType",
                            ComparisonType.EQUALS,
                            AnimatorControllerParameterType.Float,
                            DisablingType.DONT_DRAW
                        )]
        private
        float m_FloatValue = 0.0f;

        [SerializeField, Conditional
                        (
                            "m_ParameterType",
                            ComparisonType.EQUALS,
                            AnimatorControllerParameterType.Int,
                            DisablingType.DONT_DRAW
                        )]
        private
        int m_IntValue = 0;

        /// <summary>
        /// Private and not marked for serialization, so it is null after each load until NameID is
        /// first read. The cached id matches the name as it was at that first read.
        /// </summary>
        private int? m_NameID = null;

        private int NameID
        {
            get
            {
                if (!m_NameID.HasValue)
                    m_NameID = Animator.StringToHash(m_Name);

                return m_NameID.Value;
            }
        }     
        
        public void
        SetParameter(Animator animator)
        {
            // Trigger ignores every stored value and only sets the trigger. Any other type logs an
            // error with the animator as context and writes nothing.
            switch (m_ParameterType)
            {
                case AnimatorControllerParameterType.Bool:
                    animator.SetBool(NameID, m_BoolValue);
                    break;
                case AnimatorControllerParameterType.Float:
                    animator.SetFloat(NameID, m_FloatValue);
                    break;
                case AnimatorControllerParameterType.Int:
                    animator.SetInteger(NameID, m_IntValue);
                    break;
                case AnimatorControllerParameterType.Trigger:
                    animator.SetTrigger(NameID);
                    break;
                default:
                    Debug.LogError($"{nameof(SetParameter)} has no support for {m_ParameterType}", animator);
                    break;
            }
        }

        public void
        UnsetParameter(Animator animator)
        {
            // A bool is set to the negation of the stored value, so a stored true is written as
            // false. A trigger has its pending state reset. Float and int have no inverse here, so
            // they are not touched.
            switch (m_ParameterType)
            {
                case AnimatorControllerParameterType.Bool:
                    animator.SetBool(NameID, !m_BoolValue);
                    break;                            
                case AnimatorControllerParameterType.Trigger:
                    animator.ResetTrigger(NameID);
                    break;
                case AnimatorControllerParameterType.Float:                    
                case AnimatorControllerParameterType.Int:                 
                    break;
                default:
                    Debug.LogError($"{nameof(UnsetParameter)} has no support for {m_ParameterType}", animator);
                    break;
            }
        }
    }
}
