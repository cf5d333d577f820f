/*
 * Event sent through EventManager when the set of active torch levels changes. It carries the
 * previous and current torch values and the ids of the levels gained and lost. The constructor is
 * private, so Trigger is the only way to create and dispatch one.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Torch.Events
{
    public class EventTorchLevelChanged : EventBase
    {
        public readonly float m_PreviousTorchValue;
        public readonly float m_CurrentTorchValue;
        public readonly IReadOnlyList<string> m_AddedTorchLevelIds;
        public readonly IReadOnlyList<string> m_RemovedTorchLevelIds;

        private EventTorchLevelChanged( float previousTorchValue, float currentTorchValue, IReadOnlyList<string> addedTorchLevelIds, IReadOnlyList<string> removedTorchLevelIds )
        {
            m_PreviousTorchValue = previousTorchValue;
            m_CurrentTorchValue = currentTorchValue;
            m_AddedTorchLevelIds = addedTorchLevelIds;
            m_RemovedTorchLevelIds = removedTorchLevelIds;
        }

        public static void Trigger( float previousTorchValue, float currentTorchValue, IReadOnlyList<string> addedTorchLevelIds, IReadOnlyList<string> removedTorchLevelIds )
        {
            EventManager.TriggerEvent( new EventTorchLevelChanged( previousTorchValue, currentTorchValue, addedTorchLevelIds, removedTorchLevelIds ) );
        }

        public float TorchValueChange
        {
            // Positive when the torch rose, e.g. previous 40 and current 55 give 15. It is 0 when
            // levels changed without a value change, as when UpdateTorch is re-run with the same
            // value.
            get { return m_CurrentTorchValue - m_PreviousTorchValue; }
        }
    }
}
