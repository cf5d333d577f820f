/*
 * Drives one hero's portrait ribbon in the party bar. It binds the ribbon to an actor instance and
 * animates the ribbon's slot position, drag tilt, hover and interaction lift, shake and colours
 * every frame. It turns pointer, submit and cancel input into select, inspect or drag-to-reorder
 * actions, and shares slot positions and input phase with the container. While active it listens
 * for global events filtered by the actor's guid to refresh the status widget, route-preference
 * display and banter. Banter that arrives while the ribbon is hidden, or while a bark is already
 * on screen, is queued and drained from Update. Setters only retarget LerpedValue fields, and
 * UpdatePosition combines their current values into transforms.
 */
using FMODUnity;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Systems.Installers;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.ActOut;
using Assets.Code.ActOut.Events;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio;
using Assets.Code.Audio.Sfx;
using Assets.Code.Bark;
using Assets.Code.Bark.Events;
using Assets.Code.Combat.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Quirk;
using Assets.Code.Source;
using Assets.Code.Tutorial;
using Assets.Code.Tutorial.Events;
using Assets.Code.UI.Tooltips;
using RedExternal;
using UnityEngine.InputSystem;

namespace Assets.Code.UI.Banter
{
    /// <summary>
    /// Besides pointer handling, it answers actor-info queries through IActorInfoUI and drops hover
    /// state when a game mode exits.
    /// </summary>
    public class HeroRibbonBhv : MonoBehaviour,
                                 IPointerEnterHandler,
                                 IPointerExitHandler,
                                 IPointerDownHandler,
                                 IPointerUpHandler,
                                 IGameModeExitStart,
                                 IActorInfoUI
    {
        /// <summary>
        /// Key/value sink for the bound UI. Sprites and colours such as portrait_sprite,
        /// ribbon_colour and coloured_portrait_alpha are pushed here rather than set on components
        /// directly.
        /// </summary>
        [SerializeField]
        private DataContextBhv m_dataContextBhv;
        
        [SerializeField]
        private Image m_portrait;
        
        [SerializeField]
        private TextMeshProUGUI m_name;
        
        /// <summary>
        /// The mask and sheen are both disabled when the current language relies on fallbacks. They
        /// are set in SetActorData and again when fallbacks change.
        /// </summary>
        [SerializeField]
        private Mask m_nameMask;
        
        [SerializeField]
        private GameObject m_nameSheenObj;
        
        /// <summary>
        /// Receives the summed interaction and hover lift as its local y position.
        /// </summary>
        [SerializeField]
        private GameObject m_anchorObj;
        
        /// <summary>
        /// Its local position and rotation carry the shake offsets, added on top of the resting
        /// pose.
        /// </summary>
        [SerializeField]
        private RectTransform m_portraitTransform;
        
        /// <summary>
        /// The hover timeline is rewound to its first frame on enable and played on pointer enter.
        /// </summary>
        [SerializeField]
        private PlayableDirector m_playableDirector;

        [SerializeField]
        private HeroRibbonAnimationData m_heroRibbonAnimationData;

        /// <summary>
        /// When set, this is the anchor returned to actor-transform queries so pop text and barks
        /// appear above the ribbon.
        /// </summary>
        [SerializeField]
        private RectTransform m_PopTextPosition;

        /// <summary>
        /// Shown while the actor still has unviewed character sheet notifications.
        /// </summary>
        [SerializeField]
        private GameObject m_notificationIcon;

        /// <summary>
        /// The hover lift height and the time for a full rise or fall. A partial move takes a
        /// proportional share of the time.
        /// </summary>
        [SerializeField]
        private float m_hoverMaxOffset = 20.0f;

        [SerializeField]
        private float m_hoverOffsetTime = 0.5f;

        /// <summary>
        /// Time and shake count are read only in Awake when the shakers are built. Magnitudes are
        /// read each time a shake starts.
        /// </summary>
        [SerializeField]
        private float m_shakeTime = 0.5f;

        [SerializeField]
        private int m_numberOfShakes = 5;

        [SerializeField]
        private float m_shakeMagnitude = 25.0f;

        [SerializeField]
        private float m_shakeRotMagnitude = 45.0f;

        /// <summary>
        /// A release after a hold shorter than this counts as a click (select or inspect) in
        /// OnPointerUp.
        /// </summary>
        [SerializeField]
        private float m_minHoldTimeForDrag = 0.25f;

        [SerializeField]
        private QuirkTooltipBhv m_diseaseTooltip;
        
        [SerializeField]
        private ActorStatusUiBhv m_actorStatus;

        /// <summary>
        /// Owns the slot positions, the currently dragged ribbon and the gamepad input phase that
        /// this ribbon reads and updates.
        /// </summary>
        [SerializeField]
        private HeroRibbonContainerBhv m_heroRibbonContainerBhv;

        [SerializeField]
        private AffinityChangeUIBhv m_AffinityChangeUi;

        /// <summary>
        /// Deactivate and FinalizeRouteChoicePreference read the CanvasGroup alpha on this
        /// director's object to tell whether the preference is showing, so that object needs a
        /// CanvasGroup.
        /// </summary>
        [Header("Route Preference")]
        [SerializeField]
        private PlayableDirector m_routePreferenceDirector;

        [SerializeField]
        private PlayableDirector m_routePreferenceGlowDirector;

        [SerializeField]
        private PlayableAsset m_routePreferenceShowAsset;

        [SerializeField]
        private PlayableAsset m_routePreferenceHideAsset;

        /// <summary>
        /// Lift applied while the hero is interacting, retargeted by SetInteracting.
        /// </summary>
        private LerpedValue<float> m_yOffset = new LerpedValue<float>(0.0f);
        /// <summary>
        /// Hover lift, retargeted by SetHover and ResetHover and by the end of a reorder.
        /// </summary>
        private LerpedValue<float> m_hoverOffset = new LerpedValue<float>(0.0f);
        /// <summary>
        /// Target slot position. It glides on Reset(target) and snaps when start and end are equal.
        /// </summary>
        private LerpedValue<Vector3> m_restingPos = new LerpedValue<Vector3>(Vector3.zero);
        private LerpedValue<Color> m_ribbonColor = new LerpedValue<Color>(Color.black);
        /// <summary>
        /// Tilt of the ribbon while it is dragged, retargeted every frame by UpdatePosition.
        /// </summary>
        private LerpedValue<float> m_angle = new LerpedValue<float>(0.0f, 0.0f, 0.25f);
        /// <summary>
        /// Colour of the coloured portrait overlay. Ramping it to white shows the overlay and
        /// ramping it to clear hides it, each over 0.25 s.
        /// </summary>
        private LerpedValue<Color> m_colouredPortraitValue = new LerpedValue<Color>(Color.clear, Color.clear, 0.25f);

        private ActorInstance m_actor;
        private ResourceActor m_actorResource;
        /// <summary>
        /// -1 means no slot yet, so the first SetSlot call always applies.
        /// </summary>
        private int m_slot = -1;
        /// <summary>
        /// Blocks a hold from turning into a reorder. IsLocked also reports interacting ribbons as
        /// locked.
        /// </summary>
        private bool m_locked;
        private bool m_interacting;
        private PositionShaker m_shaker;
        private RotationShaker m_rotationShaker;
        /// <summary>
        /// Rest position and portrait rotation captured in Awake and replaced by
        /// ResetRibbonPositions. The rotation is the base the rotation shake adds to.
        /// </summary>
        private Vector3 m_startingPos;
        private Vector3 m_startingRot;
        /// <summary>
        /// Banter waiting for GetIsBanterValid. UpdateBanter drains at most one item from each list
        /// per frame.
        /// </summary>
        private List<AffinityTickTriggerInstance> m_queuedTickTriggers = new List<AffinityTickTriggerInstance>();
        private List<ActOutQueueElement> m_queuedActOuts = new List<ActOutQueueElement>();
        private bool m_hovering;
        /// <summary>
        /// True while this ribbon is being dragged to a new slot. It is set by a long hold and
        /// cleared by a pointer release.
        /// </summary>
        private bool m_reordering;
        private bool m_leftBtnDown;
        private float m_holdTime;
        /// <summary>
        /// Marks a hold started by submit rather than a mouse. Its negation is passed to the
        /// container's drag handler.
        /// </summary>
        private bool m_gamepadSubmit;
        /// <summary>
        /// Set when a submit ends a reorder, so the submit-cancel that follows is ignored instead
        /// of being treated as an inspect.
        /// </summary>
        private bool m_reorderSubmit;

        /// <summary>
        /// Rate-limits the click sound so rapid presses don't stack.
        /// </summary>
        private AudioSpamDelayInstance m_pointerDownSpamDelayInst;

        /// <summary>
        /// The parameter to send to the animator as a float to express how far toward 'critical hp' the hero is as a
        /// percentage, [0 - Max] where the critical threshold is considered to be 50%
        /// e.g. 0.5f represents critical and so it would be expressed 50
        /// e.g. 2.0f represents 2x critical and so it would be expressed 100
        /// </summary>
        private const string DATA_HP_PCT_KEY = "actor_hp_pct";

        /// <summary>
        /// Rebinds only when the actor changes. Passing the bound actor again does nothing, and
        /// passing null while already empty still runs the deactivate path. Each branch opens its
        /// own profiler sample, and the single EndSample closes whichever was opened. The affinity
        /// UI is notified for both binding and clearing.
        /// </summary>
        public void SetActorData(ActorInstance actor, int slotIndex)
        {
            if (m_actor == null || m_actor != actor)
            {
                m_actor = actor;
                if (m_actor != null)
                {
                    ProfilerUtils.BeginSample("SetActorData:Activate");
                    // Portrait sprites come from the top-most parent resource. If no resource is
                    // found, the previous sprites stay in place.
                    m_actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(actor.ActorDataId, true)?.GetTopMostParent();
                    if (m_actorResource != null)
                    {
                        Sprite attitudeIcon = m_actorResource.GetAttitudeIcon(ResourceActor.AttitudeIconType.Normal);
                        m_portrait.sprite = attitudeIcon;
                        m_dataContextBhv.SetSpriteValue("portrait_sprite", attitudeIcon);
                        m_dataContextBhv.SetSpriteValue("portrait_sprite_coloured", m_actorResource.m_ColorPortrait);
                    }

                    bool isFallbackReliant = Singleton<Localization>.Instance.GetLanguage().IsFallbackReliant;
                    m_nameMask.enabled = !isFallbackReliant;
                    m_nameSheenObj.SetActive(!isFallbackReliant);

                    m_name.text = m_actor.ActorName;

                    m_actorStatus.Init(m_actor);
                    m_actorStatus.UpdateValues(false);

                    CheckForDiseases();

                    // Activate comes before UpdatePosition and SetSlot so listeners are registered
                    // and the object is live when the first position and slot are applied.
                    Activate();
                    UpdatePosition();

                    // Clearing the slot forces SetSlot to apply even when slotIndex matches the
                    // previous actor's slot, so the new actor still receives its team position,
                    // rank and stat refresh.
                    m_slot = -1;
                    SetSlot(slotIndex);
                }
                else
                {
                    ProfilerUtils.BeginSample("SetActorData:Deactivate");
                    Deactivate();
                }

                m_AffinityChangeUi.OnActorSet(this, true);

                ProfilerUtils.EndSample();
            }
        }


        /// <summary>
        /// Finds the first quirk tagged "disease" and shows the tooltip for it. Population is
        /// deferred through a post-start callback so it runs after the tooltip has started. With no
        /// quirks, or none tagged, the tooltip is hidden.
        /// </summary>
        private void CheckForDiseases()
        {
            var numberOfInstances = m_actor.QuirkContainer.GetNumberOfInstances();
            bool hasDisease = false;
            for (var i = 0; i < numberOfInstances; i++)
            {
                var quirkInstance = m_actor.QuirkContainer.GetInstanceAtIndex(i);
                var quirkDef = quirkInstance.Definition;
                if (quirkDef.Tags.Contains("disease"))
                {
                    hasDisease = true;
                    m_diseaseTooltip.gameObject.SetActive(true);
                    m_diseaseTooltip.AddPostStartCallback(() =>
                    {
                        m_diseaseTooltip.Populate(quirkDef, m_actor.ActorDataClass, true);
                    });
                    break;
                }
            }

            if (!hasDisease)
            {
                m_diseaseTooltip.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns 0 when no actor is bound. Every guid comparison in the event handlers goes
        /// through this.
        /// </summary>
        public uint GetActorGuid()
        {
            if (m_actor != null)
            {
                return m_actor.m_ActorGuid;
            }

            return 0;
        }

        public uint ActorGuid => GetActorGuid();

        public void SetDOTPanelActive(bool active)
        {
        }

        /// <summary>
        /// Listeners are added only on the inactive-to-active transition, paired with Deactivate,
        /// so repeated calls can't register handlers twice. SetActive runs OnEnable before the
        /// listeners are added.
        /// </summary>
        public void Activate()
        {
            if (gameObject.activeSelf)
            {
                return;
            }

            gameObject.SetActive(true);
            AddEventListeners();
        }

        /// <summary>
        /// Listeners are removed only on the active-to-inactive transition.
        /// </summary>
        public void Deactivate()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            // A visible route preference is forced to the end of its hide timeline, so the ribbon
            // doesn't come back showing a stale preference.
            if (m_routePreferenceDirector.GetComponent<CanvasGroup>().alpha > 0.0f)
            {
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_routePreferenceDirector, m_routePreferenceHideAsset);
            }

            gameObject.SetActive(false);
            RemoveEventListeners();
        }

        /// <summary>
        /// Registers a status refresh to run after DrivingSystemsInstaller, on every enable. It
        /// then rewinds the hover timeline to time 0, evaluates it and stops it, so the ribbon
        /// appears in its resting pose.
        /// </summary>
        private void OnEnable()
        {
            Globals.RegisterPostInstallerCallback<DrivingSystemsInstaller>(() => { m_actorStatus.UpdateValues(false);});

            m_playableDirector.time = 0;
            m_playableDirector.Evaluate();
            m_playableDirector.Stop();
        }

        /// <summary>
        /// The rest position and portrait rotation are captured before any animation moves them,
        /// and both shakers use the inspector time and shake count.
        /// </summary>
        private void Awake()
        {
            m_startingPos = gameObject.GetComponent<RectTransform>().localPosition;
            m_startingRot = m_portraitTransform.eulerAngles;
            m_shaker = new PositionShaker(m_shakeTime, m_numberOfShakes);
            m_rotationShaker = new RotationShaker(m_shakeTime, m_numberOfShakes);

            m_pointerDownSpamDelayInst = new AudioSpamDelayInstance(AudioSpamDelayType.SHORT);
        }

        /// <summary>
        /// Start equals end, so the ribbon sits at its captured position, and the ribbon colour is
        /// set to the default immediately instead of fading in.
        /// </summary>
        private void Start()
        {
            m_restingPos.Reset(m_startingPos, m_startingPos, m_heroRibbonAnimationData.GetSlotMoveTime());
            m_dataContextBhv.SetColorValue("ribbon_colour", m_heroRibbonAnimationData.GetDefaultRibbonColor());
            m_ribbonColor.Reset(m_heroRibbonAnimationData.GetDefaultRibbonColor(), m_heroRibbonAnimationData.GetDefaultRibbonColor(),
                m_heroRibbonAnimationData.GetSelectionAnimTime());
        }

        /// <summary>
        /// Glides from the current lerped position to pos over the slot move time. It records pos
        /// as the new rest position and the current portrait rotation as the new shake base.
        /// </summary>
        public void ResetRibbonPositions(Vector3 pos)
        {
            float moveTime = 0.0f;

            moveTime = m_heroRibbonAnimationData.GetSlotMoveTime();

            m_restingPos.Reset(m_restingPos.GetValue(), pos, moveTime);
            m_startingPos = pos;
            m_startingRot = m_portraitTransform.eulerAngles;
        }

        /// <summary>
        /// Asks the actor to pick a preferred node type from the choices. Only when it picks one is
        /// the matching map icon published as route_preference and the show timeline played.
        /// </summary>
        public void CalculateRouteChoicePreference(IReadOnlyList<NodeType> choices)
        {
            if (m_actor != null)
            {
                m_actor.CalculateRouteChoicePreference(choices);
                if (m_actor.CalculatedRouteChoice != null)
                {
                    UnityEngine.Debug.Log(m_actor.ActorName + " wants " + m_actor.CalculatedRouteChoice.GetName());

                    m_dataContextBhv.SetSpriteValue("route_preference", SingletonMonoBehaviour<MapMgrBhv>.Instance.GetNodeIcon(m_actor.CalculatedRouteChoice));

                    m_routePreferenceDirector.Play(m_routePreferenceShowAsset);
                }
            }
        }

        /// <summary>
        /// Hides a visible preference and applies the chosen route to the actor. A NEGATIVE outcome
        /// shakes the portrait both in position and rotation.
        /// </summary>
        public void FinalizeRouteChoicePreference(NodeType routeChoice)
        {
            if (m_actor != null)
            {
                if (m_routePreferenceDirector.GetComponent<CanvasGroup>().alpha > 0.0f)
                {
                    m_routePreferenceDirector.Play(m_routePreferenceHideAsset);
                }

                var preferenceOutcome = m_actor.ApplyRouteChoiceResults(routeChoice);
                if (preferenceOutcome == Map.Generation.Row.RouteChoiceResult.NEGATIVE)
                {
                    m_shaker.Shake(m_shakeMagnitude);
                    m_rotationShaker.Shake(m_shakeRotMagnitude);
                }
            }
        }

        /// <summary>
        /// Input is read before UpdatePosition, so a reorder that starts this frame is already
        /// dragged in the same frame. Banter is drained last.
        /// </summary>
        private void Update()
        {
            UpdateLeftMouseBtn();
            UpdatePosition();

            m_colouredPortraitValue.Update(Time.deltaTime);
            m_dataContextBhv.SetColorValue("coloured_portrait_alpha", m_colouredPortraitValue.GetValue());

            m_ribbonColor.Update(Time.deltaTime);
            m_dataContextBhv.SetColorValue("ribbon_colour", m_ribbonColor.GetValue());

            if (m_actor != null)
            {
                m_notificationIcon.SetActive(!m_actor.ViewedCharacterSheetNotifications);
            }

            UpdateBanter();
        }

        /// <summary>
        /// The portrait's shake offset is removed first and the new one added at the end, so
        /// offsets never accumulate across frames. The ribbon is tilted as if hanging from a point
        /// simulatedDragOffset above its target, and the tilt is clamped to ±maxAngle.
        /// </summary>
        private void UpdatePosition()
        {
            float maxAngle = m_heroRibbonAnimationData.GetMaxRibbonAngle();
            float simulatedDragOffset = m_heroRibbonAnimationData.GetSimulatedDragOffset();

            if (m_reordering)
            {
                // While reordering, the container may move this ribbon through SetDraggedPosition
                // before the lerps advance.
                m_heroRibbonContainerBhv.OnHeroRibbonDrag(this, !m_gamepadSubmit);
            }
            m_portraitTransform.localPosition -= m_shaker.GetOffset().ToXY0();

            m_yOffset.Update(Time.deltaTime);
            m_shaker.Update(Time.deltaTime);
            m_rotationShaker.Update(Time.deltaTime);
            m_hoverOffset.Update(Time.deltaTime);
            m_restingPos.Update(Time.deltaTime);
            m_angle.Update(Time.deltaTime);

            RectTransform rect = GetComponent<RectTransform>();
            Vector3 pos = rect.localPosition;
            Vector3 endPos = m_restingPos.GetValue();
            endPos.y += simulatedDragOffset;
            // The tilt is the angle of the vector from the current position to the raised target.
            // With a current x of 0 and a raised target at x 0, the angle is 0 and the ribbon
            // hangs straight.
            float angle = Vector2Utils.GetAngle((endPos - pos).ToXY());
            if (angle > maxAngle)
            {
                // Past the limit, (0,-d) is rotated by maxAngle and scaled so its y is exactly -d.
                // The clamped position then sits at the rest height with a sideways offset of
                // d·tan(maxAngle). For example, d = 100 and maxAngle = 30 give an x offset of
                // about 57.7.
                Vector3 offset = new Vector3(0.0f, -simulatedDragOffset, 0.0f).GetRotationAround(Vector3.forward, maxAngle);
                offset *= -simulatedDragOffset / offset.y;
                pos = endPos + offset;
                angle = maxAngle;
            }
            else if (angle < -maxAngle)
            {
                Vector3 offset = new Vector3(0.0f, -simulatedDragOffset, 0.0f).GetRotationAround(Vector3.forward, -maxAngle);
                offset *= -simulatedDragOffset / offset.y;
                pos = endPos + offset;
                angle = -maxAngle;
            }
            m_angle.Reset(angle);

            // The clamped position is used only while dragging. Otherwise the ribbon sits at the
            // lerped rest position and its tilt target is returned to zero.
            if (m_reordering)
            {
                rect.localPosition = pos;
            }
            else
            {
                if (m_angle.GetEnd() != 0.0f)
                {
                    m_angle.Reset(0.0f);
                }

                rect.localPosition = m_restingPos.GetValue();
            }
            // Sets the absolute z rotation, replacing any previous one.
            rect.eulerAngles = new Vector3(0.0f, 0.0f, m_angle.GetValue());

            Vector3 anchorPos = Vector3.zero;
            // The interaction lift and hover lift add together, so a hovered, interacting ribbon
            // rises by both.
            anchorPos.y += m_yOffset.GetValue() + m_hoverOffset.GetValue();
            m_anchorObj.transform.localPosition = anchorPos;

            // The portrait rotation is rebuilt from the stored base each frame, so the rotation
            // shake never drifts.
            Vector3 portraitAnglePos = m_startingRot;
            portraitAnglePos.z += m_rotationShaker.GetOffset();
            m_portraitTransform.eulerAngles = portraitAnglePos;
            m_portraitTransform.localPosition += m_shaker.GetOffset().ToXY0();
        }

        /// <summary>
        /// The rise time is scaled by the distance still to travel. With a max of 20, a time of 0.5
        /// and a current lift of 5, it takes 0.5 × (1 − 0.25) = 0.375 s. MinEpsilonCopy keeps the
        /// duration above zero when the ribbon is already at the top.
        /// </summary>
        public void SetHover()
        {
            m_hovering = true;
            float startValue = m_hoverOffset.GetValue();
            m_hoverOffset.Reset(startValue, m_hoverMaxOffset, (m_hoverOffsetTime * (1.0f - startValue / m_hoverMaxOffset)).MinEpsilonCopy());
        }

        /// <summary>
        /// The fall time is proportional to the current lift: a lift of 5 of 20 with a time of 0.5
        /// takes 0.125 s. It does not clear m_hovering.
        /// </summary>
        public void ResetHover()
        {
            float startValue = m_hoverOffset.GetValue();
            m_hoverOffset.Reset(startValue, 0.0f, (m_hoverOffsetTime * startValue / m_hoverMaxOffset).MinEpsilonCopy());
        }

        public void ColourPortrait()
        {
            m_colouredPortraitValue.Reset(m_colouredPortraitValue.GetValue(), Color.white, 0.25f);
        }
        
        public void UncolourPortrait()
        {
            m_colouredPortraitValue.Reset(m_colouredPortraitValue.GetValue(), Color.clear, 0.25f);
        }

        /// <summary>
        /// While the button is held, hold time accumulates. Once it reaches 0.25 s, a reorder
        /// starts unless the ribbon is locked, and a locked ribbon keeps re-checking every frame.
        /// Status tooltips are suppressed for as long as the button is held.
        /// </summary>
        private void UpdateLeftMouseBtn()
        {
            if (m_leftBtnDown)
            {
                m_holdTime += Time.deltaTime;
                if (m_holdTime >= 0.25f && !m_reordering)
                {
                    m_reordering = !m_locked;
                    if (m_reordering)
                    {
                        m_ribbonColor.Reset(m_heroRibbonAnimationData.GetSelectedRibbonColor());
                        m_heroRibbonContainerBhv.SetInputPhase(HeroRibbonContainerBhv.GamepadInputPhase.Reordering);
                    }
                }

                m_actorStatus.EnableTooltips(false);
            }
            else 
            {
                m_actorStatus.EnableTooltips(true);
            }
        }

        /// <summary>
        /// Acts only on the first entry, so repeated enters don't restart the timeline. The data
        /// argument is never read, which lets hover callers pass null. The sound is skipped while
        /// any ribbon is being dragged, so dragging across ribbons stays quiet.
        /// </summary>
        public void OnPointerEnter(PointerEventData pointerEventData)
        {
            if (!m_hovering)
            {
                SetHover();
                m_playableDirector.Play();

                if (!m_heroRibbonContainerBhv.IsDraggingHeroRibbon)
                {
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.DrivingMouseoverCharacter, 8);
                }
            }
        }

