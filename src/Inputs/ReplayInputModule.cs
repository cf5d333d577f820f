/*
 * Feeds recorded pointer entries to the event system as a single left-button pointer.
 * CreatePointerEvents queues entries, and each Process call drains the whole queue in order. Each
 * entry's normalized x and y are scaled by the dimensions set through SetReplayScreenDimensions
 * and then raycast. Enter, exit, down, up and click events are dispatched from the hits. One
 * PointerEventData is reused for every entry, so press state set by one entry carries over to a
 * later release entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// Input module driven by recorded pointer entries instead of the devices. Positions are stored
    /// normalized and scaled back with the recording's screen dimensions.
    /// </summary>
    public class ReplayInputModule : BaseInputModule
    {
        private readonly Queue<SerializablePointerInput> m_PendingInputs = new Queue<SerializablePointerInput>();
        private PointerEventData m_PointerEventData;
        /// <summary>
        /// The dimensions start at 1 and are clamped to at least 1. Example: x 0.5 and y 0.25 with
        /// 1920 by 1080 give the position (960, 270).
        /// </summary>
        private int m_ReplayScreenWidth = 1;
        private int m_ReplayScreenHeight = 1;

        public void SetReplayScreenDimensions(int screenWidth, int screenHeight)
        {
            m_ReplayScreenWidth = Mathf.Max(1, screenWidth);
            m_ReplayScreenHeight = Mathf.Max(1, screenHeight);
        }

        public void CreatePointerEvents(List<SerializablePointerInput> pointerInputs)
        {
            foreach (SerializablePointerInput pointerInput in pointerInputs)
            {
                m_PendingInputs.Enqueue(pointerInput);
            }
        }

        public override void Process()
        {
            while (m_PendingInputs.Count > 0)
            {
                ProcessPointerInput(m_PendingInputs.Dequeue());
            }
        }

        private void ProcessPointerInput(SerializablePointerInput pointerInput)
        {
            if (m_PointerEventData == null)
            {
                m_PointerEventData = new PointerEventData(eventSystem);
            }
            PointerEventData eventData = m_PointerEventData;
            Vector2 position = new Vector2(pointerInput.x * m_ReplayScreenWidth, pointerInput.y * m_ReplayScreenHeight);
            // The delta is measured from the previous entry's position; the first entry is
            // measured from the default zero position.
            eventData.delta = position - eventData.position;
            eventData.position = position;
            eventData.button = PointerEventData.InputButton.Left;

            m_RaycastResultCache.Clear();
            eventSystem.RaycastAll(eventData, m_RaycastResultCache);
            eventData.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
            GameObject hitObject = eventData.pointerCurrentRaycast.gameObject;

            // Enter and exit fire only when the hit object changes, with exit sent to the old
            // object before enter goes to the new one.
            if (eventData.pointerEnter != hitObject)
            {
                if (eventData.pointerEnter != null)
                {
                    ExecuteEvents.ExecuteHierarchy(eventData.pointerEnter, eventData, ExecuteEvents.pointerExitHandler);
                }
                eventData.pointerEnter = hitObject;
                if (hitObject != null)
                {
                    ExecuteEvents.ExecuteHierarchy(hitObject, eventData, ExecuteEvents.pointerEnterHandler);
                }
            }

            if (pointerInput.leftButton.wasPressed)
            {
                eventData.pressPosition = position;
                eventData.pointerPressRaycast = eventData.pointerCurrentRaycast;
                eventData.eligibleForClick = true;
                // Pointer down bubbles up the hierarchy. If no object handles it, pointerPress
                // falls back to the click handler above the hit object, so a click can still fire.
                GameObject pressed = hitObject != null ? ExecuteEvents.ExecuteHierarchy(hitObject, eventData, ExecuteEvents.pointerDownHandler) : null;
                eventData.pointerPress = pressed != null ? pressed : ExecuteEvents.GetEventHandler<IPointerClickHandler>(hitObject);
                eventData.rawPointerPress = hitObject;
            }

            if (pointerInput.leftButton.wasReleased)
            {
                if (eventData.pointerPress != null)
                {
                    ExecuteEvents.Execute(eventData.pointerPress, eventData, ExecuteEvents.pointerUpHandler);
                    GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hitObject);
                    // A click fires only if the release lands on the same click handler that
                    // received the press and the press is still eligible.
                    if (eventData.eligibleForClick && clickHandler == eventData.pointerPress)
                    {
                        ExecuteEvents.Execute(eventData.pointerPress, eventData, ExecuteEvents.pointerClickHandler);
                    }
                }
                // The press state is reset on every release, even when nothing was pressed.
                eventData.eligibleForClick = false;
                eventData.pointerPress = null;
                eventData.rawPointerPress = null;
            }
        }
    }
}
