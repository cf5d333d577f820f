using Assets.Code.UI.Dragging;
using Assets.Code.Game;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Assets.Code.UI.Canvases
{
    /// <summary>
    /// Manages showing the currently-dragged element.
    /// </summary>
    public class DragCanvasUiBhv : SingletonMonoBehaviour<DragCanvasUiBhv>, IGameModeEnterStart
    {
        // The default context is the base prefab setup.
        // Add new context types as different configurations
        // make the DragCanvasElement look different.
        private enum ContextType
        {
            /// <summary>
            /// The only context so far; ActiveContextType always returns it.
            /// </summary>
            DEFAULT,
        }

        [SerializeField]
        [Tooltip("Handles appearance of the dragged element.")]
        private DragCanvasElementBhv m_dragCanvasElementBhv;

        /// <summary>
        /// At most one interaction is shown at a time. Starting a new one replaces the previous
        /// state and element.
        /// </summary>
        private enum DragCanvasState
        {
            NONE      , // Show nothing.
            DRAGGING  , // Dragging and dropping, not hovering.
            HOVERING  , // Hovering, not dragging.
            SLOT_SELECT, // Slot selection, not hovering, not dragging.
        }

        private DragCanvasState m_state;
        private Vector2 m_offset;

        public DragElementBhv DragElement => m_dragCanvasElementBhv.DragElement;

        /// <returns> true if this bhv is in a canvas state which displays a dragged thingy </returns>
        public bool IsDragging => IsInInteractionState(DragCanvasState.DRAGGING);
        public bool IsSlotSelect => IsInInteractionState(DragCanvasState.SLOT_SELECT);
        public bool IsHovering => IsInInteractionState(DragCanvasState.HOVERING);
        /// <summary>
        /// Needs a populated element as well as the matching state. If DragElement becomes null,
        /// every Is* flag reads false and MonoUpdate stops moving the canvas.
        /// </summary>
        private bool IsInInteractionState(DragCanvasState state)
        {
            return m_state == state && DragElement != null;
        }

        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            // Hidden until an interaction starts. StartInteraction activates it and Clear hides it
            // again.
            m_dragCanvasElementBhv.gameObject.SetActive(false);
        }

        private static ContextType ActiveContextType => ContextType.DEFAULT;

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Any interaction left over from the previous game mode is dropped when a new mode
            // starts.
            Clear();
        }

        /// <summary>
        /// Manages what is displayed in the canvas and how closely the GUI
        /// follows the pointer.
        /// </summary>
        /// <param name="dragElement">Must be non-null.</param>
        /// <param name="dropCount"> The transfer count to show.</param>
        public void BeginDragging
            (DragElementBhv dragElement,
             int? dropCount = null,
             Vector2 offset = default)
        {
            StartInteraction(dragElement, DragCanvasState.DRAGGING, dropCount, offset);
        }

        /// <summary>
        /// Manages what is displayed in the canvas and how closely the GUI
        /// follows the pointer.
        /// </summary>
        public void EndDragging()
        {
            // Ends only a drag, so a hover or slot select started since then keeps showing.
            // EndSlotSelect and EndHovering follow the same rule for their own state.
            if (m_state == DragCanvasState.DRAGGING)
                Clear();
        }

        /// <summary>
        /// Manages what is displayed in the canvas and how closely the GUI
        /// follows the pointer.
        /// </summary>
        /// <param name="dragElementBhv">Must be non-null.</param>
        /// <param name="dropCount"> The transfer count to show.</param>
        public void BeginSlotSelect
            (DragElementBhv dragElementBhv,
             int? dropCount = null,
             Vector2 offset = default)
        {
            StartInteraction(dragElementBhv, DragCanvasState.SLOT_SELECT, dropCount, offset);
        }

        /// <summary>
        /// Manages what is displayed in the canvas and how closely the GUI
        /// follows the pointer.
        /// </summary>
        public void EndSlotSelect()
        {
            if (m_state == DragCanvasState.SLOT_SELECT)
                Clear();
        }

        /// <summary>
        /// Manages what is displayed in the canvas, and where it goes.
        /// </summary>
        /// <param name="dragElement">Must be non-null.</param>
        /// <param name="dropCount"> The transfer count to show.</param>
        public void BeginHovering
            (DragElementBhv dragElement,
             int? dropCount = null,
             Vector2 offset = default)
        {
            StartInteraction(dragElement, DragCanvasState.HOVERING, dropCount, offset);
        }

        /// <summary>
        /// Manages what is displayed in the canvas.
        /// </summary>
        public void EndHovering()
        {
            if (m_state == DragCanvasState.HOVERING)
                Clear();
        }

        /// <summary>
        /// Manages what is displayed in the canvas.
        /// </summary>
        /// <param name="dragElement">Must be non-null.</param>
        /// <param name="dropCount">The transfer count to show.</param>
        /// <param name="offset">Offset from parent.</param>
        private void StartInteraction
            (DragElementBhv dragElement,
            DragCanvasState state,
            int? dropCount,
            Vector2 offset)
        {
            // Logs and returns, leaving the current state, element and offset as they were.
            if (dragElement == null)
            {
                Debug.LogError("dragElement must be non-null.", gameObject);
                return;
            }

            var context = ActiveContextType;

            // `dropCount` is intentionally dropped in the default context when not visible.
            const bool isTooltip = false;
            // Visibility is read before SetActive(true) below. So when the element was hidden, for
            // example after Clear, the count becomes null. Moving the activation above this line
            // would change which counts are shown.
            dropCount =
                isTooltip || m_dragCanvasElementBhv.IsVisible
                    ? dropCount
                    : null;

            m_dragCanvasElementBhv.gameObject.SetActive(true);

            m_dragCanvasElementBhv.Populate(dragElement, dropCount);

            // Added to the pointer position every frame while dragging or hovering. Slot select
            // does not use it.
            m_offset = offset;

            m_state = state;
        }

        /// <summary>
        /// Stops the canvas from being used to show stuff and then resets it.
        /// </summary>
        public void Clear()
        {
            m_state = DragCanvasState.NONE;

            m_dragCanvasElementBhv.Clear();

            m_dragCanvasElementBhv.gameObject.SetActive(false);
        }

        /// <summary>
        /// Dragging and hovering follow the pointer. Slot select snaps to the selected UI object
        /// instead.
        /// </summary>
        protected override void MonoUpdate()
        {
            if (IsDragging || IsHovering)
                UpdateDraggedElement();

            if (IsSlotSelect)
                UpdateToSelectedObject();
        }

        private void UpdateToSelectedObject()
        {
            // With nothing selected, the element keeps its last position.
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
                return;

            Transform go = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform;
            m_dragCanvasElementBhv.transform.position = go.position;
        }

        private void UpdateDraggedElement()
        {
            // Pointer position plus offset. For example, pointer (100, 50) with offset (10, -20)
            // places the element at (110, 30).
            var pos = Pointer.current.position.ReadValue() + m_offset;
            m_dragCanvasElementBhv.transform.position = pos;
        }
    }
}
