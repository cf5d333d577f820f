using UnityEngine;

using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Row;

namespace Assets.Code.Map.Generation
{
    /// <summary>
    /// Trigger that fires the intersection queue event once, the first time anything enters it.
    /// </summary>
    public class IntersectionQueueStateBhv : MonoBehaviour
    {
        [SerializeField]
        private SelectionIntersectionState m_IntersectionState;

        private bool m_HasQueued = false;

        // For Driving through an intersection, change the road from being an obstacle, to being poppable
        // Use a trigger to activate this when driven into
        private void OnTriggerEnter(Collider other)
        {
            // The flag is set even when no selection exists, so the error is logged only once.
            if(!m_HasQueued)
            {
                // If the driver enter's this trigger, then they have to at least turn onto the next intersection
                // It'd be a special circumstance where they start/end on this intersection
                if (m_IntersectionState.GetSelection() != null)
                {
                    EventIntersectionQueueState.Trigger(m_IntersectionState.GetSelection());
                }
                else
                {
                    Debug.LogError("IntersectionQueueStateBhv: " + gameObject.name + " has no intersection state");
                }
                
                m_HasQueued = true;
            }
        }
        private void OnTriggerExit(Collider other)
        {

        }
    }

}
