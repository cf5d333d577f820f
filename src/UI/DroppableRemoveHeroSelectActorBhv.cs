/*
 * Drop target that only accepts dragged hero select actor elements. When an accepted actor came
 * from a roster slot, it asks the linked hero select component to clear that slot by the actor's
 * guid. It cannot be dragged, selected, hovered or interacted with, it always reports itself as
 * unoccupied, and it has no drag sprite. Every other drag callback is left empty.
 */
using Assets.Code.Campaign;
using Assets.Code.Locale;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.HeroSelect;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Code.UI
{
    public sealed class DroppableRemoveHeroSelectActorBhv : DragElementBhv
    {
        public override Sprite DragSprite { get { return null; } }
        public override bool IsOccupied { get { return false; } }
        protected override int? DropCount { get { return 1; } }

        protected override bool IsInteractable => false;
        protected override bool IsDraggable => false;
        protected override bool IsSelectable => false;
        protected override bool IsHoverable => false;

        [SerializeField] HeroSelectBhv m_heroSelectBhv;


        public override void Refresh()
        {
            
        }

        protected override bool IsDropAccepted(DragElementBhv droppedElement)
        {

            // The "as" cast yields null for any other element type and for null, so only hero
            // select actors are accepted.
            if (droppedElement as HeroSelectActorUIBhv != null)
            {
                return true;
            }
            
            return false;
        }


        protected override bool IsDropValid(DragElementBhv droppedElement)
        {
            // Validity uses the same type test as acceptance, so the two checks never disagree.
            if(droppedElement as HeroSelectActorUIBhv != null)
            {
                return true;
            }

            return false;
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
            HeroSelectActorUIBhv actor = droppedElement as HeroSelectActorUIBhv;
            if (actor != null)
            {
                // Actors that are not in a roster slot are accepted but change nothing.
                if(actor.IsRosterSlot) 
                    m_heroSelectBhv.ClearRosterSlotWithActorGuid(actor.ActorGuid);
   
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
