/*
 * Acts as a drop target that discards player-inventory items after the user confirms. The element
 * is never dragged, selected, hovered or interacted with, and it reports itself as never occupied.
 * Only PlayerInventoryItemBhv drops are accepted and valid. An accepted drop opens a modal
 * confirmation dialog: confirming calls the item's OnDiscardItem, and declining only plays a
 * click.
 */
using Assets.Code.Audio;
using Assets.Code.Locale;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;

namespace Assets.Code.UI.Items
{
    public sealed class DroppableRemovePlayerInventoryItemBhv : DragElementBhv
    {
        /// <summary>
        /// No sprite, since this element is never dragged.
        /// </summary>
        public override UnityEngine.Sprite DragSprite
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Always reports empty, so it can take a drop at any time.
        /// </summary>
        public override bool IsOccupied
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A drop counts as one.
        /// </summary>
        protected override int? DropCount
        {
            get
            {
                return 1;
            }
        }

        protected override bool IsInteractable
        {
            get
            {
                return false;
            }
        }

        protected override bool IsDraggable
        {
            get
            {
                return false;
            }
        }

        protected override bool IsSelectable
        {
            get
            {
                return false;
            }
        }

        protected override bool IsHoverable
        {
            get
            {
                return false;
            }
        }

        public override void Refresh()
        {
            // no-op
        }

        /// <summary>
        /// Same test as IsDropValid: any other element type is neither accepted nor valid.
        /// </summary>
        protected override bool IsDropAccepted(DragElementBhv droppedElement)
        {
            return droppedElement as PlayerInventoryItemBhv != null;
        }

        protected override bool IsDropValid(DragElementBhv droppedElement)
        {
            return droppedElement as PlayerInventoryItemBhv != null;
        }

        protected override void OnTryAutoTransfer()
        {
            
        }

        protected override void OnDragStarted()
        {
            
        }

        protected override void OnDragStopped()
        {
            
        }

        protected override void OnDropAccepted(DragElementBhv droppedElement)
        {
            PlayerInventoryItemBhv itemBhv = droppedElement as PlayerInventoryItemBhv;
            if (itemBhv != null)
            {
                // Discard runs only from the dialog's confirm button, not at drop time.
                System.Action positiveCallback = itemBhv.OnDiscardItem;
                System.Action negativeCallback = () => { AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm); };
                // Title, description and both button labels are localization keys, and the dialog
                // opens on the Modal layer.
                CommonUiBhv.Instance.ShowConfirmationDialog(
                    CommonUiBhv.ConfirmationDialogType.DiscardItem,
                    Localization.Instance.GetString("inventory_drag_drop_discard_title", true),
                    Localization.Instance.GetString("inventory_drag_drop_discard_desc", true),
                    positiveCallback,
                    Localization.Instance.GetString("inventory_drag_drop_discard_confirm_label", true),
                    negativeCallback,
                    Localization.Instance.GetString("inventory_drag_drop_discard_decline_label", true),
                    ScreenStackBhv.Layer.Modal);
            }
        }

        protected override void OnDropInvalid(DragElementBhv droppedElement)
        {
        }

        protected override void OnDropRejected(DragElementBhv droppedElement)
        {
        }

        protected override void OnHoverStarted()
        {
        }

        protected override void OnHoverStopped()
        {
        }

        protected override void OnSelected()
        {
        }
    }
}
