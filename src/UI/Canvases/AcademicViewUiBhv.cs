/*
 * Runs a zoomed-in inspection panel for one combat actor. While combat presentation is idle, it
 * listens for hold, toggle, next, previous, submit and more-info inputs. It picks the hovered
 * actor, or else the selected one, but only while the selected actor is on team 0. It then queues
 * RunCameraRoutine on the parent CombatPresentationBhv, and that routine turns on the actor's zoom
 * virtual camera, raises it into a foreground layer with a depth override and calls Populate to
 * build the panel. Each frame the routine derives a blend weight from the Cinemachine brain that
 * drives the shared zoom parameter and material property settings. m_CurrentSelectedActor is the
 * shared state: input handlers, state changes and focus loss end or redirect the running routine
 * by nulling or replacing it, after which the routine undoes its layer, sorting and material
 * changes.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Boss;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Data;
using Assets.Code.Data.Utils;
using Assets.Code.Dot;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Rendering;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Run;
using Assets.Code.Tests;
using Assets.Code.Token;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Data;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Cinemachine;
using RedExternal;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Assets.Code.UI.Canvases
{
    public class AcademicViewUiBhv : UiBaseBhv, IGameModeEnterComplete, IGameModeExitStart, IMonobehaviourValidationTest
    {
        /// <summary>
        /// The view counts as active exactly while an actor reference is held. RunCameraRoutine
        /// compares the same field every frame to decide whether to keep running, blend out or hand
        /// over to another actor.
        /// </summary>
        public bool IsActive { get { return m_CurrentSelectedActor != null; } }

        /// <summary>
        /// HandleInputTokenView switches on these two names, so the switch cases must stay in step
        /// with whatever values these constants hold.
        /// </summary>
        public const string INPUT_ACTION_ID_HOLD = "AcademicView_Hold";
        public const string INPUT_ACTION_ID_TOGGLE = "AcademicView_Toggle";
        public const string INPUT_ACTION_NEXT_ACTOR = "CombatNextActor";
        public const string INPUT_ACTION_PREV_ACTOR = "CombatPrevActor";

        /// <summary>
        /// Shared 0..1 zoom weight written every frame by RunCameraRoutine. It is also passed as
        /// the starting weight when material targets are added. While any actor stays selected, the
        /// written value cannot fall below the previous one.
        /// </summary>
        [SerializeField] private ScriptableFloatParameter m_CharacterZoomBlend;
        [SerializeField] private Camera m_ForegroundCamera;
        /// <summary>
        /// Seconds after the application regains focus during which performed token-view inputs are
        /// ignored. Update counts up to this through m_accumulatedScreenReturnTime.
        /// </summary>
        [SerializeField] private float m_returnToScreenDelayTime = 0.5f;

        [Header("UI")]
        [SerializeField] private GameObject m_UIRoot;
        [SerializeField] private DataContextBhv m_DataContextBhv;
        /// <summary>
        /// One pool serves token, DOT, buff and debuff entries. Each widget spawned from it is
        /// recorded in m_tokensAdded so the fade animations reach it and ClearTokens can recycle
        /// it.
        /// </summary>
        [SerializeField] private GameObjectPoolBhv m_tokenPoolBhv;
        [SerializeField] private GameObject m_DeathsDoorGO;
        [SerializeField] private GameObject m_DeathsDoorDescription;
        /// <summary>
        /// Reparented into the active status container and shown only for team 1 actors that carry
        /// a boss modifier. Its active state also gates the MoreInfo toggle.
        /// </summary>
        [SerializeField] private GameObject m_blessingTokenGO;
        [SerializeField] private BuffIconProperties m_buffProperties;
        [SerializeField] private BuffIconProperties m_debuffProperties;
        [SerializeField] private GameObject m_resistancesGO;
        [SerializeField] private TextTooltipBhv m_resBleedTooltip;
        [SerializeField] private TextTooltipBhv m_resBlightTooltip;
        [SerializeField] private TextTooltipBhv m_resBurnTooltip;
        [SerializeField] private TextTooltipBhv m_resStunTooltip;
        [SerializeField] private TextTooltipBhv m_resMoveTooltip;
        [SerializeField] private TextTooltipBhv m_resDebuffTooltip;
        [SerializeField] private TextTooltipBhv m_resDiseaseTooltip;
        [SerializeField] private TextTooltipBhv m_resDeathsDoorTooltip;
        [SerializeField] private GameObject m_diseaseResistGO;
        [SerializeField] private PlayableDirector m_uiDirector;
        [SerializeField] private PlayableAsset m_uiEnterTimeline;
        [SerializeField] private PlayableAsset m_uiExitTimeline;
        /// <summary>
        /// For team 0 actors these follow the actor data class's IsPopulateInRoster flag. For any
        /// other actor they are hidden.
        /// </summary>
        [SerializeField] private List<GameObject> m_heroButtonPrompts = new List<GameObject>();
        [SerializeField] private RectTransform m_buttonPromptObj;

        [Header("User")]
        [SerializeField] private PlayableDirector m_userDirector;
        [SerializeField] private PlayableAsset m_userFadeInTimeline;
        [SerializeField] private PlayableAsset m_userFadeOutTimeline;
        [SerializeField] private GameObject m_userContainer;
        [SerializeField] private Transform m_userStatusContainer;
        [SerializeField] private GameObjectPoolBhv m_heroSkillsPool;
        [SerializeField] private Transform m_userResistancePosition;
        /// <summary>
        /// Local positions for the button prompt panel. Populate swaps between the user and enemy
        /// values along with the layout alignment.
        /// </summary>
        [SerializeField] private Vector3 m_userResistancePromptPosition;
        [SerializeField] private Slider m_userHealthBar;

        [Header("Enemy")]
        [SerializeField] private PlayableDirector m_enemyDirector;
        [SerializeField] private PlayableAsset m_enemyFadeInTimeline;
        [SerializeField] private PlayableAsset m_enemyFadeOutTimeline;
        [SerializeField] private TextMeshProUGUI m_enemyNameText;
        [SerializeField] private Material m_defaultEnemyNameMaterial;
        [SerializeField] private Transform m_enemyStatusContainer;
        [SerializeField] private GameObject m_enemyContainer;
        [SerializeField] private Transform m_enemyResistancePosition;
        [SerializeField] private GameObjectPoolBhv m_enemySkillsPool;
        [SerializeField] private ScrollRect m_enemySkillsScroll;
        [SerializeField] private Transform m_enemyNameVfxContainer;
        [SerializeField] private Vector3 m_enemyResistancePromptPosition;
        [SerializeField] private Slider m_enemyHealthBar;
        [SerializeField] private List<GameObject> m_enemyBlessingObjs = new List<GameObject>();
        /// <summary>
        /// The tooltip that the MoreInfo input shows or hides. Populate hides it and resets
        /// m_moreInfoToggled for each new actor.
        /// </summary>
        [SerializeField] private TextTooltipBhv m_gamepadOrdainmentTooltip;

        [Header("Token View - Resources")]
        [SerializeField] private PlayableAsset m_tokenFadeInAnim;
        [SerializeField] private PlayableAsset m_tokenFadeOutAnim;
        [SerializeField] private Sprite m_meleeSprite;
        [SerializeField] private Sprite m_rangedSprite;

        [Header("Token View - DOT")]
        [SerializeField] private ResourceDatabaseDots m_dotResourceDatabase;

        /// <summary>
        /// Three settings objects receive the same per-frame blend: one for the selected actor, one
        /// for every other actor except a proxy of the visible one, and one for the tagged
        /// foreground prop. RunCameraRoutine removes all three targets when it ends, and each is
        /// used through ?. so it may be left unassigned.
        /// </summary>
        [SerializeField] private MaterialPropertySettings m_SelectedCharacterSettings;
        [SerializeField] private MaterialPropertySettings m_OtherCharacterSettings;
        [SerializeField] private MaterialPropertySettings m_ForegroundPropSettings;
        [SerializeField] private AnimatedMaterialPropertiesBhv m_blendedMaterialPropertiesBhv;
        [Header("Character Material Properties")]
        [SerializeField] private uint m_MaterialPropertyPriority = 0x3;

        [Header("Audio")]
        [SerializeField, Range(0, 1), Tooltip("How low % a hero's health needs to be for narration.")]
        private float m_heroHealthNarrationPercent;
        /// <summary>
        /// Checked only when the health tag did not apply. Stress divided by StressMax, clamped to
        /// 0..1, must be at least this value, and a StressMax of 0 rules the tag out.
        /// </summary>
        [SerializeField, Range(0, 1), Tooltip("How high % a hero's stress needs to be for narration.")]
        private float m_heroStressNarrationPercent;

        /// <summary>
        /// Pooled widgets shown for the current actor. They are cleared at the start of each
        /// Populate and used to play fade-in, fade-out and forced-end animations.
        /// </summary>
        private List<CharacterStateViewTokenBhv> m_tokensAdded = new List<CharacterStateViewTokenBhv>();
        private List<LootSkillUnlockBhv> m_heroSkillsAdded = new List<LootSkillUnlockBhv>();
        private List<GameObject> m_enemySkillsAdded = new List<GameObject>();
        private CombatActorBhv m_CurrentSelectedActor = null;
        /// <summary>
        /// Cached team 0 test from the last Populate. PlayBlendOutAnims and ForceBlendOutAnimsToEnd
        /// use it to choose which director to drive.
        /// </summary>
        private bool m_IsUserActor = false;
        /// <summary>
        /// Set when fade-out animations start or are forced to their end, so they run once per
        /// blend. It is cleared only when a camera routine finishes without switching to another
        /// actor.
        /// </summary>
        private bool m_BlendingOut = false;
        private GameObject m_spawnedEnemyNameVfx;
        private Coroutine m_ZoomCoroutine;
        private CombatPresentationBhv m_combatPresentationBhv;
        /// <summary>
        /// Position of the current actor in m_actorsCache. IndexOf leaves it at -1 when the
        /// selected actor is not among AllActors.
        /// </summary>
        private int m_currentSelectedActorIndex = -1;
        /// <summary>
        /// Reused list of actors sorted left to right. RunCameraRoutine receives this same list
        /// instance, so a later refill is visible to a routine already running.
        /// </summary>
        private List<CombatActorBhv> m_actorsCache = new List<CombatActorBhv>(8);
        /// <summary>
        /// Together with the next field, this drives the grace period after regaining focus. Update
        /// clears the flag once the accumulated time passes m_returnToScreenDelayTime.
        /// </summary>
        private bool m_recentlyReturnedToScreen = false;
        private float m_accumulatedScreenReturnTime = 0.0f;
        /// <summary>
        /// UI selection captured when a camera routine starts. ReselectLastSelectedObject restores
        /// it for controller users and clears it after every attempt, and
        /// EventActorTryResetSelection also clears it.
        /// </summary>
        private GameObject m_lastSelectedGameObject;

        /// <summary>
        /// Whether MoreInfo has shown the gamepad ordainment tooltip. It flips on each performed
        /// input and Populate resets it to false.
        /// </summary>
        private bool m_moreInfoToggled;

        protected override void Awake()
        {
            base.Awake();
            // The presentation component must sit on this object or one of its parents. Every zoom
            // is queued on it as a CombatPresentationRoutine, so a missing parent would fail at
            // the first zoom.
            m_combatPresentationBhv = GetComponentInParent<CombatPresentationBhv>();
        }

        private void OnDestroy()
        {
            // Removes the same six listeners that HandleEventBattleStateChanged adds on entering
            // IDLE, whether or not they are currently registered.
            InputSystemBhv.RemoveListener(INPUT_ACTION_ID_HOLD, HandleInputTokenView);
            InputSystemBhv.RemoveListener(INPUT_ACTION_ID_TOGGLE, HandleInputTokenView);
            InputSystemBhv.RemoveListener(INPUT_ACTION_NEXT_ACTOR, HandleInputNextActor);
            InputSystemBhv.RemoveListener(INPUT_ACTION_PREV_ACTOR, HandleInputPrevActor);
            InputSystemBhv.RemoveListener("Submit", HandleOpenCharactherSheetOnActiveAcademicViewActor);
            InputSystemBhv.RemoveListener("MoreInfo", HandleToggleMoreInfoInput);
        }

        /// <summary>
        /// Hold shows the view on press and hides it on release (m_performed false). Toggle ignores
        /// releases, then shows the view if nothing is selected and hides it otherwise. Showing
        /// caches the actors, records the index, queues the camera routine and raises
        /// EventAcademicView(true). Hiding only clears the field and raises
        /// EventAcademicView(false).
        /// </summary>
        void HandleInputTokenView(string actionName, InputActionDelegateValues values)
        {
            if (CommonUiBhv.Instance.IsCharacterSheetOpen)
            {
                return;
            }

            if (CommonUiBhv.Instance.IsTokenReferenceViewActive)
            {
                return;
            }

            // Only performed inputs are blocked during the focus-return grace period, so a hold
            // release still gets through and can hide the view.
            if (m_recentlyReturnedToScreen && values.m_performed)
            {
                return;
            }

            var willDisplayTokenView = false;
            switch (actionName)
            {
                case INPUT_ACTION_ID_HOLD:
                    willDisplayTokenView = values.m_performed;
                    break;
                case INPUT_ACTION_ID_TOGGLE:
                {
                    if (!values.m_performed)
                    {
                        return;
                    }
                    // For example, a first toggle press with nothing selected shows the view, and
                    // a second press while an actor is held hides it.
                    willDisplayTokenView = m_CurrentSelectedActor == null;
                    break;
                }
                default:
                    // An unknown action leaves willDisplayTokenView false, so it falls into the
                    // hide branch below.
                    Debug.LogError("HandleInputTokenView called with unknown actionName:" + actionName, this);
                    break;
            }

            if (willDisplayTokenView)
            {
                // Returns null unless the selected actor is on team 0. When null comes back, the
                // method stops here, with no routine queued and no event raised.
                m_CurrentSelectedActor = GetCurrentlySelectedCombatActorBhv();
                if (m_CurrentSelectedActor == null)
                {
                    return;
                }
                // Actors whose data class disallows the token view produce no zoom routine or
                // event.
                if (!m_CurrentSelectedActor.ActorInstance.ActorDataClass.m_TokenViewValid)
                {
                    return;
                }

                // Cache all actors
                UpdateActorsCache();

                // Update current actor index
                m_currentSelectedActorIndex = m_actorsCache.IndexOf(m_CurrentSelectedActor);

                // Create presentation routine for camera zoom
                var presentationRoutine = new CombatPresentationRoutine(
                    RunCameraRoutine(m_CurrentSelectedActor, m_actorsCache, false),
                    "Academic View",
                    gameObject
                    );

                // Add presentation routine for camera zoom
                m_combatPresentationBhv.AddRoutine(presentationRoutine);

                // Send an event that token view has been displayed
                EventAcademicView.Trigger(true);
            }
            else
            {
                // Clearing the field is what ends the view. The running RunCameraRoutine sees the
                // change on its next frame, deactivates its vcam and blends out.
                m_CurrentSelectedActor = null;

                // Send an event that token view has been hidden
                EventAcademicView.Trigger(false);
            }
        }

        /// <summary>
        /// Refreshes the sorted cache, then walks from the requested index to the first entry that
        /// is non-null and allows the token view. It then makes that actor current and queues a
        /// camera routine with transitionToActor true, which skips the enter timeline.
        /// </summary>
        void SwitchToActorAtIndex(int index)
        {
            // Cache all actors
            UpdateActorsCache();

            // Determine if we're wrapping around, so we can correctly traverse
            bool isGoingLeft = index > m_currentSelectedActorIndex;

            // Wrap the index
            int newActorIndex = m_actorsCache.Count;
            // The cache count is the bound for MathUtils.WrapInt, which maps the requested index
            // into the cache.
            int wrappedActorIndex = MathUtils.WrapInt(index, newActorIndex);

            // Traverse actors until we find one that is valid for academic view or we end up back where we started
            while (m_actorsCache[wrappedActorIndex] == null
                   || !m_actorsCache[wrappedActorIndex].ActorInstance.ActorDataClass.m_TokenViewValid)
            {
                // Increment or decrement depending on which way we're traversing
                wrappedActorIndex = isGoingLeft ? ++wrappedActorIndex : --wrappedActorIndex;

                // Break if we got back to the start
                if (wrappedActorIndex == index)
                {
                    // Reaching the requested index again means no other entry qualified, so the
                    // selection and camera stay as they are.
                    return;
                }

                // Wrap the index
                wrappedActorIndex = MathUtils.WrapInt(wrappedActorIndex, newActorIndex);
            }

            // Play selection hover sound if we're actually changing actors
            if (wrappedActorIndex != m_currentSelectedActorIndex)
            {
                // The hover sound plays only when the scan lands on a different entry from the
                // current one.
                AudioMgr.Instance.Play(AudioPathsBhv.InnBiomeHoverRight, 8);
            }

            // Update new selected actor and index
            m_CurrentSelectedActor = m_actorsCache[wrappedActorIndex];
            // The field is changed before the new routine is queued. The previous routine then
            // sees a different non-null actor, breaks out with actorSwitched set and leaves the UI
            // open for the new one.
            m_currentSelectedActorIndex = wrappedActorIndex;

            // Create presentation routine for camera zoom
            var presentationRoutine = new CombatPresentationRoutine(
                RunCameraRoutine(m_CurrentSelectedActor, m_actorsCache, true),
                "Academic View",
                gameObject
                );

            // Add presentation routine for camera zoom
            m_combatPresentationBhv.AddRoutine(presentationRoutine);
        }

        /// <summary>
        /// The comparer gives the visual left-to-right order, so next and previous match what is on
        /// screen. AllActors is copied into the reused list, replacing its contents.
        /// </summary>
        void UpdateActorsCache()
        {
            // Cache a list of all live combat actors and sort them to match visual ordering in combat
            m_actorsCache.Clear();
            m_actorsCache.AddRange(m_combatPresentationBhv.AllActors);
            m_actorsCache.Sort(CombatActorBhv.CombatActorLeftToRightSortComparison);
        }

        /// <summary>
        /// Returns null unless there is a selected actor on team 0. When that holds, a valid
        /// hovered actor guid wins; otherwise the selected actor's own guid is resolved. Both paths
        /// go through QueryGetCombatActorBhv, whose result may itself be null.
        /// </summary>
        private CombatActorBhv GetCurrentlySelectedCombatActorBhv()
        {
            CombatActorBhv combatActorBhv = null;

            QuerySelectedActor querySelectedActor = QuerySelectedActor.Trigger();

            // If there is no selected actor, or the selected actor is not in the player team, early-out
            if (querySelectedActor.SelectedActor == null
                || querySelectedActor.SelectedActor.TeamIndex != 0)
            {
                return combatActorBhv;
            }

            QueryHoveredActor queryHoveredActor = QueryHoveredActor.Trigger();

            // If there is a hovered actor from the player party, we'll display that one
            if (queryHoveredActor.m_actorGuid.IsValid())
            {
                QueryGetCombatActorBhv queryGetCombatActorBhv = QueryGetCombatActorBhv.Trigger(queryHoveredActor.m_actorGuid);
                combatActorBhv = queryGetCombatActorBhv.CombatActorBhv;
            }
            // If there's no hovered actor as a fallback. We'll display that one.
            else if (querySelectedActor.SelectedActor != null)
            {
                QueryGetCombatActorBhv queryGetCombatActorBhv = QueryGetCombatActorBhv.Trigger(querySelectedActor.SelectedActor.ActorGuid);
                combatActorBhv = queryGetCombatActorBhv.CombatActorBhv;
            }
            return combatActorBhv;
        }

        /// <summary>
        /// Input listeners exist only while presentation is IDLE. They are added on entering IDLE
        /// and removed on leaving it. A move between two non-idle states neither adds nor removes
        /// them, but still clears the selection.
        /// </summary>
        void HandleEventBattleStateChanged(EventCombatPresentationStateChanged evt)
        {
            if (evt.m_ToState == CombatPresentationState.IDLE)
            {
                InputSystemBhv.AddListener(INPUT_ACTION_ID_HOLD, HandleInputTokenView);
                InputSystemBhv.AddListener(INPUT_ACTION_ID_TOGGLE, HandleInputTokenView);
                InputSystemBhv.AddListener(INPUT_ACTION_NEXT_ACTOR, HandleInputNextActor);
                InputSystemBhv.AddListener(INPUT_ACTION_PREV_ACTOR, HandleInputPrevActor);
                InputSystemBhv.AddListener("Submit", HandleOpenCharactherSheetOnActiveAcademicViewActor);
                InputSystemBhv.AddListener("MoreInfo", HandleToggleMoreInfoInput);
            }
            else if (evt.m_FromState == CombatPresentationState.IDLE)
            {
                InputSystemBhv.RemoveListener(INPUT_ACTION_ID_HOLD, HandleInputTokenView);
                InputSystemBhv.RemoveListener(INPUT_ACTION_ID_TOGGLE, HandleInputTokenView);
                InputSystemBhv.RemoveListener(INPUT_ACTION_NEXT_ACTOR, HandleInputNextActor);
                InputSystemBhv.RemoveListener(INPUT_ACTION_PREV_ACTOR, HandleInputPrevActor);
                InputSystemBhv.RemoveListener("Submit", HandleOpenCharactherSheetOnActiveAcademicViewActor);
                InputSystemBhv.RemoveListener("MoreInfo", HandleToggleMoreInfoInput);
            }

            // In all cases, if we're changing states, make sure we clear out our selected actor
            if (evt.m_ToState != CombatPresentationState.IDLE)
            {
                // Clearing the actor here lets any running camera routine blend out as
                // presentation leaves IDLE.
                m_CurrentSelectedActor = null;
            }
        }

        /// <summary>
        /// Acts only on a performed press while the view is active and the blessing token is shown,
        /// so it does nothing for actors without a boss modifier.
        /// </summary>
        void HandleToggleMoreInfoInput(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed && IsActive && m_blessingTokenGO.activeSelf)
            {
                m_moreInfoToggled = !m_moreInfoToggled;

                if (m_moreInfoToggled)
                {
                    // Fixes "sticky" tooltip situations
                    m_gamepadOrdainmentTooltip.UpdateDisplayPosition();
                }
                m_gamepadOrdainmentTooltip.IsVisible = m_moreInfoToggled;
            }
        }

        /// <summary>
        /// Opens the skills tab only for actors in the campaign roster's party. IsActive is checked
        /// first, so m_CurrentSelectedActor is non-null before GetActorGuid is called on it.
        /// </summary>
        void HandleOpenCharactherSheetOnActiveAcademicViewActor(string actionname, InputActionDelegateValues values)
        {
            if (IsActive && !CommonUiBhv.Instance.IsCharacterSheetOpen && CampaignBhv.Instance.Roster.GetIsActorInParty(m_CurrentSelectedActor.GetActorGuid()))
            {
                if (values.m_performed)
                {
                    CommonUiBhv.Instance.ShowCharacterSheet(CharacterSheetUiBhv.Tab.Skills, m_CurrentSelectedActor.GetActorGuid(), false);
                }
            }
        }

        /// <summary>
        /// Counts the focus-return grace period. The test is strictly greater, so with the default
        /// 0.5 s at a steady 60 fps the flag clears after about 31 frames.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (m_recentlyReturnedToScreen)
            {
                m_accumulatedScreenReturnTime += Time.deltaTime;

                if (m_accumulatedScreenReturnTime > m_returnToScreenDelayTime)
                {
                    m_accumulatedScreenReturnTime = 0.0f;
                    m_recentlyReturnedToScreen = false;
                }
            }
        }

        /// <summary>
        /// Steps right through the sorted cache. It needs an active view and a closed character
        /// sheet, and acts only on a performed press.
        /// </summary>
        void HandleInputNextActor(string actionname, InputActionDelegateValues values)
        {
            if (IsActive && !CommonUiBhv.Instance.IsCharacterSheetOpen)
            {
                if (values.m_performed)
                {
                    SwitchToActorAtIndex(m_currentSelectedActorIndex + 1);
                }
            }
        }

        /// <summary>
        /// Mirror of HandleInputNextActor, stepping one entry lower in the sorted cache.
        /// </summary>
        void HandleInputPrevActor(string actionname, InputActionDelegateValues values)
        {
            if (IsActive && !CommonUiBhv.Instance.IsCharacterSheetOpen)
            {
                if (values.m_performed)
                {
                    SwitchToActorAtIndex(m_currentSelectedActorIndex - 1);
                }
            }
        }

        /// <summary>
        /// Sets up the layers, sorting, vcam, UI and material targets, then loops once per frame
        /// until the vcam stops being live or another actor takes over. The setup is then undone in
        /// reverse. With transitionToActor true, the panel skips its enter timeline and the zoom
        /// weight jumps to full while blending in.
        /// </summary>
        IEnumerator RunCameraRoutine(CombatActorBhv selectedActor, List<CombatActorBhv> otherActors, bool transitionToActor)
        {
            // Get visible actor of selected actors
            CombatActorBhv visibleActor = selectedActor.CachedActorBhv.IsProxy ? selectedActor.CachedActorBhv.ProxyTarget.GetComponent<CombatActorBhv>() : selectedActor;

            // Set all active layers to transitioning for the selected character
            visibleActor.SetForegroundCharacterLayer(true);

            // Override Depth Sorting
            visibleActor.DepthSorter.SetOverride(DepthSorterBhv.SortingGroupType.CharacterZoom, visibleActor, 15);

            // Create vcam to easily move to this enemy from the last focus position
            CinemachineVirtualCamera vcam = selectedActor.GetZoomCamera();

            // Move to proper position in cam brain
            vcam.gameObject.SetActive(true);
            // The matching false event is raised only in the branch where the vcam stops being
            // live, not when the loop breaks for an actor switch.
            EventActorZoomIn.Trigger(visibleActor, true, CombatActorBhv.ZoomInType.None);

            // Register the actors with the property blocker
            m_blendedMaterialPropertiesBhv.ClearTargets();
            // Clearing first drops targets left over from an earlier routine before this actor and
            // its neighbours are added.
            m_blendedMaterialPropertiesBhv.AddTarget(visibleActor.CachedActorBhv);

            // Enable UI
            m_UIRoot.SetActive(true);

            // Update last selected object
            m_lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;

            uint actorGuid = selectedActor.GetActorGuid();

            Populate(actorGuid, transitionToActor);

            // Get cinemachine brain reference to detect character movement
            CinemachineBrain cinemachineBrain = Camera.main.GetComponent<CinemachineBrain>();

            // Add selected character to the property blocker
            m_SelectedCharacterSettings?.AddTarget(visibleActor.CachedActorBhv, m_MaterialPropertyPriority, gameObject, m_CharacterZoomBlend.value);

            // Add other enemies in the battle to the property blocker
            foreach (CombatActorBhv otherActor in otherActors)
            {
                // Every actor except the selected one is added to the animated properties. The
                // other-character settings also skip the visible actor and any actor whose proxy
                // target is the visible actor, so a proxy pair is not treated as a bystander.
                if (otherActor.GetActorGuid() != selectedActor.GetActorGuid())
                {
                    // Always add the combat actor bhv to the animated properties bhv
                    m_blendedMaterialPropertiesBhv.AddTarget(otherActor.CachedActorBhv);

                    // Handle the other character settings
                    if (otherActor != null && visibleActor != otherActor && otherActor.CachedActorBhv.ProxyTarget != visibleActor.CachedActorBhv)
                    {
                        m_OtherCharacterSettings?.AddTarget(otherActor.CachedActorBhv, m_MaterialPropertyPriority, gameObject, m_CharacterZoomBlend.value);
                    }
                }
            }

            // set up foreground prop settings
            GameObject foregroundPropGO = GameObject.FindGameObjectWithTag("ForegroundProp");
            MaterialPropertyBhv foregroundPropMaterialProperties = null;
            if (foregroundPropGO != null)
            {
                foregroundPropMaterialProperties = foregroundPropGO.AddOrGetComponent<MaterialPropertyBhv>();
                m_ForegroundPropSettings?.AddTarget(foregroundPropMaterialProperties, 100, this, m_CharacterZoomBlend.value);
            }

            // Get the camera data on the character camera
            UniversalAdditionalCameraData foregroundCameraData = m_ForegroundCamera.GetUniversalAdditionalCameraData();

            // Activate vcam and wait for CinemachineBrain to turn to it
            bool cameraIsActive = true;
            // Records whether the loop ended by handing over to another actor. The final cleanup
            // then leaves the UI shown.
            bool actorSwitched = false;
            while (cameraIsActive)
            {
                // Wait until next frame
                yield return null;

                // If the selected actor has changed, deactivate the vcam and break out of this routine
                if (m_CurrentSelectedActor != selectedActor)
                {
                    // Deactivate the cinemachine vcam, this will cause it to be removed from the cinemachine brain
                    vcam.gameObject.SetActive(false);

                    // If there is still an actor selected, don't blend out
                    if (m_CurrentSelectedActor != null)
                    {
                        actorSwitched = true;
                        break;
                    }
                }

                // Calculate blend from vcam to last focus position
                float blend = 0.0f;
                // Example: while blending into this vcam with weight 0.3, blend is 0.3 (or 1 when
                // transitioning between actors). While blending out of it with weight 0.3, blend
                // is 0.7 and the fade-out animations start once.
                if (cinemachineBrain.IsLive(vcam))
                {
                    if (cinemachineBrain.IsBlending)
                    {
                        // if this vcam blends to the character zoom, always display this object at full strength
                        if (cinemachineBrain.ActiveBlend.CamB == vcam)
                        {
                            blend = transitionToActor ? 1f : cinemachineBrain.ActiveBlend.BlendWeight;
                        }
                        else if (cinemachineBrain.ActiveBlend.CamA == vcam)
                        {
                            // if the blend is starting, then we should play the fade out anims
                            if (!m_BlendingOut)
                            {
                                ReselectLastSelectedObject();
                                PlayBlendOutAnims();
                            }

                            // Vcam is blending out
                            blend = 1.0f - cinemachineBrain.ActiveBlend.BlendWeight;
                        }
                        else
                        {
                            // if we need to do a cut to the next actor, we'll want to end the hiding animations
                            if (!m_BlendingOut)
                            {
                                ForceBlendOutAnimsToEnd();
                            }

                            // the vcam is not blending in, so set the blend to 0
                            blend = 0.0f;
                        }
                    }
                    else
                    {
                        // Vcam isn't blending, so it must be fully live
                        blend = 1.0f;
                    }
                }
                else
                {
                    // Vcam has stopped being live, so deactivate it and indicate we should stop this the loop
                    EventActorZoomIn.Trigger(visibleActor, false, CombatActorBhv.ZoomInType.None);
                    // Ending the loop here leads to the cleanup below. This is the only exit apart
                    // from the break for an actor switch.
                    cameraIsActive = false;

                    // Always blend out if the camera is no longer live
                    blend = 0.0f;
                }

                if (m_CurrentSelectedActor != null)
                {
                    // Example: with the weight already at 1.0 and an actor still selected, a
                    // computed 0.3 stays 1.0. Once the selection is cleared, blend follows the
                    // brain down to 0.
                    blend = Mathf.Max(blend, m_CharacterZoomBlend.value);
                }

                // Apply blend value from vcam to last focus position
                m_CharacterZoomBlend.value = blend;

                // Update MaterialPropertyBhv for each targeted component with the same value
                m_SelectedCharacterSettings?.SetWeight(blend, visibleActor.CachedActorBhv, gameObject);

                // Update properties for the foreground prop
                if (foregroundPropMaterialProperties)
                {
                    m_ForegroundPropSettings?.SetWeight(blend, foregroundPropMaterialProperties, this);
                }

                // Update each combat actor as well
                foreach (CombatActorBhv otherActor in otherActors)
                {
                    // The other-character weight is applied to every non-selected actor. A target
                    // the settings object skipped at registration is passed here as well.
                    if (otherActor.GetActorGuid() != selectedActor.GetActorGuid())
                    {
                        m_OtherCharacterSettings?.SetWeight(blend, otherActor.CachedActorBhv, gameObject);
                    }
                }
            }

            // Remove selected and other characters from the character zoom property blocker
            m_SelectedCharacterSettings?.RemoveTarget(visibleActor.CachedActorBhv, gameObject);
            foreach (CombatActorBhv otherActor in otherActors)
            {
                if (otherActor.GetActorGuid() != selectedActor.GetActorGuid())
                {
                    m_OtherCharacterSettings?.RemoveTarget(otherActor.CachedActorBhv, gameObject);
                }
            }

            // remove the foreground prop from the character zoom blocker
            if (foregroundPropMaterialProperties != null)
            {
                m_ForegroundPropSettings?.RemoveTarget(foregroundPropMaterialProperties, this);
            }

            // Remove the depth sorting override
            visibleActor.DepthSorter.RemoveOverride(DepthSorterBhv.SortingGroupType.CharacterZoom, visibleActor);

            // Refresh sorting
            QuerySelectedActor querySelectedActor = QuerySelectedActor.Trigger();
            // Sorting is refreshed according to whether the visible actor is still the query's
            // selected actor, now that the CharacterZoom override is gone.
            visibleActor.RefreshSorting(querySelectedActor.SelectedActor == visibleActor.ActorInstance);

            // Set all active layers to combat for the selected character
            visibleActor.SetForegroundCharacterLayer(false);

            // Clear animated property targets
            m_blendedMaterialPropertiesBhv.ClearTargets();

            // May already have run when the blend-out began. It clears the stored object each
            // time, so the selection is restored at most once.
            ReselectLastSelectedObject();

            // Hide UI
            if (!actorSwitched)
            {
                // After an actor switch, the UI and m_BlendingOut are left as they are for the
                // routine handling the new actor.
                m_UIRoot.SetActive(false);
                m_BlendingOut = false;
            }
        }

        /// <summary>
        /// Restores the stored selection only when a controller is the active input device. The
        /// reference is dropped either way.
        /// </summary>
        private void ReselectLastSelectedObject()
        {
            if (m_lastSelectedGameObject != null
                && InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                EventSystem.current.SetSelectedGameObject(m_lastSelectedGameObject);
            }
            m_lastSelectedGameObject = null;
        }

        /// <summary>
        /// Rebuilds the whole panel for the actor with this guid, which must exist in the
        /// ActorInstance library. Pooled widgets are cleared first. The team 0 test picks the user
        /// or enemy layout and skill list, then tokens, DOTs, buffs, Deaths Door and blessing
        /// entries go into that layout's status container. Finally the layout is rebuilt, scrolled
        /// to the top, and the actor and boss resource references are released.
        /// </summary>
        public void Populate(uint actorGuid, bool transitionToActor)
        {
            ClearTokens();
            ClearSkills();

            // Get current boss ID if needed.
            string bossResourceId = null;
            if (RunBhv.HasInstance())
            {
                RunManager runManager = RunBhv.Instance.RunManager;
                if (runManager != null)
                {
                    BossDefinition bossInstance = runManager.Boss;
                    if (bossInstance != null)
                    {
                        bossResourceId = bossInstance.m_Id;
                    }
                }
            }

            // Get actor resource
            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(actorGuid);
            // Fetched with this component as holder. The reference is released by
            // CleanAssetReference at the end of the method.
            ResourceActor actorResource = ResourceDatabaseActors.Instance.GetResource(actorInstance.ActorDataId, true, this);

            // Set data context values
            if (actorResource != null)
            {
                // A custom actor name wins; an empty one falls back to the localized actor data
                // id.
                m_DataContextBhv.SetStringValue("actor_name", !string.IsNullOrEmpty(actorInstance.ActorName) ? actorInstance.ActorName : Localization.Instance.GetString(actorInstance.ActorDataId));
                m_DataContextBhv.SetSpriteValue("actor_portrait", actorResource.m_CharSheetPortrait);
            }
            else
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Missing {nameof(actorResource)} {actorGuid}.", gameObject);

                // A missing resource still gets a placeholder name and an empty portrait, so stale
                // values from the previous actor do not remain.
                m_DataContextBhv.SetStringValue("actor_name", "MISSING RESOURCE!");
                m_DataContextBhv.SetSpriteValue("actor_portrait", null);
            }

            // Set enemy name material
            if (actorResource != null && actorResource.m_CombatEnemyFontMaterialOverride != null)
            {
                m_enemyNameText.fontSharedMaterial = actorResource.m_CombatEnemyFontMaterialOverride;
            }
            else
            {
                // Resets to the default material so an override from a previous actor does not
                // carry over.
                m_enemyNameText.fontSharedMaterial = m_defaultEnemyNameMaterial;
            }

            // Spawn VFX Effect
            if (m_spawnedEnemyNameVfx != null)
            {
                // Only one name VFX instance exists at a time; the previous actor's instance is
                // destroyed before a new one may be spawned.
                Destroy(m_spawnedEnemyNameVfx);
                m_spawnedEnemyNameVfx = null;
            }
            if (actorResource != null && actorResource.m_TokenViewEnemyNameVfxSpawn != null)
            {
                m_spawnedEnemyNameVfx = Instantiate(actorResource.m_TokenViewEnemyNameVfxSpawn, m_enemyNameVfxContainer);
            }

            m_moreInfoToggled = false;
            m_gamepadOrdainmentTooltip.IsVisible = false;

            // Determine if user or enemy, cache the value
            m_IsUserActor = actorInstance.TeamIndex == 0;

            // Play fade in anims for user
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_userDirector, m_userFadeInTimeline);
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_enemyDirector, m_enemyFadeInTimeline);

            Transform container;
            // Copied into a new list because the enemy branch inserts round skills into it.
            // Example: turn [T1,T2], start [S1], end [E1,E2] gives [S1,T1,T2], then
            // [E1,E2,S1,T1,T2].
            List<string> skillIds = new List<string>(actorInstance.GetEquippedCombatSkillIds(SkillType.TURN, includeAlwaysEquippedSkills: false));
            m_userDirector.Stop();
            m_enemyDirector.Stop();
            int health = (int)actorInstance.DisplayedHp;
            int maxHealth = (int)actorInstance.DisplayedHpMax;
            
            m_DataContextBhv.SetStringValue("health_label", string.Format(Localization.Instance.GetString("enemy_stats_hp"), health, maxHealth));
            // Example: 7 displayed HP of 20 gives 0.35 on whichever health bar the branch below
            // fills.
            float normalizedHealth = (float)health / maxHealth;
            if (m_IsUserActor)
            {
                m_userHealthBar.value = normalizedHealth;

                // The Deaths Door resistance tooltip and the disease resistance entry are shown
                // for team 0 actors only; the enemy branch hides them.
                m_resDeathsDoorTooltip.gameObject.SetActive(true);
                m_diseaseResistGO.SetActive(true);

                m_enemyContainer.SetActive(false);
                m_userContainer.SetActive(true);
                m_resistancesGO.transform.localPosition = m_userResistancePosition.transform.localPosition;

                foreach (GameObject heroButtonPrompts in m_heroButtonPrompts)
                {
                    heroButtonPrompts.SetActive(actorInstance.ActorDataClass.IsPopulateInRoster);
                }

                m_buttonPromptObj.transform.localPosition = m_userResistancePromptPosition;
                // Prompts align to the right edge with left-aligned text for users. The enemy
                // branch mirrors both.
                m_buttonPromptObj.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
                foreach (TextMeshProUGUI textMeshProUGUI in m_buttonPromptObj.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    textMeshProUGUI.alignment = TextAlignmentOptions.Left;
                }

                container = m_userStatusContainer;
                foreach (string skillId in skillIds)
                {
                    ActorDataSkill skillData = Library<string, ActorDataSkill>.Instance.GetLibraryElement(skillId);
                    // Pass, move and item skills, and skills hidden from the token view, are left
                    // out here and in the enemy loop.
                    if (!skillData.IsPassSkill && !skillData.IsMoveSkill && !skillData.IsItemSkill && skillData.m_IsTokenViewVisible)
                    {
                        GameObject go = m_heroSkillsPool.Spawn(m_heroSkillsPool.transform);
                        LootSkillUnlockBhv skill = go.GetComponent<LootSkillUnlockBhv>();
                        skill.Init(skillId, actorResource, actorInstance);
                        m_heroSkillsAdded.Add(skill);
                        go.SetActive(true);
                    }
                }

                // Gives controller users a focused skill to navigate from, once at least one skill
                // widget exists.
                if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER && m_heroSkillsAdded.Count > 0)
                {
                    EventSystem.current.SetSelectedGameObject(m_heroSkillsAdded[0].gameObject);
                }

                m_userDirector.Play();
            }
            else
            {
                IReadOnlyList<string> startSkillIds = actorInstance.GetEquippedCombatSkillIds(SkillType.START_ROUND, false);
                IReadOnlyList<string> endSkillIds = actorInstance.GetEquippedCombatSkillIds(SkillType.END_ROUND, false);

                for (int i = 0; i < startSkillIds.Count; i++)
                {
                    skillIds.Insert(i, startSkillIds[i]);
                }
                for (int i = 0; i < endSkillIds.Count; i++)
                {
                    skillIds.Insert(i, endSkillIds[i]);
                }

                m_enemyHealthBar.value = normalizedHealth;

                m_resDeathsDoorTooltip.gameObject.SetActive(false);
                m_diseaseResistGO.SetActive(false);

                container = m_enemyStatusContainer;
                m_enemyContainer.SetActive(true);
                m_userContainer.SetActive(false);
                m_resistancesGO.transform.localPosition = m_enemyResistancePosition.transform.localPosition;

                foreach (GameObject heroButtonPrompts in m_heroButtonPrompts)
                {
                    heroButtonPrompts.SetActive(false);
                }

                m_buttonPromptObj.transform.localPosition = m_enemyResistancePromptPosition;
                m_buttonPromptObj.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;
                foreach (TextMeshProUGUI textMeshProUGUI in m_buttonPromptObj.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    textMeshProUGUI.alignment = TextAlignmentOptions.Right;
                }

                // Only display Blessing icon in Blessing encounters.
                {
                    // Any actor with a boss modifier counts as blessed. The blessing sprite is set
                    // only when a boss id is known.
                    bool isBlessingEncounter = actorInstance.BossModifier != null;

                    if (isBlessingEncounter && !string.IsNullOrEmpty(bossResourceId))
                    {
                        ResourceBoss bossResource = CombatUiBhv.Instance.BossDatabase.GetResource(bossResourceId);
                        m_DataContextBhv.SetSpriteValue("blessed_icon", bossResource.m_BlessingSprite);
                    }
                    foreach (GameObject blessedEnemyObj in m_enemyBlessingObjs)
                    {
                        blessedEnemyObj.SetActive(isBlessingEncounter);
                    }
                }

                foreach (string skillId in skillIds)
                {
                    ActorDataSkill skillData = Library<string, ActorDataSkill>.Instance.GetLibraryElement(skillId);
                    if (!skillData.IsPassSkill && !skillData.IsMoveSkill && !skillData.IsItemSkill && skillData.m_IsTokenViewVisible)
                    {
                        // Seen by default when no PlayerCollectionMgr exists. Otherwise the skill
                        // counts as seen if its own id or any matching id has been seen. The
                        // editor preference then forces every skill to seen.
                        bool isSkillSeen = true;
                        if (PlayerCollectionMgr.HasInstance())
                        {
                            var collection = PlayerCollectionMgr.Instance.SaveInstance;
                            isSkillSeen = collection.HasSeenSkill(skillId);

                            if (skillData.MatchingSkillIds != null)
                            {
                                foreach (string skillIdMatch in skillData.MatchingSkillIds)
                                {
                                    isSkillSeen |= collection.HasSeenSkill(skillIdMatch);
                                }
                            }
                        }

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TOKEN_VIEW_SHOW_ALL_SKILLS))
                        {
                            isSkillSeen = true;
                        }

                        GameObject go = m_enemySkillsPool.Spawn(m_enemySkillsPool.transform);
                        TokenViewEnemySkillBhv skill = go.GetComponent<TokenViewEnemySkillBhv>();
                        skill.Populate(skillData, isSkillSeen);
                        m_enemySkillsAdded.Add(go);
                        go.SetActive(true);
                    }
                }

                // Rebuilds the layout now so the content size is correct before the scroll is set
                // to 1, which is the top in ScrollRect.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_enemySkillsPool.GetComponent<RectTransform>());
                m_enemySkillsPool.GetComponent<ContentSizeFitter>().SetLayoutVertical();
                m_enemySkillsScroll.verticalNormalizedPosition = 1.0f;

                m_enemyDirector.Play();
            }

            // Common context values

            ActorDataContextUtil.PopulateStatsDataContextFromActor(m_DataContextBhv, actorInstance);
            PopulateResistanceTooltips(actorInstance);

            // Deaths Door
            if (actorInstance.GetIsStatusActive(ActorStatusType.DEATHS_DOOR))
            {
                m_DeathsDoorGO.SetActive(true);
                m_DeathsDoorGO.transform.SetParent(container);

                m_DeathsDoorDescription.SetActive(actorInstance.TeamIndex == 0);

                PlayableDirector dir = m_DeathsDoorGO.GetComponent<PlayableDirector>();
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(dir, m_tokenFadeInAnim);
                dir.Play(m_tokenFadeInAnim);
            }
            else
            {
                m_DeathsDoorGO.SetActive(false);
            }

            // The blessing token is built only for team 1 actors with a boss modifier; every other
            // case hides it.
            if (actorInstance.TeamIndex == 1)
            {
                if (actorInstance.BossModifier != null)
                {
                    ResourceBoss bossResource = CombatUiBhv.Instance.BossDatabase.GetResource(bossResourceId);

                    // Ordainment Token
                    m_blessingTokenGO.SetActive(true);
                    m_blessingTokenGO.transform.SetParent(container);

                    PlayableDirector blessingDirector = m_blessingTokenGO.GetComponent<PlayableDirector>();
                    PlayableDirectorUtil.ResetPlayableDirectorToBeginning(blessingDirector, m_tokenFadeInAnim);
                    blessingDirector.Play(m_tokenFadeInAnim);

                    CharacterStateViewTokenBhv blessingTokenBhv = m_blessingTokenGO.GetComponent<CharacterStateViewTokenBhv>();

                    // The token description puts the localized core name of the run's boss into
                    // the blessing text.
                    blessingTokenBhv.Populate(
                        title: Localization.Instance.GetString("stat_source_type_boss"),
                        desc: string.Format(
                            Localization.Instance.GetString("buff_blessing_description"),
                            Localization.Instance.GetString($"boss_{RunBhv.Instance.RunManager.Boss.m_Id}_core")
                        ),
                        icon: bossResource.m_BlessingSprite_Small
                    );

                    // -- Tooltip --

                    // Ordainment Boss Flavour
                    string ordainmentBossFlavour = Localization.Instance.TryGetString($"blessed_tooltip_{bossResourceId}_flavour", false);

                    // Get ordainment tooltip
                    string ordainmentTooltip = BossDescription.GetBossModifierDescription(actorInstance.BossModifier);

                    // Combine both
                    TextTooltipBhv bhv = m_blessingTokenGO.GetComponentInChildren<TextTooltipBhv>();
                    string ordainmentTooltipString = ordainmentTooltip;
                    if (!string.IsNullOrEmpty(ordainmentBossFlavour))
                    {
                        ordainmentTooltipString = $"{ordainmentBossFlavour}\n{ordainmentTooltip}";
                    }

                    // Populate tooltip text
                    bhv.AddPostStartCallback(() =>
                    {
                        bhv.Populate(ordainmentTooltipString);
                    });
                    m_gamepadOrdainmentTooltip.AddPostStartCallback(() =>
                    {
                        m_gamepadOrdainmentTooltip.Populate(ordainmentTooltipString);
                    });
                }
                else
                {
                    m_blessingTokenGO.SetActive(false);
                }
            }
            else
            {
                m_blessingTokenGO.SetActive(false);
            }

            // Add actors tokens to token view
            TokenContainer tokenContainer = actorInstance.TokenContainer;
            // The instances are copied out so they can be grouped into stacks. A definition
            // without tags, or one marked hidden, gets no widget.
            List<TokenInstance> tokens = new List<TokenInstance>();
            for (int i = 0; i < tokenContainer.GetNumberOfInstances(); i++)
            {
                tokens.Add(tokenContainer.GetInstanceAtIndex(i));
            }

            // Iterate on token stacks instead of individual tokens so that only one copy appears
            // and so that the displayed count is the total stack size across all them.
            foreach(KeyValuePair<TokenInstance, int> tokenStack in TokenIconBhv.ConvertInstancesToStacks(tokens))
            {
                TokenInstance token = tokenStack.Key;
                int stackSize = tokenStack.Value;

                TokenDefinition tokenDefinition = token.Definition;
                if (tokenDefinition.Tags != null && !tokenDefinition.IsHidden)
                {
                    AddToken(container, token, stackSize);
                }
            }

            // Add actors dots to the token view
            DotContainer dotContainer = actorInstance.DotContainer;
            // Groups DOTs by type so each type gets one widget. Example: two bleed instances and
            // one burn instance give two widgets, with the bleed widget describing both instances.
            Dictionary<string, List<DotInstance>> dotTypePairs = new Dictionary<string, List<DotInstance>>();
            for (int i = 0; i < dotContainer.GetNumberOfInstances(); i++)
            {
                DotInstance instance = dotContainer.GetInstanceAtIndex(i);
                string dotType = instance.Definition.m_Type;
                if (dotTypePairs.ContainsKey(dotType))
                {
                    dotTypePairs[dotType].Add(instance);
                }
                else
                {
                    dotTypePairs[dotType] = new List<DotInstance>();
                    dotTypePairs[dotType].Add(instance);
                }
            }

            foreach (KeyValuePair<string, List<DotInstance>> dotKVP in dotTypePairs)
            {
                string dotType = dotKVP.Key;
                List<DotInstance> dotList = dotKVP.Value;

                AddDot(container, dotType, dotList);
            }

            // check buffs and debuffs
            var buffContainer = actorInstance.ReadOnlyBuffContainer;
            IReadOnlyList<BuffInstance> instances = buffContainer.GetInstances();
            List<BuffInstance> buffInstances = null;
            List<BuffInstance> debuffInstances = null;
            foreach (BuffInstance instance in instances)
            {
                var def = instance.Definition;
                if (def != null && def.Tags != null && def.Tags.Count > 0)
                {
                    // A definition tagged debuff goes to debuffs even if it is also tagged buff,
                    // and one with neither tag is skipped. Each non-empty list becomes a single
                    // combined widget.
                    if (ListUtils.Contains(instance.Definition.Tags, "debuff"))
                    {
                        debuffInstances ??= new List<BuffInstance>();
                        debuffInstances.Add(instance);
                    }
                    else if (ListUtils.Contains(instance.Definition.Tags, "buff"))
                    {
                        buffInstances ??= new List<BuffInstance>();
                        buffInstances.Add(instance);
                    }
                }
            }

            if (buffInstances != null && buffInstances.Count > 0)
            {
                AddBuffs(container, buffInstances);
            }

            if (debuffInstances != null && debuffInstances.Count > 0)
            {
                AddDebuffs(container, debuffInstances);
            }

            // Fade-in covers every pooled widget added above. The Deaths Door and blessing tokens
            // started their own fade-in earlier.
            foreach(CharacterStateViewTokenBhv tokenBhv in m_tokensAdded)
            {
                PlayableDirector tokenDir = tokenBhv.GetComponent<PlayableDirector>();

                tokenDir.Play(m_tokenFadeInAnim);
            }

            // When switching between actors the panel is already on screen, so the enter timeline
            // is skipped.
            if (!transitionToActor)
            {
                m_uiDirector.Play(m_uiEnterTimeline);
            }

            // Resize container
            LayoutRebuilder.ForceRebuildLayoutImmediate(container.GetComponent<RectTransform>());
            container.GetComponent<ContentSizeFitter>().SetLayoutVertical();

            // Jump to that status
            container.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1.0f;

            // Clean up asset references to let these resources go out of memory if no field references them
            ResourceDatabaseActors.Instance.CleanAssetReference(actorInstance.ActorDataId, this);
            if (!string.IsNullOrEmpty(bossResourceId))
            {
                CombatUiBhv.Instance.BossDatabase.CleanAssetReference(bossResourceId);
            }
        }

        /// <summary>
        /// Starts the fade-out for the active layout, the Deaths Door token, every pooled widget
        /// and the panel. Setting m_BlendingOut first keeps RunCameraRoutine from starting it again
        /// on later frames.
        /// </summary>
        private void PlayBlendOutAnims()
        {
            m_BlendingOut = true;

            if (m_IsUserActor)
            {
                m_userDirector.Play(m_userFadeOutTimeline);
            }
            else
            {
                m_enemyDirector.Play(m_enemyFadeOutTimeline);
            }

            if (m_DeathsDoorGO.activeSelf)
            {
                PlayableDirector dir = m_DeathsDoorGO.GetComponent<PlayableDirector>();
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(dir, m_tokenFadeOutAnim);
                dir.Play(m_tokenFadeOutAnim);
            }

            foreach(CharacterStateViewTokenBhv tokenBhv in m_tokensAdded)
            {
                PlayableDirector tokenDir = tokenBhv.GetComponent<PlayableDirector>();

                tokenDir.Play(m_tokenFadeOutAnim);
            }

            m_uiDirector.Play(m_uiExitTimeline);

            if (m_DeathsDoorGO.activeSelf)
            {
                m_DeathsDoorGO.GetComponent<PlayableDirector>().Play(m_tokenFadeOutAnim);
            }
        }

        /// <summary>
        /// Used for a camera cut. It jumps every fade-out timeline that PlayBlendOutAnims would
        /// play straight to its end, and sets m_BlendingOut so this happens once.
        /// </summary>
        private void ForceBlendOutAnimsToEnd()
        {
            m_BlendingOut = true;

            if (m_IsUserActor)
            {
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_userDirector, m_userFadeOutTimeline);
            }
            else
            {
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_enemyDirector, m_enemyFadeOutTimeline);
            }

            foreach(CharacterStateViewTokenBhv tokenBhv in m_tokensAdded)
            {
                PlayableDirector tokenDir = tokenBhv.GetComponent<PlayableDirector>();

                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(tokenDir, m_tokenFadeOutAnim);
            }

            if (m_DeathsDoorGO.activeSelf)
            {
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_DeathsDoorGO.GetComponent<PlayableDirector>(), m_tokenFadeOutAnim);
            }

            PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_uiDirector, m_uiExitTimeline);
        }

        /// <summary>
        /// OnRecycle runs on each widget before it returns to the pool. The Deaths Door and
        /// blessing tokens are not pooled and are not touched here.
        /// </summary>
        private void ClearTokens()
        {
            foreach (CharacterStateViewTokenBhv tokenBhv in m_tokensAdded)
            {
                tokenBhv.OnRecycle();
                m_tokenPoolBhv.Recycle(tokenBhv.gameObject);
            }

            m_tokensAdded.Clear();
        }

        /// <summary>
        /// Hero skill widgets and enemy skill objects go back to their own pools, each moved to the
        /// end of its sibling list first.
        /// </summary>
        private void ClearSkills()
        {
            foreach (LootSkillUnlockBhv skillbhv in m_heroSkillsAdded)
            {
                skillbhv.transform.SetAsLastSibling();
                m_heroSkillsPool.Recycle(skillbhv.gameObject);
            }

            m_heroSkillsAdded.Clear();

            foreach (GameObject go in m_enemySkillsAdded)
            {
                go.transform.SetAsLastSibling();
                m_enemySkillsPool.Recycle(go);
            }

            m_enemySkillsAdded.Clear();
        }

        /// <summary>
        /// Spawns one pooled widget per token stack. The title includes the stack count. A token
        /// with no resource gets empty content and a warning but is still tracked for recycling.
        /// </summary>
        void AddToken(Transform container, TokenInstance tokenInstance, int stackSize)
        {
            GameObject tokenGO = m_tokenPoolBhv.Spawn(container);
            tokenGO.SetActive(true);

            TokenDefinition tokenDefinition = tokenInstance.Definition;
            string tokenResourceId = tokenDefinition.m_Id;
            ResourceToken tokenResource = ResourceDatabaseTokens.Instance.GetResource(tokenResourceId, true);

            CharacterStateViewTokenBhv tokenBhv = tokenGO.GetComponent<CharacterStateViewTokenBhv>();
            if (tokenResource != null)
            {
                tokenBhv.Populate(
                    title: TokenDescription.GetUnglyphedNameStringWithCount(tokenDefinition, stackSize),
                    desc: TokenDescription.GetDetailString(tokenInstance),
                    icon: tokenResource.m_TokenSprite
                );
            }
            else
            {
                tokenBhv.Populate(null, null, null);

                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "Invalid Token " + tokenResourceId, tokenGO);
            }

            m_tokensAdded.Add(tokenBhv);
        }

        /// <summary>
        /// One widget per DOT type, with a tooltip built from all instances of that type. Whether
        /// they are combined depends on the inverted TOOLTIP_DOTS_INDIVIDUAL editor preference.
        /// </summary>
        void AddDot(Transform container, string dotType, List<DotInstance> dotInstances)
        {
            GameObject dotGO = m_tokenPoolBhv.Spawn(container);
            dotGO.SetActive(true);

            // DOT = TOKEN
            ResourceDot dotResource = m_dotResourceDatabase.GetResource(dotType);

            CharacterStateViewTokenBhv dotBhv = dotGO.GetComponent<CharacterStateViewTokenBhv>();
            if (dotResource != null)
            {
                dotBhv.Populate(
                    title: DotDescription.GetUnglyphedName(dotType),
                    desc: DotTooltipBhv.MakeTooltipText(dotInstances, !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DOTS_INDIVIDUAL)),
                    icon: dotResource.m_DotSprite
                );
            }
            else
            {
                dotBhv.Populate(null, null, null);

                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "Invalid Token " + dotType, dotGO);
            }

            m_tokensAdded.Add(dotBhv);
        }

        /// <summary>
        /// All buffs share one widget. The selected actor's guid is passed to the tooltip builder,
        /// or 0 when nothing is selected.
        /// </summary>
        void AddBuffs(Transform container, List<BuffInstance> buffInstances)
        {
            GameObject go = m_tokenPoolBhv.Spawn(container);
            go.SetActive(true);

            CharacterStateViewTokenBhv bhv = go.GetComponent<CharacterStateViewTokenBhv>();

            uint guid = 0;
            if (m_CurrentSelectedActor != null)
            {
                guid = m_CurrentSelectedActor.GetActorGuid();
            }

            bhv.Populate(
                title: Localization.Instance.GetString("buffs_label"),
                desc: BuffTooltipBhv.MakeCombinedTooltipText(m_buffProperties, buffInstances, guid),
                icon: m_buffProperties.Icon
            );

            m_tokensAdded.Add(bhv);
        }

        /// <summary>
        /// Same as AddBuffs but uses the debuff label, icon and properties.
        /// </summary>
        void AddDebuffs(Transform container, List<BuffInstance> buffInstances)
        {
            GameObject go = m_tokenPoolBhv.Spawn(container);
            go.SetActive(true);

            CharacterStateViewTokenBhv bhv = go.GetComponent<CharacterStateViewTokenBhv>();

            uint guid = 0;
            if (m_CurrentSelectedActor != null)
            {
                guid = m_CurrentSelectedActor.GetActorGuid();
            }

            bhv.Populate(
                title: Localization.Instance.GetString("debuffs_label"),
                desc: BuffTooltipBhv.MakeCombinedTooltipText(m_debuffProperties, buffInstances, guid),
                icon: m_debuffProperties.Icon
            );

            m_tokensAdded.Add(bhv);
        }

        /// <summary>
        /// For each resistance substat key of the actor, queues a tooltip text of the localized
        /// label plus the stat string. The text is null when the stat string is empty. Keys not in
        /// the switch are ignored, and tooltips whose key is absent are not updated here. For
        /// death, an actor that cannot reach Deaths Door gets an empty string.
        /// </summary>
        void PopulateResistanceTooltips(ActorInstance actor)
        {
            actor.GetUniqueSourceTypes();
            Localization.Instance.GetString("stat_source_type_class");

            string[] resistances = actor.GetSubstatKeys(ActorStatType.RESISTANCE);
            foreach (string subStat in resistances)
            {
                string actorResistanceString = ActorDescription.GetActorStatTypeString(actor, ActorStatType.RESISTANCE, subStat: subStat);
                switch (subStat)
                {
                    case "burn":
                        {
                            string burnResStr = string.IsNullOrEmpty(actorResistanceString) ? null : Localization.Instance.GetString("resistance_burn") + "\n" + actorResistanceString;
                            m_resBurnTooltip.AddPostStartCallback(() =>
                            {
                                m_resBurnTooltip.Populate(burnResStr);
                            });
                            break;
                        }
                    case "bleed":
                        {
                            string bldResStr = string.IsNullOrEmpty(actorResistanceString) ? null : Localization.Instance.GetString("resistance_bleed") + "\n" + actorResistanceString;
                            m_resBleedTooltip.AddPostStartCallback(() =>
                            {
                                m_resBleedTooltip.Populate(bldResStr);
                            });
                            break;
                        }
                    case "blight":
                        {
                            string blightResStr = string.IsNullOrEmpty(actorResistanceString) ? null : Localization.Instance.GetString("resistance_blight") + "\n" + actorResistanceString;
                            m_resBlightTooltip.AddPostStartCallback(() =>
                            {
                                m_resBlightTooltip.Populate(blightResStr);
                            });
                            break;
                        }
                    case "disease":
                        {
                            string diseaseResStr = string.IsNullOrEmpty(actorResistanceString) ? null : Localization.Instance.GetString("resistance_disease") + "\n" + actorResistanceString;
                            m_resDiseaseTooltip.AddPostStartCallback(() =>
                            {
                                m_resDiseaseTooltip.Populate(diseaseResStr);
                            });
                            break;
                        }
                    case "stun":
                        {
                            string stunResStr = string.IsNullOrEmpty(actorResistanceString) ? null : Localization.Instance.GetString("resistance_stun") + "\n" + actorResistanceString;
                            m_resStunTooltip.AddPostStartCallback(() =>
                            {
                                m_resStunTooltip.Populate(stunResStr);
                            });
                            break;
                        }
                    case "move":
                        {
                            string moveResStr = string.IsNullOrEmpty(actorResistanceString) ? null : Localization.Instance.GetString("resistance_move") + "\n" + actorResistanceString;
                            m_resMoveTooltip.AddPostStartCallback(() =>
                            {
                                m_resMoveTooltip.Populate(moveResStr);
                            });
                            break;
                        }
                    case "debuff":
                        {
                            string debuffResStr = string.IsNullOrEmpty(actorResistanceString) ? null : Localization.Instance.GetString("resistance_debuff") + "\n" + actorResistanceString;
                            m_resDebuffTooltip.AddPostStartCallback(() =>
                            {
                                m_resDebuffTooltip.Populate(debuffResStr);
                            });
                            break;
                        }
                    case "death":
                        {
                            if (actor.GetCanHaveDeathsDoor())
                            {
                                string deathResStr = string.IsNullOrEmpty(actorResistanceString) ? null : Localization.Instance.GetString("resistance_deaths_door") + "\n" + actorResistanceString;
                                m_resDeathsDoorTooltip.AddPostStartCallback(() =>
                                {
                                    m_resDeathsDoorTooltip.Populate(deathResStr);
                                });
                            }
                            else
                            {
                                m_resDeathsDoorTooltip.AddPostStartCallback(() =>
                                {
                                    m_resDeathsDoorTooltip.Populate(string.Empty);
                                });
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Queues academic-view narration for the current actor, ending early in hero story combat,
        /// when setup is missing, or when the actor resource disables it. Party members get
        /// hero_health, else hero_stress, else hero. Enemies get monster, and anyone else passes
        /// null tags. For example, a hero at 20% HP against a 0.25 threshold gets hero_health even
        /// if stress is high.
        /// </summary>
        public void HandleZoomInNarrationSignal()
        {
            if (AudioConditionUtils.IsHeroStoryCombat)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, "Ignoring academic view narration in a hero story combat.", gameObject);
                return;
            }

            if (m_CurrentSelectedActor == null)
            {
                Debug.LogError("Missing m_CurrentSelectedActor for academic view narration.", gameObject);
                return;
            }

            if (!CampaignBhv.HasInstance())
            {
                Debug.LogError("No CampaignBhv available for academic view narration.", gameObject);
                return;
            }

            Roster roster = CampaignBhv.Instance.Roster;
            if (roster == null)
            {
                Debug.LogError("Missing Roster for academic view narration.", gameObject);
                return;
            }

            uint selectedActorGuid = m_CurrentSelectedActor.GetActorGuid();
            ActorInstance selectedActorInstance = m_CurrentSelectedActor.ActorInstance;

            // Check if this particular actor should ignore academic view narration.
            var actorResource = ResourceDatabaseActors.Instance.GetResource(selectedActorInstance.ActorDataId, true, this);
            if (actorResource.m_disableAcademicViewNarration)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring academic view narration for \"{selectedActorInstance.ActorDataId}\" because their ResourceActor disables it.", gameObject);
                return;
            }

            // A null list asks the narration manager for its default tags.
            List<string> tags = null; // null to use default
            if (roster.GetIsActorInParty(selectedActorGuid))
            {
                bool isHealthTagValid = (selectedActorInstance.DisplayedHpPercent < m_heroHealthNarrationPercent);

                bool isStressTagValid =
                    selectedActorInstance.StressMax > 0
                    && Mathf.Clamp01(selectedActorInstance.Stress / selectedActorInstance.StressMax) >=
                       m_heroStressNarrationPercent;

                if (isHealthTagValid)
                {
                    tags = new List<string>
                    {
                        "hero_health"
                    };
                }
                else if (isStressTagValid)
                {
                    tags = new List<string>
                    {
                        "hero_stress"
                    };
                }
                else
                {
                    tags = new List<string>
                    {
                        "hero"
                    };
                }
            }
            else if (AudioConditionUtils.IsEnemy(selectedActorGuid))
            {
                tags = new List<string>
                {
                    "monster"
                };
            }

            NarrationMgr.Instance.Queue(NarrationType.COMBAT_ACADEMIC_VIEW, tags);
        }

        /// <summary>
        /// The two listeners are registered only when entering combat, and removed by
        /// OnGameModeExitStart on leaving it.
        /// </summary>
        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.COMBAT)
            {
                return;
            }

            EventManager.AddListener<EventCombatPresentationStateChanged>(HandleEventBattleStateChanged);
            EventManager.AddListener<EventActorTryResetSelection>(HandleEventActorTryResetSelection);
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode != GameModeType.COMBAT)
            {
                return;
            }

            EventManager.RemoveListener<EventCombatPresentationStateChanged>(HandleEventBattleStateChanged);
            EventManager.RemoveListener<EventActorTryResetSelection>(HandleEventActorTryResetSelection);
        }

        /// <summary>
        /// Dropping the stored object means the camera routine will not restore a selection that
        /// another system reset.
        /// </summary>
        private void HandleEventActorTryResetSelection(EventActorTryResetSelection obj)
        {
            m_lastSelectedGameObject = null;
        }

        public void SerializedFieldValidationTest()
        {
        }

        /// <summary>
        /// Clearing the actor ends any running camera routine on its next frame, just as releasing
        /// the hold input does.
        /// </summary>
        public void SetInactive()
        {
            m_CurrentSelectedActor = null;
        }

        /// <summary>
        /// Losing or regaining focus both close the view. Regaining focus also starts the grace
        /// period that blocks performed token-view inputs.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            SetInactive();

            if (hasFocus)
            {
                m_recentlyReturnedToScreen = true;
                m_accumulatedScreenReturnTime = 0.0f;
            }
        }
    }
}
