/*
 * Manages the party hero ribbons: it gives each ribbon a slot and a party actor, places the
 * ribbons from a layout chosen by party size, and reorders them by mouse drag or by gamepad. The
 * gamepad uses two phases: Selecting hovers a ribbon, and Reordering moves a cursor over the
 * slots. Roster, team-position and battle events only set a dirty flag. Update then rebuilds the
 * party cache, layout and actor bindings when no drag is in progress. Init must be called to
 * assign slots and register listeners, and OnDestroy removes them. In driving mode it gives the
 * vehicle control a delegate that stops driving from starting while a ribbon is hovered.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Math;
using Assets.Code.Map;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Actor.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Assets.Code.UI.Banter
{
    public class HeroRibbonContainerBhv : MonoBehaviour, IGameModeEnterComplete, IGameModeExitStart
    {
        [SerializeField] private List<HeroRibbonBhv> m_heroRibbons = null;
        [SerializeField] private Canvas m_heroRibbonCanvas = null;
        /// <summary>
        /// ResetRibbonPositions picks the inner list at party size minus one, or index 3 when no
        /// party is cached. It reads one position per ribbon from that list, so each inner list
        /// needs at least as many entries as m_heroRibbons.
        /// </summary>
        [SerializeField] private List<Vector2ListWrapper> m_heroRibbonPositions = null; // Outer list: Hero count - 1.
        /// <summary>
        /// ResetRibbonPositions overwrites this with the y of slot 0. A mouse-dragged ribbon is
        /// held at this height.
        /// </summary>
        [SerializeField] private float m_dragRibbonYValue = 25;
        [SerializeField] private GameObject m_ribbonPromptIndicator = null;

        /// <summary>
        /// Smallest and largest slot x of the current layout. Both ends start at 0, so the range
        /// always includes 0. For example, slots at x 100 to 400 give [0, 400], not [100, 400].
        /// Mouse dragging clamps the ribbon x into this range.
        /// </summary>
        private Math.Range m_heroRibbonXRange;
        
        /// <summary>
        /// Slot index to position for the current layout. Assignment shares the layout's list
        /// rather than copying it.
        /// </summary>
        private List<Vector2> m_heroRibbonSlotPositions = new List<Vector2>();
        private bool m_ribbonsActive = false;
        private bool m_draggingHeroRibbon = false;
        private HeroRibbonBhv m_draggedHeroRibbon = null;
        /// <summary>
        /// OnHeroRibbonDrag only moves slots while this is 0. Any other value turns a drag call
        /// into a release.
        /// </summary>
        private int m_numbInteractions = 0;
        /// <summary>
        /// Set by roster, team, battle events and SetUpdateCache. It is cleared and acted on in
        /// UpdateHeroRibbonTargetActors.
        /// </summary>
        private bool m_updateCache = false;

        /// <summary>
        /// Party actors in slot order: the actor at index i is bound to the ribbon in slot i.
        /// </summary>
        private List<ActorInstance> m_cachedPartyActors = new List<ActorInstance>(4);

        /// <summary>
        /// Every gamepad handler returns early unless the game is in driving mode, no character
        /// sheet or Story layer covers the screen, and the ribbons are active.
        /// </summary>
        private bool HasFocus { get
            {
                return Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.DRIVING &&
                    !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen &&
                    !SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetLayerActive(ScreenStackBhv.Layer.Story) &&
                    AreRibbonsActive; //We don't want to be able to take input when the ribbons aren't in theu layout
            } }

        public bool AreRibbonsActive { get { return m_ribbonsActive; } }

        public bool IsDraggingHeroRibbon { get { return m_draggingHeroRibbon; } }
        public HeroRibbonBhv DraggedHeroRibbon { get { return m_draggedHeroRibbon; } }
        public bool IsReordering { get { return m_currentPhase == GamepadInputPhase.Reordering; } }

        /// <summary>
        /// True if any ribbon is in its hover animation. Every ribbon is checked, with no early
        /// exit.
        /// </summary>
        public bool HasHoveredRibbon
        {
            get
            {
                bool hasHovered = false;
                foreach (HeroRibbonBhv ribbon in m_heroRibbons)
                {
                    if (ribbon.IsInHoverAnim()) { hasHovered = true; }
                }
                return hasHovered;
            }
        }
        

        /// <summary>
        /// Actor bindings are refreshed every frame except during a drag, so slots are not rebound
        /// under the dragged ribbon. In Reordering, the negated steering axis moves the reorder
        /// cursor one step per push. For example, a raw value of -1 becomes 1 and steps +1.
        /// m_joystickPressed holds off repeats until the axis reads exactly 0 again.
        /// </summary>
        private void Update()
        {
            if (!m_draggingHeroRibbon)
            {
                UpdateHeroRibbonTargetActors();
            }

            float horizontalInput = -SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis("Steering");
            if (m_currentPhase == GamepadInputPhase.Reordering && !m_joystickPressed)
            {
                if (horizontalInput > 0)
                {
                    m_joystickPressed = true;
                    HoverRibbonSlotForReorder(FindActiveElementIndexForReorder(1));
                }
                else if (horizontalInput < 0)
                {
                    m_joystickPressed = true;
                    HoverRibbonSlotForReorder(FindActiveElementIndexForReorder(-1));
                }
            }
            if (horizontalInput == 0) { m_joystickPressed = false; }
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        /// <summary>
        /// Linear search by slot. It returns null when no ribbon holds the slot, which can happen
        /// while a party change is in progress.
        /// </summary>
        private HeroRibbonBhv GetHeroRibbonAtSlot(int slot)
        {
            foreach (HeroRibbonBhv ribbon in m_heroRibbons)
            {
                if (ribbon.GetSlot() == slot)
                {
                    return ribbon;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the index of the slot that is closest to the given position.
        /// Ignore locked slots.
        /// </summary>
        private int GetClosestValidSlot(Vector3 pos)
        {
            // A slot qualifies only if it holds an unlocked ribbon whose actor guid is not 0. The
            // result is -1 when none qualifies. For example, with slots at x -100 and 100 and
            // pos.x 30, the second slot wins. On a tie, the strict < keeps the lower slot.
            int closestSlot = -1;
            float closestSqrDist = float.MaxValue;

            int numSlots = m_heroRibbons.Count;
            for (int i = 0; i < numSlots; i++)
            {
                HeroRibbonBhv heroRibbon = GetHeroRibbonAtSlot(i);
                if (heroRibbon != null && !heroRibbon.IsLocked() && heroRibbon.GetActorGuid() != 0)
                {
                    float sqrDist = Vector2Utils.DistanceSqr(m_heroRibbonSlotPositions[i], pos);
                    if (sqrDist < closestSqrDist)
                    {
                        closestSqrDist = sqrDist;
                        closestSlot = i;
                    }
                }
            }

            return closestSlot;
        }

        /// <summary>
        /// Sorts by target x in descending order, so a ribbon at x 200 comes before one at -50.
        /// </summary>
        private int CompareTargetXValue(HeroRibbonBhv leftRibbon, HeroRibbonBhv rightRibbon)
        {
            Vector3 leftPos = leftRibbon.GetTargetPosition();
            Vector3 rightPos = rightRibbon.GetTargetPosition();
            return rightPos.x.CompareTo(leftPos.x); // We want to draw the left items last.
        }

        // Can't use SingletonMonoBehaviour because static pointer is set in OnEnable. We're too early for that due to call order.
        public void Init()
        {
            // Slots follow the serialized list order, from 0 to count-1, and ribbons start hidden.
            for (int i = 0; i < m_heroRibbons.Count; i++)
            {
                HeroRibbonBhv heroRibbon = m_heroRibbons[i];
                heroRibbon.SetSlot(i);
                heroRibbon.gameObject.SetActive(false); // Hide ribbons on load.
            }

            // These listeners are removed again in OnDestroy through RemoveListeners.
            AddListeners();
        }

        private void OnEnable()
        {
            // Before any party is cached, this uses layout index 3.
            ResetRibbonPositions();
        }

        public void ResetRibbonPositions()
        {
            // For example, a party of 2 uses layout 1; an empty cache falls back to layout 3.
            int partyCount = m_cachedPartyActors.Count > 0 ? m_cachedPartyActors.Count - 1 : 3; // We should get ribbons for the characters in our current party.
            m_heroRibbonSlotPositions = m_heroRibbonPositions[partyCount].m_vectorList;
            m_heroRibbonXRange.m_max = 0;
            m_heroRibbonXRange.m_min = 0;

            int heroRibbonCount = m_heroRibbons.Count;
            for (int i = 0; i < heroRibbonCount; i++)
            {
                HeroRibbonBhv heroRibbon = GetHeroRibbonAtSlot(i);
                if (heroRibbon == null)
                {   // In the middle of switching party composition. Fallback to snap to new default position.
                    heroRibbon = m_heroRibbons[i];
                }
                
                heroRibbon.ResetRibbonPositions(m_heroRibbonSlotPositions[i]);
                // Widens the range from 0 to cover every slot x. The drag clamp depends on this
                // range.
                m_heroRibbonXRange.m_min = MathUtils.Min(m_heroRibbonXRange.m_min, m_heroRibbonSlotPositions[i].x);
                m_heroRibbonXRange.m_max = MathUtils.Max(m_heroRibbonXRange.m_max, m_heroRibbonSlotPositions[i].x);
            }

            m_dragRibbonYValue = m_heroRibbonSlotPositions[0].y;
        }

        public void UpdateHeroRibbonTargetActors()
        {
            if (m_updateCache)
            {
                m_updateCache = false; // Avoid recursion. Don't move this line.
                UpdateRosterCache();
                // The flag is cleared before the reset, so if anything here leads back into this
                // method, the cache is not rebuilt a second time.
                ResetRibbonPositions(); // This updates Drag y and x min/max values
            }

            // Ribbons are sorted before binding, so the list order follows target x.
            m_heroRibbons.Sort(CompareTargetXValue);
                        
            // With an empty cache, the current bindings are left as they are.
            if (m_cachedPartyActors.Count > 0)
            {
                int heroRibbonCount = m_heroRibbons.Count;
                for (int i = 0; i < heroRibbonCount; i++)
                {
                    HeroRibbonBhv heroRibbon = GetHeroRibbonAtSlot(i);
                    ActorInstance partyActor = null;
                    // When the ribbons are inactive, every ribbon is bound to a null actor. Slots
                    // at or beyond the party size are bound to null too.
                    if (m_ribbonsActive && i < m_cachedPartyActors.Count)
                    {
                        partyActor = m_cachedPartyActors[i];
                    }
                    heroRibbon.SetActorData(partyActor, i);
                }
            }
        }

        /// <summary>
        /// This makes the ribbons appear on top of the inventory pane screen.
        /// </summary>
        /// <param name="overrideSorting">A bool flag setting if the Sorting Canvas should be overrided here.</param>
        public void SetHeroRibbonCanvasSortingOverride(bool overrideSorting)
        {
            if(m_heroRibbonCanvas != null)
            {
                m_heroRibbonCanvas.overrideSorting = overrideSorting;
            }
        }

        /// <summary>
        /// Called when opening/closing UI screens that cover the ribbons.
        /// </summary>
        /// <param name="active"></param>
        public void SetHeroRibbonsActive(bool active)
        {
            // Deactivating during a drag stops hover on every ribbon and cancels it. An active
            // reorder drops back to Selecting. The final refresh then binds null actors, because
            // m_ribbonsActive is false.
            m_ribbonsActive = active;
            if (!active)
            {
                if (m_draggingHeroRibbon)
                {
                    int heroRibbonCount = m_heroRibbons.Count;
                    for (int i = 0; i < heroRibbonCount; i++)
                    {
                        HeroRibbonBhv heroRibbon = GetHeroRibbonAtSlot(i);
                        if (heroRibbon == null)
                        { // In the middle of switching party composition. Fallback to snap to new default position.
                            heroRibbon = m_heroRibbons[i];
                        }
                        heroRibbon.OnHoverStopped();
                        heroRibbon.OnCancel();
                    }
                }

                if (m_currentPhase == GamepadInputPhase.Reordering)
                {
                    SetInputPhase(GamepadInputPhase.Selecting);
                }
            }

            UpdateHeroRibbonTargetActors();
        }

        /// <summary>
        /// Called for every drag step. The mouse path turns the pointer position into canvas-local
        /// space and picks the nearest valid slot. It then clamps the ribbon x to
        /// m_heroRibbonXRange, pins its y and draws it on top. The gamepad path targets the cursor
        /// slot and rejects a locked one. The ribbons between the old and new slot then shift one
        /// step toward the old slot. Locked ribbons stay in place and are jumped over.
        /// </summary>
        public void OnHeroRibbonDrag(HeroRibbonBhv draggedRibbon, bool useMousePos)
        {
            if (m_numbInteractions == 0)
            {
                m_draggingHeroRibbon = true;
                m_draggedHeroRibbon = draggedRibbon;
                // Figure out which slot to lerp other heroes to.
                int closestSlot = -1;

                if (useMousePos)
                {
                    if (m_heroRibbonCanvas == null)
                    {
                        m_heroRibbonCanvas = GetComponentInParent<Canvas>();
                    }
                    Vector2 mousePos = Pointer.current.position.ReadValue();
                    Vector3 heroRibbonPos = m_heroRibbonCanvas.transform.InverseTransformPoint(mousePos);
                    closestSlot = GetClosestValidSlot(heroRibbonPos);

                    heroRibbonPos.x = MathUtils.ClampCopy(heroRibbonPos.x, m_heroRibbonXRange);
                    heroRibbonPos.y = m_dragRibbonYValue;
                    draggedRibbon.SetDraggedPosition(heroRibbonPos);
                    draggedRibbon.transform.SetAsLastSibling();
                } else
                {
                    closestSlot = m_currentSlotPositionIndex;
                    HeroRibbonBhv cursorRibbon = GetHeroRibbonAtSlot(closestSlot);
                    if (cursorRibbon != null && cursorRibbon.IsLocked())
                    {
                        closestSlot = -1;
                    }
                    draggedRibbon.transform.SetSiblingIndex(m_currentSlotPositionIndex);
                }

                if (m_heroRibbonCanvas == null)
                {
                    // The mouse branch does its own lookup before using the canvas.
                    m_heroRibbonCanvas = GetComponentInParent<Canvas>();
                }

                // No reshuffle happens when no valid slot was found or the target is the ribbon's
                // own slot.
                if (closestSlot >= 0 && closestSlot != draggedRibbon.GetSlot())
                {
                    int oldSlot = draggedRibbon.GetSlot();
                    // Example with slots 0 to 3 where slot 2 is locked, dragging from 3 to 1. Slot
                    // 2 is skipped. For the ribbon in slot 1, the search passes locked slot 2 and
                    // stops at slot 3, whose dragged ribbon is unlocked, so that ribbon moves to
                    // 3. The dragged ribbon then takes slot 1.
                    if (closestSlot < oldSlot) // Moving left
                    {
                        for (int i = oldSlot - 1; i >= closestSlot; i--) // Move ribbon(s) to the right.
                        {
                            HeroRibbonBhv currentRibbon = GetHeroRibbonAtSlot(i);
                            if (!currentRibbon.IsLocked())
                            {
                                int nextFreeSlot = i + 1;
                                while (nextFreeSlot < m_heroRibbons.Count)
                                {
                                    HeroRibbonBhv nextRibbon = GetHeroRibbonAtSlot(nextFreeSlot);
                                    if (nextRibbon == null || !nextRibbon.IsLocked())
                                    {
                                        break; // We found a slot with no ribbon, or one that isn't locked;
                                    }
                                    ++nextFreeSlot; 
                                }
                                // Two ribbons can briefly share a slot here. GetHeroRibbonAtSlot
                                // then returns whichever comes first in the list.
                                currentRibbon.SetSlot(nextFreeSlot);
                            }
                        }
                    }
                    else
                    {
                        // This is the mirror of the left move. For example, dragging slot 0 to 2
                        // with nothing locked moves slot 1 to 0 and slot 2 to 1, and the dragged
                        // ribbon takes slot 2.
                        for (int i = oldSlot + 1; i <= closestSlot; i++) // Move ribbon(s) to the left.
                        {
                            HeroRibbonBhv currentRibbon = GetHeroRibbonAtSlot(i);
                            if (!currentRibbon.IsLocked())
                            {
                                int nextFreeSlot = i - 1;
                                while (nextFreeSlot >= 0)
                                {
                                    HeroRibbonBhv nextRibbon = GetHeroRibbonAtSlot(nextFreeSlot);
                                    if (nextRibbon == null || !nextRibbon.IsLocked())
                                    {
                                        break; // We found a slot with no ribbon, or one that isn't locked;
                                    }
                                    --nextFreeSlot;
                                }
                                currentRibbon.SetSlot(nextFreeSlot);
                            }
                        }
                    }

                    draggedRibbon.SetSlot(closestSlot); // Set this last to ensure the locked ribbon slots are calculated correctly.
                }
            }
            else if (m_draggingHeroRibbon)
            {
                // Any call made while interactions are counted ends the current drag as a release.
                OnHeroRibbonRelease(m_draggedHeroRibbon);
            }
        }

        public void OnHeroRibbonRelease(HeroRibbonBhv releasedRibbon)
        {
            // Drag state is cleared first. The ribbon then heads for its slot position, which is
            // the Vector2 widened to z 0.
            m_draggingHeroRibbon = false;
            m_draggedHeroRibbon = null;
            // Set target position to slot position.
            Vector3 dragTarget = GetHeroRibbonSlotPosition(releasedRibbon.GetSlot());
            releasedRibbon.SetPositionTarget(dragTarget);
        }

        public Vector3 GetHeroRibbonSlotPosition(int slot)
        {
            // The slot must be an index into the current layout's list.
            return m_heroRibbonSlotPositions[slot];
        }

        private void UpdateRosterCache()
        {
            // The cache stays empty without a campaign instance or roster. ResetRibbonPositions
            // then falls back to layout 3, and binding is skipped.
            m_cachedPartyActors.Clear();
            if (SingletonMonoBehaviour<CampaignBhv>.HasInstance(false) && SingletonMonoBehaviour<CampaignBhv>.Instance.Roster != null)
            {
                m_cachedPartyActors.AddRange(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors());
            }
        }

        public void SetUpdateCache()
        {
            // The rebuild is deferred to the next UpdateHeroRibbonTargetActors call.
            m_updateCache = true;
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventRosterConfirmParty>(Handle_EventRosterConfirmParty);
            EventManager.AddListener<EventRosterEntryStatusChanged>(Handle_EventRosterEntryStatusChanged);
            EventManager.AddListener<EventTeamPositionChange>(Handle_EventTeamPositionChange);
            EventManager.AddListener<EventActorDeath>(Handle_EventActorDeath, false, 1000);      //Needs to happen after other death events
            InputSystemBhv.AddListener("CycleLeftPanel", HandlePrevActor); //This is shoulder buttons (L1 PS5/LB xbox)
            InputSystemBhv.AddListener("CycleRightPanel", HandleNextActor); //This is shoulder buttons (R1 PS5/RB xbox)
            InputSystemBhv.AddListener("Submit", HandleSubmit);
            InputSystemBhv.AddListener("PrevActor", HandleInputSelectLeftPressed); //Default playstation d-pad down, xbox d-pad left
            InputSystemBhv.AddListener("NextActor", HandleInputSelectRightPressed); //Default playstation d-pad up, , xbox d-pad right
            EventManager.AddListener<EventInputFocusChanged>(HandleInputFocusChanged);
            EventManager.AddListener<EventBattleResult>(Handle_EventBattleResult);

        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventRosterConfirmParty>(Handle_EventRosterConfirmParty);
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(Handle_EventRosterEntryStatusChanged);
            EventManager.RemoveListener<EventTeamPositionChange>(Handle_EventTeamPositionChange);
            EventManager.RemoveListener<EventActorDeath>(Handle_EventActorDeath);
            InputSystemBhv.RemoveListener("CycleLeftPanel", HandlePrevActor); //This is shoulder buttons (L1 PS5/LB xbox)
            InputSystemBhv.RemoveListener("CycleRightPanel", HandleNextActor); //This is shoulder buttons (R1 PS5/RB xbox)
            InputSystemBhv.RemoveListener("Submit", HandleSubmit);
            InputSystemBhv.RemoveListener("PrevActor", HandleInputSelectLeftPressed);
            InputSystemBhv.RemoveListener("NextActor", HandleInputSelectRightPressed);
            EventManager.RemoveListener<EventInputFocusChanged>(HandleInputFocusChanged);
            EventManager.RemoveListener<EventBattleResult>(Handle_EventBattleResult);
        }

        private void Handle_EventRosterConfirmParty(EventRosterConfirmParty evt)
        {
            m_updateCache = true;
        }

        private void Handle_EventRosterEntryStatusChanged(EventRosterEntryStatusChanged evt)
        {
            m_updateCache = true;
        }

        private void Handle_EventTeamPositionChange(EventTeamPositionChange evt)
        {
            m_updateCache = true;
        }

        /// <summary>
        /// Clears the dead actor's ribbon at once and keeps its slot, without waiting for the cache
        /// rebuild.
        /// </summary>
        private void Handle_EventActorDeath(EventActorDeath actorDeath)
        {
            foreach (HeroRibbonBhv heroRibbon in m_heroRibbons)
            {
                if (heroRibbon.ActorGuid == actorDeath.m_DyingActorGuid)
                {
                    heroRibbon.SetActorData(null, heroRibbon.GetSlot());
                }
            }
        }

        private void Handle_EventBattleResult(EventBattleResult evt)
        {
            m_updateCache = true; //Dead Actors need to get their cards changed to alternative background
        }

        //Gamepad stuff
        bool m_joystickPressed;
        /// <summary>
        /// Records whether the vehicle was moving when a ribbon became hovered. GetCanDrive lets
        /// driving continue in that case.
        /// </summary>
        bool m_wasDriving;
        /// <summary>
        /// -1 means nothing is hovered. A value equal to the ribbon count is the extra non-ribbon
        /// position.
        /// </summary>
        int m_currentHoveredRibbon = -1;
        /// <summary>
        /// True while the cursor is not on a ribbon. HoverRibbonSlot recomputes it.
        /// </summary>
        bool m_allowBeginDriving = true;

        /// <summary>
        /// After the focus, performed, store and hospital checks, this moves the cursor by +1 in
        /// either phase. The prompt indicator is shown only while a ribbon is hovered.
        /// </summary>
        private void HandlePrevActor(string actionname, InputActionDelegateValues values)
        {
            if (!HasFocus)
            {
                return;
            }
            if (!values.m_performed)
            {
                return;
            }
            if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingStoreActive || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHospitalActive)
            {
                return;
            }

            if (m_currentPhase == GamepadInputPhase.Selecting)
            {
                HoverRibbonSlot(FindActiveElementIndex(1));
            }
            else if (m_currentPhase == GamepadInputPhase.Reordering)
            {
                HoverRibbonSlotForReorder(FindActiveElementIndexForReorder(1));
            }

            if (m_ribbonPromptIndicator != null)
            {
                m_ribbonPromptIndicator.SetActive(!m_allowBeginDriving);
            }
        }

        /// <summary>
        /// Same checks as HandlePrevActor, but it moves the cursor by -1.
        /// </summary>
        private void HandleNextActor(string actionname, InputActionDelegateValues values)
        {
            if (!HasFocus)
            {
                return;
            }
            if (!values.m_performed)
            {
                return;
            }
            if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingStoreActive || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHospitalActive)
            {
                return;
            }

            if (m_currentPhase == GamepadInputPhase.Selecting)
            {
                HoverRibbonSlot(FindActiveElementIndex(-1));
            }
            else if (m_currentPhase == GamepadInputPhase.Reordering)
            {
                HoverRibbonSlotForReorder(FindActiveElementIndexForReorder(-1));
            }

            if (m_ribbonPromptIndicator != null)
            {
                m_ribbonPromptIndicator.SetActive(!m_allowBeginDriving);
            }
        }

        //If we've hovered the inventory, navigate right
        private void HandleInputSelectRightPressed(string actionName, InputActionDelegateValues values)
        {
            if (!HasFocus)
            {
                return;
            }
            if (!values.m_performed)
            {
                return;
            }
            if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingStoreActive || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHospitalActive)
            {
                return;
            }

            // Only acts in Reordering, where it steps -1 like HandleNextActor.
            if (m_currentPhase == GamepadInputPhase.Reordering)
            {
                HoverRibbonSlotForReorder(FindActiveElementIndexForReorder(-1));
            }
        }

        //If we've hovered the inventory, navigate left
        private void HandleInputSelectLeftPressed(string actionName, InputActionDelegateValues values)
        {
            if (!HasFocus)
            {
                return;
            }
            if (!values.m_performed)
            {
                return;
            }
            if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingStoreActive || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHospitalActive)
            {
                return;
            }

            // Only acts in Reordering, where it steps +1 like HandlePrevActor.
            if (m_currentPhase == GamepadInputPhase.Reordering)
            {
                HoverRibbonSlotForReorder(FindActiveElementIndexForReorder(1));
            }
        }

        /// <summary>
        /// The performed check is done per branch rather than up front, so a canceled press still
        /// reaches OnSubmitCanceled while Selecting.
        /// </summary>
        private void HandleSubmit(string actionname, InputActionDelegateValues values)
        {
            if (!HasFocus)
            {
                return;
            }

            // In Reordering, a submit on the cursor slot's ribbon ends the reorder and returns to
            // Selecting.
            if (m_currentPhase == GamepadInputPhase.Reordering && values.m_performed)
            {
                HeroRibbonBhv ribbon = GetHeroRibbonAtSlot(m_currentSlotPositionIndex);
                ribbon.OnSubmit();
                SetInputPhase(GamepadInputPhase.Selecting);
            }
            else if (m_currentPhase == GamepadInputPhase.Selecting)
            {
                HeroRibbonBhv ribbon = GetHeroRibbonAtSlot(m_currentHoveredRibbon);
                if (ribbon == null) { return; }

                if (values.m_performed)
                {
                    ribbon.OnSubmit();
                    //Audio added in HeroRibbonBhv
                }

                if (values.m_canceled && ribbon != null)
                {
                    ribbon.OnSubmitCanceled();
                }
            }
        }


        #region Controller Input Phases


        /// <summary>
        /// Selecting is the first member, so it is the starting phase of m_currentPhase.
        /// </summary>
        public enum GamepadInputPhase
        {
            Selecting,
            Reordering
        }

        public bool IsInputPhaseSelecting { get { return m_currentPhase == GamepadInputPhase.Selecting; } }


        GamepadInputPhase m_currentPhase;
        int m_currentSlotPositionIndex; //We need this so we know which row to cancel back to
        /// <summary>
        /// The slot the cursor held when Reordering began. CancelReorder sends the ribbon back
        /// there.
        /// </summary>
        int m_reorderingHeroindex;

        private bool GetCanDrive()
        {
            // Driving is allowed when no ribbon is hovered, or when the vehicle was moving as the
            // hover started.
            return m_allowBeginDriving || m_wasDriving;
        }

        public bool HandleCancel()
        {
            // Returns false without focus so the caller can handle the cancel. Otherwise the work
            // runs one frame later and the method returns true.
            if(!HasFocus) { return false; }
            StartCoroutine(CancelCoroutine());
            return true;
        }

        private IEnumerator CancelCoroutine()
        {
            //Cancel has to happen after actors are cached
            yield return null;

            if (m_currentPhase == GamepadInputPhase.Selecting)
            {
                // -1 moves the hover off every ribbon and ends the hover on the current one.
                HoverRibbonSlot(-1);
                m_ribbonPromptIndicator.SetActive(false);
            }
            else if (m_currentPhase == GamepadInputPhase.Reordering)
            {
                CancelReorder();
            }
        }

        private void CancelReorder()
        {
            // The ribbon is taken from the cursor slot before the cursor is reset. The cursor then
            // points at the starting slot, which the gamepad branch of OnHeroRibbonDrag reads as
            // its target. That call shifts the other ribbons back, as in a normal drag.
            HeroRibbonBhv ribbon = GetHeroRibbonAtSlot(m_currentSlotPositionIndex);
            if (ribbon != null)
            {
                m_currentSlotPositionIndex = m_reorderingHeroindex;
                m_currentHoveredRibbon = m_reorderingHeroindex;
                OnHeroRibbonDrag(ribbon, false);
                ribbon.OnCancel();
                SetInputPhase(GamepadInputPhase.Selecting);
            }
        }

        private void HoverRibbonSlot(int newIndex)
        {
            // Positions run from 0 to the ribbon count. The last one is the non-ribbon position,
            // where no hover starts and m_currentSlotPositionIndex keeps its value.
            newIndex = MathUtils.WrapInt(newIndex, m_heroRibbons.Count + 1); // We have 5 positions because of the ribbon for 'woohoo, good shape'
            HeroRibbonBhv currentRibbon = GetHeroRibbonAtSlot(m_currentHoveredRibbon);
            if (currentRibbon != null)
            {
                currentRibbon.OnHoverStopped();
            }

            if (newIndex != m_heroRibbons.Count)
            {
                HeroRibbonBhv newRibbon = GetHeroRibbonAtSlot(newIndex);
                m_currentSlotPositionIndex = newIndex;
                if (newRibbon != null)
                {
                    newRibbon.OnHoverStarted();
                }
            }
            // For example, with 4 ribbons, index 4 allows driving, while 0 to 3 block it unless
            // the vehicle was moving.
            m_allowBeginDriving = newIndex >= m_heroRibbons.Count; //Stop being able to begin driving if we are on a ribbon and can drag
            if (!m_allowBeginDriving)
            {
                //When we hover a ribbon, stop using the last state
                m_wasDriving = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl().GetSpeed() > 0;
            }

            m_currentHoveredRibbon = newIndex;
        }

        private void HoverRibbonSlotForReorder(int newIndex)
        {
            // The reorder cursor wraps over the layout's slots, with no non-ribbon position, and
            // the hovered index follows it.
            m_currentSlotPositionIndex = MathUtils.WrapInt(newIndex, m_heroRibbonSlotPositions.Count);
            m_currentHoveredRibbon = m_currentSlotPositionIndex;
        }


        private int FindActiveElementIndex(int direction)
        {
            int count = m_heroRibbons.Count;
            // Tries up to count+1 steps from the hovered index, skipping inactive ribbons.
            // Reaching the non-ribbon position returns -1, which HoverRibbonSlot treats as leaving
            // the ribbons. For example, with count 4, hover 2 and direction 1, it tries 3, and
            // then 4 gives -1.
            for (int i = 1; i < count + 2; i++) //This is max number of ribbons + 1 spot for woohoo
            {
                int nextIndex = MathUtils.WrapInt(m_currentHoveredRibbon + (i * direction), count + 1); //This is max number of ribbons + 1 spot for woohoo
                if (nextIndex >= count)
                {
                    return -1;
                }
                else if (GetHeroRibbonAtSlot(nextIndex).gameObject.activeSelf)
                {
                    return nextIndex;
                }
            }

            return -1;
        }

        private int FindActiveElementIndexForReorder(int direction)
        {
            int count = m_heroRibbonSlotPositions.Count;
            // Tries up to count steps over the layout slots and returns the first slot whose
            // ribbon is active, or -1 if none is found.
            for (int i = 1; i < count + 1; i++)
            {
                int nextIndex = MathUtils.WrapInt(m_currentSlotPositionIndex + (i * direction), count);
                if (GetHeroRibbonAtSlot(nextIndex).gameObject.activeSelf)
                {
                    return nextIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Handle events where the input focus is changed, such as the inventory/ribbons
        /// </summary>
        /// <param name="evt"></param>
        private void HandleInputFocusChanged(EventInputFocusChanged evt)
        {
            // Any focus other than the ribbons cancels a reorder, clears the hover and hides the
            // prompt.
            if (evt.m_inputFocus != InputSystemBhv.InputFocus.HERO_RIBBONS)
            {
                if (m_currentPhase == GamepadInputPhase.Reordering)
                {
                    CancelReorder();
                }

                HoverRibbonSlot(-1);
                m_ribbonPromptIndicator.SetActive(false);
            }
        }

        public void SetInputPhase(GamepadInputPhase phase)
        {
            // Entering Reordering records the cursor slot as the return point. The open inventory
            // stays interactable only while Selecting.
            m_currentPhase = phase;

            if(m_currentPhase == GamepadInputPhase.Reordering)
            {
                m_reorderingHeroindex = m_currentSlotPositionIndex;
            }

            UiScreenBhv activeInventory = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance();
            if (activeInventory != null)
            {
                activeInventory.GetWidget<InventoryUiBhv>().SetInventoryInteractable(m_currentPhase == GamepadInputPhase.Selecting);
            }
        }
        #endregion

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            // The delegate registered on entering driving is unregistered in OnGameModeExitStart.
            if (enteringGameMode == GameModeType.DRIVING)
            {
                //We need to know when vehicles are allowed to drive
                SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl().RegisterCanDriveDelegate(GetCanDrive);
            }
        }
        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            // Pairs with the registration in OnGameModeEnterComplete, so the vehicle control does
            // not keep this delegate after driving ends.
            if (exitingGameMode == GameModeType.DRIVING)
            {
                //We need to know when vehicles are allowed to drive
                SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl().UnregisterCanDriveDelegate(GetCanDrive);
            }
        }

        #region Additional Data
        /// <summary>
        /// Unity does not serialize a list of lists directly, so each layout's positions are
        /// wrapped in this class.
        /// </summary>
        [System.Serializable]
        public class Vector2ListWrapper
        {
            public List<Vector2> m_vectorList = null;
        }
        #endregion
    }
}
