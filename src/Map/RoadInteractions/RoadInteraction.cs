/*
 * Base road interaction that stores an interaction type and an optional condition id, and supplies
 * default hooks for subclasses to override. The default CanInteract looks the condition up in the
 * condition library and evaluates it with an empty input. The other hooks do nothing,
 * ForceStopOnInteract returns false and RequiresColliderTriggers returns true.
 */
using System;
using Assets.Code.Condition;
using Assets.Code.Library;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.RoadInteractions
{
    [Serializable]
    public class RoadInteraction
    {
        public readonly RoadEventInteractionType m_InteractionType;
        public readonly String m_ConditionId;

        /// <summary>
        /// Subclass parameterless constructors chain here, which leaves both readonly fields at
        /// their defaults.
        /// </summary>
        protected RoadInteraction() {}

        public RoadInteraction(RoadEventInteractionType interactionType, string conditionId)
        : this() 
        {
            m_InteractionType = interactionType;
            m_ConditionId = conditionId;
        }

        public virtual void Init()
        {
        }

        public virtual void OnEnter(bool canTrigger) {}
        public virtual void OnExit() {}

        public virtual bool CanInteract()
        {
            // A null or empty id means there is no condition, so the method falls through to true.
            if (!StringUtils.IsNullOrEmpty(m_ConditionId))
            {
                ConditionDefinition condition = SingletonMonoBehaviour<Library<String, ConditionDefinition>>.Instance.GetLibraryElement(m_ConditionId);
                if (condition != null)
                {
                    ConditionCalculation.Input calcInput = new ConditionCalculation.Input();
                    return ConditionCalculation.IsConditionMet(condition, calcInput);
                }
                else
                {
                    // An id missing from the library only logs an error. Control then reaches the
                    // final return, so a bad id never blocks interaction.
                    Debug.LogErrorFormat("RoadInteraction - roadInteractionObstacleConditional: {0} has invalid condition: {1}", m_InteractionType.ToString(), m_ConditionId);
                }
            }
            return true;
        }
        public virtual void OnInteract() {}
        public virtual bool ForceStopOnInteract() { return false; }
        public virtual bool RequiresColliderTriggers() { return true; }
        public virtual void DrawGizmo(Color color) {}
    }
}
