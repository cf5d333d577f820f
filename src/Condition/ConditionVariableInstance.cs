/*
 * Wraps a ConditionDefinition so that ConditionNumber becomes a value worked out for one
 * calculation input. Every other IConditionDefinition member reads straight through to the wrapped
 * definition.
 */
using Assets.Code.Affinity;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Dot;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map;
using Assets.Code.Profile;
using Assets.Code.Quest;
using Assets.Code.Token;
using Assets.Code.Quirk;
using Assets.Code.Resource;
using Assets.Code.Unlock;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Condition
{
    public class ConditionVariableInstance : IConditionDefinition
    {
        /// <summary>
        /// Leaves the wrapped definition null, so every forwarding property throws
        /// NullReferenceException and ConditionNumber returns 0. Both fields are private, and only
        /// the other constructor sets them.
        /// </summary>
        public ConditionVariableInstance()
        {

        }

        public ConditionVariableInstance(ConditionDefinition conditionDefinition, ConditionCalculation.Input conditionCalculationInput)
        {
            m_ConditionDefinition = conditionDefinition;
            // Computed once here. If GetConditionValue yields 3 and the definition's
            // ConditionNumber is 2, ConditionNumber reads 5 for the life of this object, even if
            // the input later changes.
            m_VariableConditionNumber = ConditionCalculation.GetConditionValue(conditionDefinition, conditionCalculationInput) + conditionDefinition.ConditionNumber;
        }

        public string Id => m_ConditionDefinition.Id;

        public ConditionType ConditionType => m_ConditionDefinition.ConditionType;

        public ConditionActorType ConditionActorType => m_ConditionDefinition.ConditionActorType;

        public ConditionActorType SourceConditionActorType => m_ConditionDefinition.SourceConditionActorType;

        public string ConditionString => m_ConditionDefinition.ConditionString;

        public float ConditionNumber => m_VariableConditionNumber;

        public ConditionNumberType ConditionNumberType => m_ConditionDefinition.ConditionNumberType;

        public bool ConditionMetTarget => m_ConditionDefinition.ConditionMetTarget;

        public bool IsInverse => m_ConditionDefinition.IsInverse;

        public bool IsVisible => m_ConditionDefinition.IsVisible;

        private ConditionDefinition m_ConditionDefinition;
        private float m_VariableConditionNumber;
    }
}
