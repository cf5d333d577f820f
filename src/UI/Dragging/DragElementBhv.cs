/*
 * Base for UI slots that can be dragged, dropped on, clicked, hovered and navigated. It turns
 * EventSystem callbacks into abstract hooks for subclasses. A drag starts only for a left-button
 * press on a draggable element with a sprite, and it is shown through the DragCanvasUiBhv
 * singleton. The target's OnDrop checks validity, then acceptance, and on success records itself
 * in the source's m_dropTarget. OnEndDrag on the source, which the EventSystem calls after the
 * drop, reads that field to decide whether to play the return sound. A left click selects the
 * element, and a quick second tap tries an auto transfer instead.
 */
using Assets.Code.Audio;
using Assets.Code.Inputs;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI.Dragging
{
    public abstract class DragElementBhv : UiBaseBhv, IBeginDragHandler, IDragHandler,
        IDropHandler, IEndDragHandler, IPointerClickHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>
        /// Tracks tap times per mouse button so that a second tap inside the multi-tap window can
        /// be detected.
        /// </summary>
        private MultiTapInstance m_multiTapInstance;

        /// <summary>
        /// Written by the target's OnDrop on the dragged source. If it is still null in OnEndDrag,
        /// no drop was accepted.
        /// </summary>
        private DragElementBhv m_dropTarget;
        public bool IsHovered { get; private set; }

        public abstract Sprite DragSprite { get; }
        protected abstract int? DropCount { get; }

        public abstract bool IsOccupied { get; }

        protected abstract bool IsInteractable { get; }
        protected abstract bool IsDraggable { get; }
        protected abstract bool IsSelectable { get; }
        protected abstract bool IsHoverable { get; }

        protected virtual void AddPreInitListeners()
        {
        }

        protected virtual void AddInitListeners()
        {
        }

        protected virtual void RemoveListeners()
        {
        }

        /// <summary>
        /// Pre-init listeners are added before init listeners, and both are added at wake rather
        /// than through an external init call.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_multiTapInstance = new MultiTapInstance();

            AddPreInitListeners();
            AddInitListeners();
        }

        protected virtual void OnDestroy()
        {
            RemoveListeners();

            // The shared drag canvas is cleared only if it exists and is showing this element, so
            // destroying an element mid-drag does not leave its visual behind.
            if (SingletonMonoBehaviour<DragCanvasUiBhv>.HasInstance(false) &&
                this == SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.DragElement)
            {
                SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.Clear();
            }
        }

        /// <summary>
        /// Hover is reset on disable so that an element switched off while hovered does not stay in
        /// its hover state.
        /// </summary>
        protected virtual void OnDisable()
        {
            IsHovered = false;
            OnHoverStopped();
        }

        private static DragElementBhv GetPointerDragElement(PointerEventData evt)
        {
            return evt.pointerDrag.GetComponent<DragElementBhv>();
        }

        public void OnBeginDrag(PointerEventData evt)
        {
            // Setting pointerDrag to null cancels the drag for the EventSystem, so neither OnDrag
            // nor OnEndDrag follows for this press.
            if (evt.button != PointerEventData.InputButton.Left || !IsDraggable || DragSprite == null)
            {
                evt.pointerDrag = null;
                return;
            }

            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginDragging(this, DropCount);
            OnDragStarted();
            // Cleared after the drag starts so that a leftover target from an earlier drag cannot
            // suppress the return sound.
            m_dropTarget = null; // Set to null in case we're quick to drop the element.
        }

        public void OnDrag(PointerEventData evt)
        {
            // No custom handle required for now but required for successful BeginDrag() OnEndDrag()....
        }

        public void OnEndDrag(PointerEventData evt)
        {
            // When no target accepted the drop, the item is treated as returned and the return
            // sound plays.
            if (m_dropTarget == null)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ItemReturn, 8);
            }

            OnDragStopped();
            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndDragging();
        }

        public void OnDrop(PointerEventData evt)
        {
            // Runs on the target. The element being dragged is taken from the pointer event, not
            // from this object.
            DragElementBhv dragElementBhv = GetPointerDragElement(evt);

            if (dragElementBhv == null)
            {
                RedDebug.LogWarning(
                    TextBasedEditorPrefsBaseType.UI_TAG,
                    "Missing DragElementBhv in OnDrop(); were we dragging something that wasn't a DragElementBhv?",
                    gameObject);
                return;
            }

            // An invalid drop and a rejected drop go to different hooks. Only a drop that passes
            // both checks sets the source's m_dropTarget.
            if (!IsDropValid(dragElementBhv))
            {
                OnDropInvalid(dragElementBhv);
                return;
            }

            if (!IsDropAccepted(dragElementBhv))
            {
                OnDropRejected(dragElementBhv);
                return;
            }

            OnDropAccepted(dragElementBhv);
            dragElementBhv.m_dropTarget = this;
        }

        public void OnPointerClick(PointerEventData evt)
        {
            if (evt.button == PointerEventData.InputButton.Left)
            {
                // A left click during hover-dragging first ends the hover, then continues with
                // normal click handling.
                if (SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.IsHovering)
                {
                    SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndHovering();

                    // Trigger only on successful reset.
                    EventStagedItemReset.Trigger();
                }

                if (IsSelectable)
                {
                    // On a second tap inside the window, the tap time is reset so that a third tap
                    // counts as a fresh first tap.
                    if (m_multiTapInstance.IsInMultiTapState(evt.button))
                    {
                        m_multiTapInstance.ResetLastTapTime(evt.button);
                        OnTryAutoTransfer();
                    }
                    else
                    {
                        m_multiTapInstance.RefreshLastTapTime(evt.button);
                        OnSelected();
                    }
                }
                else
                {
                    OnUnselectableSubmit();
                }
            }
            else
            {
                // Every non-left button, including the middle button, is routed to OnRightClick.
                OnRightClick();
            }
        }

        public void OnPointerEnter(PointerEventData evt)
        {
            IsHovered = true;
            OnHoverStarted();
        }

        public void OnPointerExit(PointerEventData evt)
        {
            IsHovered = false;
            OnHoverStopped();
        }

        /// <summary>
        /// Keyboard or controller selection sets the same hover state as the pointer does.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
            IsHovered = true;
            OnHoverStarted();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            IsHovered = false;
            OnHoverStopped();
        }

        /// <summary>
        /// Submit always tries an auto transfer, whatever IsSelectable returns.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            OnTryAutoTransfer();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
        }

        public virtual void Populate(DragElementData data)
        {
        }

        protected virtual void Swap(DragElementBhv sourceBhv)
        {
        }

        public virtual void Clear()
        {
        }

        protected abstract void OnHoverStarted();
        protected abstract void OnHoverStopped();

        protected abstract void OnDragStarted();
        protected abstract void OnDragStopped();

        protected abstract bool IsDropValid(DragElementBhv droppedElement);
        protected abstract bool IsDropAccepted(DragElementBhv droppedElement);

        protected virtual void OnRightClick()
        {
        }

        protected abstract void OnDropInvalid(DragElementBhv droppedElement);
        protected abstract void OnDropAccepted(DragElementBhv droppedElement);
        protected abstract void OnDropRejected(DragElementBhv droppedElement);

        protected abstract void OnSelected();

        protected virtual void OnUnselectableSubmit()
        {
        }

        protected abstract void OnTryAutoTransfer();

        public abstract void Refresh();
    }
}
