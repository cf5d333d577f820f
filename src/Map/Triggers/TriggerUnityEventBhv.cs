/*
 * Runs the UnityEvent wired in the inspector when the trigger executes; an unassigned event is
 * skipped.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Map.Triggers
{
    public class TriggerUnityEventBhv : TriggerBhv
    {
        [SerializeField] private UnityEvent m_OnExecute;

        public override void Execute()
        {
            if (m_OnExecute != null)
            {
                m_OnExecute.Invoke();
            }
        }
    }
}
