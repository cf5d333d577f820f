/*
 * Each frame, this component sets the sibling VariableAppearanceBhv from the health percentage of
 * the ActorBhv found on this object or its parents. Start looks up both components and disables
 * this one if either is missing. Since Unity does not call Update on a disabled component, Update
 * only runs after both lookups have succeeded.
 */
using Assets.Code.Utils.Behaviors;
using UnityEngine;

namespace Assets.Code.Actor.Presentation
{
    [RequireComponent(typeof(VariableAppearanceBhv))]
    public class SetVariableAppearanceByActorHealthBhv : MonoBehaviour
    {
        private ActorBhv m_actorBhv;
        private VariableAppearanceBhv m_variableAppearanceBhv;

        private void Start()
        {
            // GetComponentInParent also checks this GameObject, so an ActorBhv on the same object
            // counts.
            m_actorBhv = GetComponentInParent<ActorBhv>();
            if (m_actorBhv == null) 
            {
                Debug.LogError("Cannot find ActorBhv in parent", this);
                // Disabling the component stops Unity from calling Update, which would otherwise
                // dereference the null field every frame.
                enabled = false;
                return;
            }

            m_variableAppearanceBhv = GetComponent<VariableAppearanceBhv>();
            if (m_variableAppearanceBhv == null) 
            {
                Debug.LogError("VariableAppearanceBhv is missing from this object", this);
                enabled = false;
                return;
            }

            Refresh();
        }

        private void Refresh()
        {
            m_variableAppearanceBhv.SetAppearance(m_actorBhv.ActorInstance.HpPercent, false);
        }

        /// <summary>
        /// Calls Refresh every frame instead of waiting for a health event, so the appearance
        /// follows HpPercent for as long as the component is enabled.
        /// </summary>
        private void Update()
        {
            Refresh();
        }
    }
}
