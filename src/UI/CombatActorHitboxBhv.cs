/*
 * Invisible button laid over a combat actor that turns pointer and controller focus into hover and
 * click events for that actor. Init caches the actor and button and starts non-interactable, and
 * AddListeners and RemoveListeners attach and detach the event and input handlers. Skill selection
 * makes the button interactable only when the actor is a valid target. The SKILL_SELECT input
 * state, END_TURN and the more-info toggle switch it off or restore it. Highlight alpha and the
 * hover flag move with pointer enter and exit, select and deselect, guard highlighting and tray
 * dehighlighting, and the flag answers hovered-actor queries.
 */
using System.Collections;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(Button))]
    public class CombatActorHitboxBhv : UiBaseBhv, IPointerEnterHandler, IPointerClickHandler, ISubmitHandler, IOnCombatPresentationStateChange, IPointerExitHandler, IDeselectHandler, ISelectHandler
    {
        /// <summary>
        /// Action names for the left and right triggers; AddListeners and RemoveListeners must pass
        /// the same strings so the handlers are detached again.
        /// </summary>
        private const string INPUT_ACTION_SELECTION_LEFT_DPAD  = "SkillLeft";
        private const string INPUT_ACTION_SELECTION_RIGHT_DPAD = "SkillRight";

        [SerializeField]
        private Image m_hitboxImage;

        /// <summary>
        /// Applied to the hitbox image only when the colored-hitbox editor pref is on; otherwise
        /// Init makes the image fully transparent.
        /// </summary>
        [SerializeField]
        private Color m_debugColor;

        /// <summary>
        /// Shown with alpha 1 and hidden with alpha 0; several handlers write it, so whichever runs
        /// last decides what is visible.
        /// </summary>
        [SerializeField]
        private CanvasGroup m_highlight;

        private ActorBhv m_CachedActorBhv;
        /// <summary>
        /// True while the pointer or controller selection is on this hitbox; it gates the tray
        /// dehighlight and decides whether this hitbox answers the hovered-actor query.
        /// </summary>
        private bool m_IsHoveredByPointer;
        private Button m_button;

        /// <summary>
        /// Interactability recorded when more-info opens, so ToggleMoreInfo(false) can put it back.
        /// </summary>
        private bool m_wasActiveBeforeMoreInfo;

        /// <summary>
        /// Must run before any handler or input callback, since m_button is only fetched here and
        /// those handlers read it without a null check.
        /// </summary>
        public void Init(ActorBhv actorBhv, Vector2 size)
        {
            m_IsHoveredByPointer = false;
            m_CachedActorBhv = actorBhv;
            GetComponent<RectTransform>().sizeDelta = size;

            m_button = GetComponent<Button>();
            m_button.interactable = false;
            bool useDebugColors = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_COLORED_HITBOXES);
            m_hitboxImage.color = useDebugColors ? m_debugColor : Color.clear;
        }

        /// <summary>
        /// Each subscription has a matching removal in RemoveListeners, which detaches the same six
        /// events and two input actions.
        /// </summary>
        public void AddListeners()
        {
            EventManager.AddListener<QueryHoveredActor>(HandleQueryHoveredActor, false, 0);
            EventManager.AddListener<EventActorRemove>(HandleEventActorRemove, false, 0);
            EventManager.AddListener<EventSkillSelectionChanged>(HandleSkillSelectionChanged, false, -100);
            EventManager.AddListener<EventCombatInputStateChanged>(HandleInputStateChanged, false, -100);
            EventManager.AddListener<EventGuardingActorHighlight>(HandleEventGuardingActorHighlight, false, -100);
            EventManager.AddListener<EventDehighlightActorTrayToken>(HandleEventDehighlightActorTrayToken, false, -100);
            InputSystemBhv.AddListener(INPUT_ACTION_SELECTION_LEFT_DPAD, HandleInputLeftPressed);
            InputSystemBhv.AddListener(INPUT_ACTION_SELECTION_RIGHT_DPAD, HandleInputRightPressed);
        }

        public void RemoveListeners()
        {
            EventManager.RemoveListener<QueryHoveredActor>(HandleQueryHoveredActor);
            EventManager.RemoveListener<EventActorRemove>(HandleEventActorRemove);
            EventManager.RemoveListener<EventSkillSelectionChanged>(HandleSkillSelectionChanged);
            EventManager.RemoveListener<EventCombatInputStateChanged>(HandleInputStateChanged);
            EventManager.RemoveListener<EventGuardingActorHighlight>(HandleEventGuardingActorHighlight);
            EventManager.RemoveListener<EventDehighlightActorTrayToken>(HandleEventDehighlightActorTrayToken);

            InputSystemBhv.RemoveListener(INPUT_ACTION_SELECTION_LEFT_DPAD, HandleInputLeftPressed);
            InputSystemBhv.RemoveListener(INPUT_ACTION_SELECTION_RIGHT_DPAD, HandleInputRightPressed);
        }

        private void HandleEventDehighlightActorTrayToken(EventDehighlightActorTrayToken obj)
        {
            // when leaving the actor tray, dehilght if we are not being hovered
            if (!m_IsHoveredByPointer)
            {
                m_highlight.alpha = 0f; 
            }
        }

        /// <summary>
        /// Only turns the highlight on; clearing it is left to deselection, pointer exit or the
        /// tray dehighlight event.
        /// </summary>
        private void HandleEventGuardingActorHighlight(EventGuardingActorHighlight obj)
        {
            if (m_CachedActorBhv != null && obj.m_guardingActorGuid == m_CachedActorBhv.GetActorGuid())
            {
                m_highlight.alpha = 1f;
            }
        }

        /// <summary>
        /// Handle any event triggered OnPointerEnter
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Highlight appears only when interactable, but the hover flag and hover event are set
            // regardless, so hover queries still report this actor.
            if (m_button.interactable)
            {
                m_highlight.alpha = 1f; 
            }

            m_IsHoveredByPointer = true; 
            if (m_CachedActorBhv != null)
            {
                EventActorSelectionHoverChanged.Trigger(true, m_CachedActorBhv);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Pointer exit reuses the deselect path, so mouse and controller clear the highlight
            // and hover state the same way.
            OnDeselect(eventData);
        }

        /// <summary>
        /// Answers the query by writing this actor's guid into it while hovered; if the query
        /// already carries a different valid guid, a warning is logged and this hitbox's guid
        /// replaces it.
        /// </summary>
        private void HandleQueryHoveredActor(QueryHoveredActor query)
        {
            // Is this the hovered and cached actor?
            if (m_IsHoveredByPointer && m_CachedActorBhv != null)
            {
                if (ActorUtils.IsValid(query.m_actorGuid) && query.m_actorGuid != m_CachedActorBhv.GetActorGuid())
                {
                    // Would be caused by a dev putting a different Hitbox onto the bottom of a fighter in prefab scroll rect.
                    var previousActorInst = SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(query.m_actorGuid);
                    var newActorInst = SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_CachedActorBhv.GetActorGuid());
                    Debug.LogWarning($"Should not be able to hover multiple actors at a time (previous: {previousActorInst.ActorDataId} - {query.m_actorGuid}) - (current: {newActorInst.ActorDataClass} - {m_CachedActorBhv.GetActorGuid()}).", gameObject);
                }

                query.m_actorGuid = m_CachedActorBhv.GetActorGuid();
            }
        }

        /// <summary>
        /// Raycasts all UI at the current pointer position and sets the hover flag if this
        /// GameObject is anywhere in the hits, even if another element lies above it.
        /// </summary>
        private void HoverCheck()
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerEventData.position = InputSystemBhv.GetPointerValues().m_position;

            var uiRaycastResults = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, uiRaycastResults);

            foreach (var result in uiRaycastResults)
            {
                if (result.gameObject == gameObject)
                {
                    m_IsHoveredByPointer = true;
                    return;
                }
            }

            m_IsHoveredByPointer = false;
        }

        private void HandleInputStateChanged(EventCombatInputStateChanged evt)
        {
            // Only the SKILL_SELECT state turns the button off; other states leave interactability to
            // skill selection.
            if (evt.InputState == SkillSelectionBhv.InputState.SKILL_SELECT)
            {
                m_button.interactable = false;
            }
        }

        // If the selection state changed, that means we might have picked a skill so we need to check if this hitbox is now active or not.
        private void HandleSkillSelectionChanged(EventSkillSelectionChanged evt)
        {
            // The target query runs on every selection change, but the button changes only for
            // user input. Example: valid targets are 3 and 7, and this actor is 7, so the button
            // becomes interactable.
            if (m_CachedActorBhv != null)
            {
                var query = QuerySelectedSkillTargets.Trigger(evt.m_ActorGuid, evt.m_SkillId);
                if (evt.m_IsUserInput)
                {
                    m_button.interactable = query.m_ValidTargetActorGuids.Contains(m_CachedActorBhv.GetActorGuid());
                }
            }
        }

        /// <summary>
        /// Dropping the reference makes later handlers skip their actor-dependent work;
        /// interactability and highlight are left as they were.
        /// </summary>
        private void HandleEventActorRemove(EventActorRemove actorRemoveEvent)
        {
            if (m_CachedActorBhv != null && m_CachedActorBhv.GetActorGuid() == actorRemoveEvent.m_ActorGuid)
            {
                m_CachedActorBhv = null;
                m_IsHoveredByPointer = false;
            }
        }

        /// <summary>
        /// LEFT TRIGGER
        /// </summary>
        private void HandleInputLeftPressed(string actionName, InputActionDelegateValues values)
        {
            // A non-interactable hitbox ignores the trigger entirely, neither moving focus nor
            // taking it.
            if (!m_button.interactable)
            {
                return;
            }

            // If this object is the current focus and the trigger was pressed
            if (EventSystem.current.currentSelectedGameObject == gameObject && values.m_performed)
            {
                // First try to find an active interactable selectable on the "left"
                Selectable potentialInteractableRightSelectable = UiUtils.FindInteractableSelectableOnLeft(m_button);
                // Falls back to the opposite neighbour when no active interactable exists on the
                // left, so focus still leaves this hitbox.
                if (potentialInteractableRightSelectable == null || !potentialInteractableRightSelectable.gameObject.activeInHierarchy)
                {
                    // If we couldn't find one try to grab a Selectable that is "right" of the focused object
                    potentialInteractableRightSelectable = m_button.FindSelectableOnRight();
                }
                // The new selection is applied at end of frame through DelaySelect.
                StartCoroutine(DelaySelect(potentialInteractableRightSelectable));
                return;
            }
            // If something else is focused and this element _could_ be selected, force focus on this element
            else if ((EventSystem.current.currentSelectedGameObject == null))
            {
                // Focus is taken only when nothing is selected at all; if another object is
                // selected, the press does nothing here.
                m_button.Select();
            }
        }

        /// <summary>
        /// RIGHT TRIGGER
        /// </summary>
        private void HandleInputRightPressed(string actionName, InputActionDelegateValues values)
        {
            if (!m_button.interactable)
            {
                return;
            }

            // If this object is the current focus and the trigger was pressed
            if (EventSystem.current.currentSelectedGameObject == gameObject && values.m_performed)
            {
                // Mirror of the left handler: an interactable on the right is tried first, then
                // the plain left neighbour.
                Selectable potentialInteractableLeftSelectable = UiUtils.FindInteractableSelectableOnRight(m_button);
                if (potentialInteractableLeftSelectable == null || !potentialInteractableLeftSelectable.gameObject.activeInHierarchy)
                {
                    potentialInteractableLeftSelectable = m_button.FindSelectableOnLeft();
                }
                StartCoroutine(DelaySelect(potentialInteractableLeftSelectable));
                return;
            }
            // If something else is focused and this element _could_ be selected, force focus on this element
            else if ((EventSystem.current.currentSelectedGameObject == null))
            {
                m_button.Select();
            }
        }

        /// <summary>
        /// Left click (mouse or trigger)
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // The original event data is passed on; after the actor is removed, clicks do nothing.
            if (m_CachedActorBhv != null)
            {
                m_CachedActorBhv.OnPointerClick(eventData);
            }
        }

        /// <summary>
        /// Box
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            // Submit goes through OnClick, which calls the actor's parameterless OnClick rather
            // than OnPointerClick.
            OnClick();
        }

        private void OnClick()
        {
            if (m_CachedActorBhv != null)
            {
                m_CachedActorBhv.OnClick();
            }
        }

        /// <summary>
        /// Circle
        /// </summary>
        public void OnCancel(BaseEventData eventData)
        {
        }

        /// <summary>
        /// Clears highlight and hover even when not interactable, and reports hover end only if an
        /// actor is still cached.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            m_highlight.alpha = 0f;
            m_IsHoveredByPointer = false;
            if (m_CachedActorBhv != null)
            {
                EventActorSelectionHoverChanged.Trigger(false, m_CachedActorBhv);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (m_button.interactable)
            {
                m_highlight.alpha = 1f;
                m_IsHoveredByPointer = true;
                if (m_CachedActorBhv != null)
                {
                    EventActorSelectionHoverChanged.Trigger(true, m_CachedActorBhv);
                } 
            }
            // If this hitbox cannot be interracted with the player, we still might _want_ to select it to select the next _real_ interactable one.
            else
            {
                // The axis is negated. Example: a raw value of -1 gives 1, so the left neighbour
                // is tried first. At exactly 0 nothing is reselected and focus stays on this
                // disabled hitbox.
                float axisValue = -InputSystemBhv.Instance.GetAxis("CombatNavigation");
                if (axisValue > 0)
                {
                    Selectable potentialInteractableRightSelectable = m_button.FindSelectableOnLeft();
                    if (potentialInteractableRightSelectable == null || !potentialInteractableRightSelectable.gameObject.activeInHierarchy)
                    {
                        potentialInteractableRightSelectable = m_button.FindSelectableOnRight();
                    }

                    StartCoroutine(DelaySelect(potentialInteractableRightSelectable));
                }
                else if (axisValue < 0)
                {
                    Selectable potentialInteractableLeftSelectable = m_button.FindSelectableOnRight();
                    if (potentialInteractableLeftSelectable == null || !potentialInteractableLeftSelectable.gameObject.activeInHierarchy)
                    {
                        potentialInteractableLeftSelectable = m_button.FindSelectableOnLeft();
                    }
                    StartCoroutine(DelaySelect(potentialInteractableLeftSelectable));
                }
            }
        }

        private IEnumerator DelaySelect(Selectable select)
        {
            // The target is selected at end of frame, not inside the current select or input
            // callback; a null target means no neighbour was found, and the selection is left
            // alone.
            yield return new WaitForEndOfFrame();
            if (select != null)
            {
                select.Select();
            }
        }

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            // Only hitboxes that still have an actor are disabled at turn end; the highlight is
            // not touched.
            if (enterState == CombatPresentationState.END_TURN && m_CachedActorBhv != null)
            {
                m_button.interactable = false;
            }
        }

        public void ToggleMoreInfo(bool active)
        {
            // Opening records the current interactability and forces the button on, and closing
            // restores the recorded value. Example: a disabled hitbox is clickable while more-info
            // is open and disabled again once it closes.
            if (active)
            {
                m_wasActiveBeforeMoreInfo = m_button.interactable;
                m_button.interactable = active;
            }
            else
            {
                m_button.interactable = m_wasActiveBeforeMoreInfo;
            }
        }
    }
}