        /// <summary>
        /// While reordering, the lift is kept. OnPointerUp lowers it on release if the pointer has
        /// left by then.
        /// </summary>
        public void OnPointerExit(PointerEventData pointerEventData)
        {
            if (m_hovering)
            {
                m_hovering = false;
                if (!m_reordering)
                {
                    ResetHover();
                }
            }
        }

        /// <summary>
        /// Any button plays the rate-limited click sound, but only the left button starts hold
        /// tracking.
        /// </summary>
        public void OnPointerDown(PointerEventData pointerEventData)
        {
            if (pointerEventData.button == PointerEventData.InputButton.Left)
            {
                m_leftBtnDown = true;
            }

            if (m_pointerDownSpamDelayInst.IsDelayComplete)
            {
                m_pointerDownSpamDelayInst.Refresh();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm, 8);
            }
        }

        /// <summary>
        /// Any release clears the held flag. The hold time is compared before it is reset: a short
        /// left release selects the hero while the hospital is open, and a short right release
        /// inspects the hero. A long hold triggers neither.
        /// </summary>
        public void OnPointerUp(PointerEventData pointerEventData)
        {
            m_leftBtnDown = false;

            if ((pointerEventData.button == PointerEventData.InputButton.Left) &&
                m_holdTime < m_minHoldTimeForDrag &&
                SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHospitalActive)
            {
                EventHeroRibbonSelect.Trigger(m_actor.ActorGuid);
            }

            if ((pointerEventData.button == PointerEventData.InputButton.Right) &&
                m_holdTime < m_minHoldTimeForDrag)
            {
                EventInspectActor.Trigger(m_actor.m_ActorGuid);
            }

            m_holdTime = 0.0f;

            // Ends the drag. It restores the default colour, lets the container settle the slot,
            // returns input to Selecting and clears the gamepad flag.
            if (m_reordering)
            {
                m_reordering = false;
                m_ribbonColor.Reset(m_heroRibbonAnimationData.GetDefaultRibbonColor());
                m_heroRibbonContainerBhv.OnHeroRibbonRelease(this);
                m_heroRibbonContainerBhv.SetInputPhase(HeroRibbonContainerBhv.GamepadInputPhase.Selecting);
                m_gamepadSubmit = false;

                // Mirrors OnPointerExit, which skipped lowering the lift during the drag.
                if (!m_hovering)
                {
                    float startValue = m_hoverOffset.GetValue();
                    m_hoverOffset.Reset(startValue, 0.0f, (m_hoverOffsetTime * startValue / m_hoverMaxOffset).MinEpsilonCopy());
                }
            }
        }

        /// <summary>
        /// Routes keyboard and gamepad hover through the pointer handler with null data, which
        /// OnPointerEnter doesn't read.
        /// </summary>
        public void OnHoverStarted(BaseEventData eventData = null)
        {
            OnPointerEnter(null);
            // It's sufficient to just listen for pointer events here since
            // keyboard/gamepad hovers also trigger this. It's not sufficient to
            // just listen for this if we wanted to support more than one 
            // pointer, which would not be feasible anyway.
            m_actorStatus.OnHoverStarted();
        }

        public void OnHoverStopped(BaseEventData eventData = null)
        {
            OnPointerExit(null);
            // It's sufficient to just listen for pointer events here since
            // keyboard/gamepad hovers also trigger this. It's not sufficient to
            // just listen for this if we wanted to support more than one 
            // pointer, which would not be feasible anyway.
            m_actorStatus.OnHoverStopped();
        }

        /// <summary>
        /// A first submit acts as a left press flagged as gamepad input, and holding it for 0.25 s
        /// starts a reorder. A submit during a reorder acts as a left release that drops the
        /// ribbon, and it flags the next submit-cancel to be ignored.
        /// </summary>
        public void OnSubmit(BaseEventData eventData = null)
        {
            // We simulate a fake pointer event to cover reordering or opening
            // character sheet.
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            // Submit is pretty much the same as left click.
            pointerEventData.button = PointerEventData.InputButton.Left;

            if (m_reordering)
            {
                OnPointerUp(pointerEventData);
                m_reorderSubmit = true;
            }
            else
            {
                m_gamepadSubmit = true;
                OnPointerDown(pointerEventData);
            }
        }

        /// <summary>
        /// Releasing submit before a reorder starts sends a right release. Within the minimum hold
        /// time this inspects the hero, and in every case it clears the held flag and hold time.
        /// During a reorder the release is ignored and the drag continues until the next submit.
        /// </summary>
        public void OnSubmitCanceled()
        {
            if (m_reorderSubmit)
            {
                m_reorderSubmit = false;
                return;
            }

            if (!m_reordering)
            {
                // We simulate a fake pointer event to cover reordering or opening
                // character sheet.
                PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                pointerEventData.button = PointerEventData.InputButton.Right;

                OnPointerUp(pointerEventData);
            }
        }

        /// <summary>
        /// Acts as a left release. It ends any reorder, and after a short hold with the hospital
        /// open it also selects the hero.
        /// </summary>
        public void OnCancel(BaseEventData eventData = null)
        {
            // We simulate a fake pointer event to cover reordering or opening
            // character sheet.
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerEventData.button = PointerEventData.InputButton.Left;
            OnPointerUp(pointerEventData);
        }

        /// <summary>
        /// Interacting ribbons report as locked to callers, although only m_locked stops a reorder
        /// from starting.
        /// </summary>
        public bool IsLocked()
        {
            return m_locked || m_interacting;
        }

        public void SetLocked(bool locked)
        {
            m_locked = locked;
        }

        /// <summary>
        /// Works only when the slot changes. It moves the rest target to the container's slot
        /// position and pushes the slot to the actor as team position and front rank before
        /// refreshing stats. The hover sound plays when the dragged ribbon itself lands in a new
        /// slot.
        /// </summary>
        public void SetSlot(int slot)
        {
            if (m_slot != slot)
            {
                m_slot = slot;
                var restingPos = m_heroRibbonContainerBhv.GetHeroRibbonSlotPosition(slot);
                m_restingPos.Reset(restingPos);
                if (m_actor != null)
                {
                    m_actor.SetTeamPosition(slot, true, false);
                    m_actor.SetFrontRank(slot);
                    m_actor.RefreshStats();
                }

                if (this == m_heroRibbonContainerBhv.DraggedHeroRibbon)
                {
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.DrivingMouseoverCharacter, 8);
                }
            }
        }

        public int GetSlot()
        {
            return m_slot;
        }

        /// <summary>
        /// Start and end are equal, so the ribbon follows the drag without lag.
        /// </summary>
        public void SetDraggedPosition(Vector3 pos)
        {
            m_restingPos.Reset(pos, pos);
        }

        /// <summary>
        /// Glides from the current position to pos over the lerp's existing duration.
        /// </summary>
        public void SetPositionTarget(Vector3 pos)
        {
            m_restingPos.Reset(pos);
        }

        public Vector3 GetTargetPosition()
        {
            return m_restingPos.GetEnd();
        }

        /// <summary>
        /// Stays true while the lift is still falling, not only while hovered.
        /// </summary>
        public bool IsInHoverAnim()
        {
            return (m_hoverOffset.GetValue() > 0.0f);
        }

        /// <summary>
        /// Works only on a change. The duration scales with the distance remaining: with an offset
        /// of 30, an in time of 0.4 and a current lift of 10, rising takes (1 − 10/30) × 0.4 ≈ 0.27
        /// s and falling takes 10/30 × the out time. Mathf.Max keeps the duration above zero.
        /// </summary>
        public void SetInteracting(bool interacting)
        {
            if (m_interacting != interacting)
            {
                float startValue = m_yOffset.GetValue();
                float yOffset = m_heroRibbonAnimationData.GetInteractionYOffset();
                m_interacting = interacting;
                if (m_interacting)
                {
                    m_yOffset.Reset(startValue, yOffset, Mathf.Max(1e-06f, ((1.0f - startValue / yOffset) *
                        m_heroRibbonAnimationData.GetInteractionInTime())));
                }
                else
                {
                    m_yOffset.Reset(startValue, 0.0f, Mathf.Max(1e-06f, (startValue / yOffset *
                        m_heroRibbonAnimationData.GetInteractionOutTime())));
                }
            }
        }

        public bool GetInteracting()
        {
            return m_interacting;
        }

        /// <summary>
        /// True only once the interaction lift has fully arrived, not while it is still rising.
        /// </summary>
        public bool IsInInteractingPosition()
        {
            return m_interacting && m_yOffset.GetTimeLeft() < 1e-06f;
        }

        /// <summary>
        /// Must mirror RemoveEventListeners exactly, or handlers would outlive the ribbon's active
        /// period.
        /// </summary>
        private void AddEventListeners()
        {
            EventManager.AddListener<QueryActorTransform>(Handle_QueryActorTransform);
            EventManager.AddListener<EventActorHealthDamage>(Handle_ActorHealthDamage);
            EventManager.AddListener<EventActorHealthHeal>(Handle_ActorHealthHeal);
            EventManager.AddListener<EventStressDamage>(Handle_EventStressDamage);
            EventManager.AddListener<EventStressHeal>(Handle_EventStressHeal);
            EventManager.AddListener<EventInventoryItemSwapped>(Handle_EventInventoryItemSwapped);
            EventManager.AddListener<EventAffinityRelationshipApplied>(Handle_EventAffinityRelationshipApplied);
            EventManager.AddListener<EventActOutSelected>(Handle_EventActOutSelected);
            EventManager.AddListener<EventBark>(Handle_EventBark);
            EventManager.AddListener<EventAffinityTickTriggerSelected>(Handle_EventAffinityTickTriggerSelected);
            EventManager.AddListener<EventHeroNameChanged>(Handle_EventHeroNameChanged);
            EventManager.AddListener<EventActorStatsRefreshed>(Handle_EventActorStatsRefreshed);
            EventManager.AddListener<EventRoadIndicatorHover>(Handle_EventRoadIndicatorHover);
            EventManager.AddListener<EventNodePathTaken>(Handle_EventNodePathTaken);
            EventManager.AddListener<EventPartyBrowsed>(Handle_EventPartyBrowsed);
            EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<QueryActorTransform>(Handle_QueryActorTransform);
            EventManager.RemoveListener<EventActorHealthDamage>(Handle_ActorHealthDamage);
            EventManager.RemoveListener<EventActorHealthHeal>(Handle_ActorHealthHeal);
            EventManager.RemoveListener<EventStressDamage>(Handle_EventStressDamage);
            EventManager.RemoveListener<EventStressHeal>(Handle_EventStressHeal);
            EventManager.RemoveListener<EventInventoryItemSwapped>(Handle_EventInventoryItemSwapped);
            EventManager.RemoveListener<EventAffinityRelationshipApplied>(Handle_EventAffinityRelationshipApplied);
            EventManager.RemoveListener<EventActOutSelected>(Handle_EventActOutSelected);
            EventManager.RemoveListener<EventBark>(Handle_EventBark);
            EventManager.RemoveListener<EventAffinityTickTriggerSelected>(Handle_EventAffinityTickTriggerSelected);
            EventManager.RemoveListener<EventHeroNameChanged>(Handle_EventHeroNameChanged);
            EventManager.RemoveListener<EventActorStatsRefreshed>(Handle_EventActorStatsRefreshed);
            EventManager.RemoveListener<EventRoadIndicatorHover>(Handle_EventRoadIndicatorHover);
            EventManager.RemoveListener<EventNodePathTaken>(Handle_EventNodePathTaken);
            EventManager.RemoveListener<EventPartyBrowsed>(Handle_EventPartyBrowsed);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
        }

        /// <summary>
        /// Re-applies the same mask and sheen rule as SetActorData when language fallbacks change.
        /// </summary>
        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            var isFallbackReliant = Singleton<Localization>.Instance.GetLanguage().IsFallbackReliant;
            m_nameMask.enabled = !isFallbackReliant;
            m_nameSheenObj.SetActive(!isFallbackReliant);
        }

        /// <summary>
        /// Browsing the party colours only the browsed hero's portrait and fades every other
        /// ribbon's colour.
        /// </summary>
        private void Handle_EventPartyBrowsed(EventPartyBrowsed obj)
        {
            if (obj.m_ActorGuid == ActorGuid)
            {
                ColourPortrait();
            }
            else
            {
                UncolourPortrait();
            }
        }

        /// <summary>
        /// Answers only for this actor while the ribbon is live in the hierarchy, and not on story
        /// screens. The pop-text anchor is preferred and marks the result as UI; otherwise the
        /// ribbon's own transform is returned without a result type.
        /// </summary>
        private void Handle_QueryActorTransform(QueryActorTransform query)
        {
            if (query.m_ActorGuid != GetActorGuid() ||
                gameObject.activeInHierarchy == false)
            {
                return;
            }

            var isNonBattleActivityRibbonActive = SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStoryScreenActive;
            if (isNonBattleActivityRibbonActive)
            {
                // NOTE: This is a bit of a hack to get the correct world space position for banter and stat popups
                //  so that they appear above the correct ribbon in the case that we're in Camp / Outfit screen / etc.
                //  Currently there is no way to disambiguate whether we are in a Camping/OutfitScreen/other
                //  'non-battle activity' state vs. whether we are actually in a battle which is what is really wished
                //  to be tested for in this case.
                return;
            }

            if (m_PopTextPosition != null)
            {
                query.SetTransform(m_PopTextPosition);
                query.SetResult(QueryActorTransform.ResultType.UI);
            }
            else
            {
                query.SetTransform(transform);
            }
        }

        private void Handle_ActorHealthHeal(EventActorHealthHeal obj)
        {
            if (obj.m_ActorGuid == GetActorGuid())
            {
                m_actorStatus.UpdateValues(true);
            }
        }

        private void Handle_ActorHealthDamage(EventActorHealthDamage obj)
        {
            if (obj.m_ActorGuid == GetActorGuid())
            {
                m_actorStatus.UpdateValues(true);
            }
        }

        private void Handle_EventStressHeal(EventStressHeal obj)
        {
            if (obj.m_ActorGuid == GetActorGuid())
            {
                m_actorStatus.UpdateValues(true);
            }
        }

        private void Handle_EventStressDamage(EventStressDamage obj)
        {
            if (obj.m_ActorGuid == GetActorGuid())
            {
                m_actorStatus.UpdateValues(true);
            }
        }

        /// <summary>
        /// Refreshes on every item swap, whichever actor was involved.
        /// </summary>
        private void Handle_EventInventoryItemSwapped(EventInventoryItemSwapped obj)
        {
            m_actorStatus.UpdateValues(true);
        }

        private void Handle_EventAffinityRelationshipApplied(EventAffinityRelationshipApplied obj)
        {
            if (obj.m_ActorGuids.Contains(GetActorGuid()))
            {
                m_actorStatus.UpdateValues(true);
            }
        }

        /// <summary>
        /// Only banter act-outs performed by this actor are handled. They play at once when banter
        /// is valid and are queued for UpdateBanter otherwise.
        /// </summary>
        private void Handle_EventActOutSelected(EventActOutSelected obj)
        {
            var actOutQueueElement = obj.m_ActOutQueueElement;

            if (actOutQueueElement.m_SourceActOut.Definition.m_Type.m_ActOutQueueType ==
                ActOutQueueType.BANTER)
            {
                if (actOutQueueElement.m_BarkActorguids.m_PerformerActorGuid == GetActorGuid())
                {
                    if (GetIsBanterValid())
                    {
                        ApplyActOut(actOutQueueElement);
                    }
                    else
                    {
                        m_queuedActOuts.Add(actOutQueueElement);
                        RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG,
                            "Act Out: Queued " + actOutQueueElement.LogString + " on HeroRibbonBhv while hero ribbon was not active");
                    }
                }
            }
        }

        /// <summary>
        /// Unlike banter, plain barks for a hidden ribbon are dropped, not queued.
        /// </summary>
        private void Handle_EventBark(EventBark barkEvent)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (barkEvent.m_ActorGuid == GetActorGuid())
            {
                SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.SpawnBark(barkEvent.m_ActorGuid,
                    barkEvent.m_BarkKey, barkEvent.m_BarkDisplayType, barkEvent.m_SourceType, barkEvent.m_SourceId,
                    new EventReference());
            }
        }

        /// <summary>
        /// Only banter tick triggers performed by this actor are handled. They apply at once or are
        /// queued until GetIsBanterValid passes.
        /// </summary>
        private void Handle_EventAffinityTickTriggerSelected(EventAffinityTickTriggerSelected obj)
        {
            var tickTrigger = obj.m_AffinityTickTriggerInstance;

            if (tickTrigger.m_Definition.m_Type == AffinityTickTriggerType.BANTER)
            {
                // NOTE: We assume that the speaker is the performer of the tick trigger, which is always
                //  the case unless we want to support multi-character banter.
                if (tickTrigger.m_PerformerActorGuid == GetActorGuid())
                {
                    if (GetIsBanterValid())
                    {
                        ApplyTickTrigger(tickTrigger);
                    }
                    else
                    {
                        m_queuedTickTriggers.Add(tickTrigger);
                        RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG,
                            $"Affinity Tick Trigger: Queued [{tickTrigger.m_PerformerActorGuid}-{tickTrigger.m_TargetActorGuid}]-{tickTrigger.m_Definition.m_Id} on HeroRibbonBhv while banter is not valid");
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself so a reused pop graphic can't call back twice. It lowers the hover
        /// lift and clears the hover flag, so the next pointer enter lifts the ribbon again, then
        /// fades the coloured portrait.
        /// </summary>
        public void Handle_OnBarkFinished(PopGraphicBase barkInstance)
        {
            barkInstance.OnFinished -= Handle_OnBarkFinished;
            m_hovering = false;
            ResetHover();


            UncolourPortrait();
        }

        private void Handle_EventHeroNameChanged(EventHeroNameChanged obj)
        {
            if (obj.m_ActorGuid == GetActorGuid())
            {
                m_actorStatus.UpdateValues(true);
            }
        }

        /// <summary>
        /// Status values are refreshed only when the widget isn't already animating. The disease
        /// tooltip is rechecked on every stats refresh for this actor.
        /// </summary>
        public void Handle_EventActorStatsRefreshed(EventActorStatsRefreshed obj)
        {
            if (obj.m_ActorGuid == GetActorGuid())
            {
                if (!m_actorStatus.IsUpdating)
                {
                    m_actorStatus.UpdateValues(false);
                }

                CheckForDiseases();
            }
        }

        /// <summary>
        /// The glow plays only while the hovered road matches this hero's preference. Otherwise it
        /// is stopped and rewound to its start.
        /// </summary>
        private void Handle_EventRoadIndicatorHover(EventRoadIndicatorHover obj)
        {
            if (m_actor != null && m_actor.CalculatedRouteChoice == obj.m_nodeType)
            {
                m_routePreferenceGlowDirector.Play();
            }
            else
            {
                m_routePreferenceGlowDirector.Stop();
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_routePreferenceGlowDirector, null);
            }
        }

        private void Handle_EventNodePathTaken(EventNodePathTaken obj)
        {
            FinalizeRouteChoicePreference(obj.VisibleNodeType);
        }

        /// <summary>
        /// Leaving driving mode forces hover off on both the ribbon and its status widget, since no
        /// pointer exit may arrive.
        /// </summary>
        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING)
            {
                PointerEventData eventData =  new PointerEventData(EventSystem.current);
                OnPointerExit(eventData);
                m_actorStatus.OnPointerExit(eventData);
            }
        }

        /// <summary>
        /// Banter may show only while the ribbon is live in the hierarchy and the bark spawner
        /// exists with no bark currently spawned. HasInstance is tested first, so Instance isn't
        /// reached when there is no spawner.
        /// </summary>
        public bool GetIsBanterValid()
        {
            bool isBanterValid = true;
            // NOTE: A number of state checks used on the main CharacterRibbonBhv don't seem to be needed here

            // This doesn't appear to be calculated correctly in IronCrown (via HeroRibbonSlotBhv) so we just
            // check against the custom implementation
            isBanterValid &= gameObject.activeInHierarchy;

            // Check to see if there are any barks currently being spawned before enabling
            isBanterValid &= SingletonMonoBehaviour<BarkSpawnerSingleton>.HasInstance(false) &&
                             !SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.GetIsBarkSpawned();
            return isBanterValid;
        }

        /// <summary>
        /// Validity is re-checked before each list because applying a tick trigger spawns a bark,
        /// which blocks the queued act-out until that bark is no longer spawned.
        /// </summary>
        public void UpdateBanter()
        {
            if (GetIsBanterValid() && m_queuedTickTriggers.Count > 0)
            {
                var tickTrigger = m_queuedTickTriggers.Pop();
                ApplyTickTrigger(tickTrigger);
            }

            if (GetIsBanterValid() && m_queuedActOuts.Count > 0)
            {
                var actOut = m_queuedActOuts.Pop();
                ApplyActOut(actOut);
            }
        }

        /// <summary>
        /// Lifts the ribbon and colours the portrait, then spawns a positive or negative bark for
        /// the trigger's speaking actor. Handle_OnBarkFinished later undoes the lift and colour.
        /// The trigger itself is applied only after the bark is spawned.
        /// </summary>
        private void ApplyTickTrigger(AffinityTickTriggerInstance affinityTickTriggerInstance)
        {
            SetHover();

            var displayType = affinityTickTriggerInstance.m_Definition.IsPositive ? BarkDisplayType.POSITIVE : BarkDisplayType.NEGATIVE;
            var barkKey = LocalizationCascadingLookup.GetBarkAffinityTickTriggerKey(affinityTickTriggerInstance);
            ColourPortrait();
            var popGraphic = SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.SpawnBark(affinityTickTriggerInstance.BarkingSpeakerActorGuid, barkKey,
                displayType, SourceType.AFFINITY, null, default);
            popGraphic.OnFinished += Handle_OnBarkFinished;

            affinityTickTriggerInstance.Apply();
        }

        /// <summary>
        /// The bark's display type is cast from the act-out definition, and the bark is spawned for
        /// this ribbon's actor. As with tick triggers, the lift and colour are undone in
        /// Handle_OnBarkFinished, and the act-out is attempted after spawning.
        /// </summary>
        private void ApplyActOut(ActOutQueueElement actOutQueueElement)
        {
            string barkKey = LocalizationCascadingLookup.GetBarkActOutLocKey(actOutQueueElement);

            BarkDisplayType displayType = CustomEnum<BarkDisplayType>.Cast(actOutQueueElement.m_SourceActOut.Definition.m_DisplayType);

            SetHover();
            ColourPortrait();
            var popGraphic = SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.SpawnBark(GetActorGuid(), barkKey, displayType,
                actOutQueueElement.m_SourceActOut.SourceType, actOutQueueElement.m_SourceActOut.SourceId, new EventReference());
            popGraphic.OnFinished += Handle_OnBarkFinished;

            actOutQueueElement.AttemptApply();
        }
    }
}
