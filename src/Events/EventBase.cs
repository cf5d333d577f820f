/*
 * Base for every event: IsInvoking is true while the event manager dispatches it, and calling End
 * stops any remaining listeners.
 */
using UnityEngine;


namespace Assets.Code.Events {
    public abstract class EventBase {
        public delegate void EventCallback( EventBase evt );

        public bool IsInvoking { get; private set; }

        public void StartInvoke() {
            IsInvoking = true;
        }

        public void End() {
            IsInvoking = false;
        }
    }
}
