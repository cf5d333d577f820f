/*
 * Presents one combat actor in the arena. It binds the actor to spacing elements in the team
 * layout and moves it between its in-line rank and zoom-in spots. It turns combat events into
 * animator triggers, bools and ints, and it plays spawn, skill, death and end-of-battle timelines
 * along with their audio and narration. Setup takes two calls: PreLoadInitialize stores the guid
 * and subscribes to rank changes and transform queries, then PostLoadInitialize binds the spacer,
 * caches components and subscribes to everything else. Event handlers mostly set flags such as
 * m_MoveNeedsToChangeRank and m_UpdateTokenAnimations, and Update consumes them each frame.
 * RemoveFromTeamPosition and OnDestroy return the borrowed spacers and unsubscribe.
 */
using Cinemachine;
using System;
using Assets.Code.Token;
using Assets.Code.Animation;
using System.Linq;
using Assets.Code.Animation.Tweens;
using Assets.Code.Audio;
using System.Collections;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Events;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.ActOut.Events;
using Assets.Code.Run;
using Assets.Code.Bark;
using Assets.Code.Bark.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Gfx;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Skill.Events;
using UnityEngine.Rendering;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Audio.Narration;
using FMOD.Studio;
using Assets.Code.ActOut;
using Assets.Code.Token.Events;
using FMODUnity;
using Assets.Code.Audio.Music;
using FMOD;
using Assets.Code.Source;
using UnityEngine.EventSystems;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Rendering;
using RedExternal;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace Assets.Code.Combat
{
    /// <summary>
    /// ExecuteAlways makes this run in edit mode as well, so several methods check
    /// Application.isPlaying before touching events, audio, tokens or the actor instance. ActorBhv
    /// is required because almost every operation goes through CachedActorBhv.
    /// </summary>
    [RequireComponent(typeof(Actor.ActorBhv))]
    [ExecuteAlways]
    public class CombatActorBhv : MonoBehaviour, IAnimatorTriggerReceiver, IPointerEnterHandler, IPointerExitHandler, IOnCombatPresentationStateChange
    {
        #region Constants
        public const string ANIMATOR_TRIGGERS_USE_SKILL = "use_skill";
        public const string ANIMATOR_TRIGGERS_HIT_RECOVERY = "hit_recovery";
        public const string ANIMATOR_TRIGGERS_DIE = "hit_kill";
        public const string ANIMATOR_TRIGGERS_BARK_EXIT = "bark_exit";
        /// <summary>
        /// ResetBarkTriggers clears every one of these before a bark spawns, so a trigger left
        /// pending from an earlier bark cannot fire. The list includes the exit trigger, which
        /// DoBark fires again when the bark ends.
        /// </summary>
        public static readonly string[] ANIMATOR_TRIGGERS_BARK = { "bark_action", "bark_positive", "bark_negative", ANIMATOR_TRIGGERS_BARK_EXIT, "bark_listen", "bark_meltdown" };
        public const string ANIMATOR_TRIGGERS_CANCEL_SKILL_SELECTION = "cancel_skill_selection";
        public const string ANIMATOR_BOOL_IS_ZOOM_IN = "is_zoom_in";
        /// <summary>
        /// Animator bool that SetSkill switches off while a skill timeline drives the animator.
        /// SafeEnableDeathsDoorTransition switches it back on once that timeline has blended out.
        /// </summary>
        public const string CAN_ENTER_DEATHS_DOOR = "can_enter_deaths_door";
        public const string DEATHS_DOOR_IDLE_STATE_NAME = "deaths_door_idle";
        /// <summary>
        /// Used under one name both as an int parameter, holding an AnimatorDeathsDoor value, and
        /// as a bool parameter. SetActorStatusAnimation writes both.
        /// </summary>
        public const string STATUS_DEATHS_DOOR = "status_deaths_door";

        /// <summary>
        /// Seconds Update waits for the animator to reach the pending status state before forcing
        /// it there with SetAnimatorState.
        /// </summary>
        public const float MAX_STATUS_CHANGE_TIME = 10F;

        /// <summary>
        /// Priority passed to every MaterialPropertyBhv.AddOverride call for the _FlipShadow
        /// override in SetTeamPositionMaterialProperties.
        /// </summary>
        const int FLIP_SHADOW_PRIORITY = 12;
        const float DEATH_DETACH_DELAY = 0.2F;
        #endregion // Constants

        /// <summary>
        /// AddToZoomIn sets this and RemoveFromZoomIn clears it back to None. Only one zoom type is
        /// active at a time, and GetStartingZoomInTweenValue maps each type to the progress the
        /// zoom tween starts at.
        /// </summary>
        public enum ZoomInType
        {
            None,
            Skill,
            Stress,
            ActOut,
            InLineZoomIn
        }

        /// <summary>
        /// Starts as Unspawned. OnClassStateLoaded moves it to WaitingToSpawn when a spawn
        /// animation is still to play, or straight to Spawned. PlaySpawnAnimation finishes the
        /// wait, and OnDestroy returns it to Unspawned.
        /// </summary>
        public enum SpawnStates
        {
            Unspawned,
            WaitingToSpawn,
            Spawned
        }

        /// <summary>
        /// Integer values written to the STATUS_DEATHS_DOOR animator int: BASE when the status is
        /// off, DEATHS_DOOR when it turns on, and DEATHS_DOOR_IDLE once Update sees the idle state
        /// reached.
        /// </summary>
        public enum AnimatorDeathsDoor
        {
            BASE,
            DEATHS_DOOR,
            DEATHS_DOOR_IDLE
        }
        
        #region Inspector Fields
        /// <summary>
        /// Filter key for nearly every event handler below, set by PreLoadInitialize. Events for
        /// other actors are ignored by comparing against it.
        /// </summary>
        [Header("State")]
        [ReadOnly]
        [SerializeField]
        uint m_ActorGuid;

        /// <summary>
        /// MoveToRank picks a curve from these lists. Forward moves always use index 0, and
        /// backward moves are indexed by how far the sorting order changed. OnValidate insists on
        /// at least one entry in each list.
        /// </summary>
        [Header("ANIMATION")]
        [SerializeField]
        List<AnimationCurve> m_ChangeRankForwardCurves = new List<AnimationCurve>();
        [SerializeField]
        List<AnimationCurve> m_ChangeRankBackCurves = new List<AnimationCurve>();        
        /// <summary>
        /// Becomes the zoom tween's ToOffset when AddToZoomIn gets a performerIndex above -1.
        /// m_ZoomInTargetOffset is used otherwise.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_ZoomInPerformerOffset")]
        public Vector3 m_ZoomInPerformerOffset = Vector3.zero;
        [SerializeField]
        public Vector3 m_ZoomInTargetOffset = Vector3.zero;
        /// <summary>
        /// Applied only when Size &gt; 1: the zoom spacer width is multiplied by this before
        /// sizeOffset is added. For example, width 4 with 0.75 and offset 0.5 gives 3.5.
        /// </summary>
        [FormerlySerializedAs("m_ZoomInLargeSizeMultiplier")]
        [SerializeField]
        float m_ZoomInLargeWidthMultiplier = 0.75F;

        /// <summary>
        /// Fallback camera that GetZoomCamera returns when no suitably tagged camera in the current
        /// art state accepts this resource.
        /// </summary>
        [Header("Character State View Zoom")]
        [SerializeField]
        CinemachineVirtualCamera m_CharacterZoomCamera;
        #endregion // Inspector Fields

        #region Public Properties
        public ActorArtSize ActorArtSize
        {
            get { return CurrentResource.CameraFramingSize; }
        }

        public int ActorTeamIndex { get; private set; }
        /// <summary>
        /// Uses the bound in-line spacer's rank when there is one. Before layout binding it falls
        /// back to the instance's TeamPosition, and to 0 if neither exists. The sort comparison and
        /// the zoom-in rank calculation read this.
        /// </summary>
        public int ActorTeamRank
        {
            get
            {
                if (m_InLineSpacingElement != null)
                    return m_InLineSpacingElement.Rank;
                else if (CachedActorBhv.ActorInstance != null)
                    return CachedActorBhv.ActorInstance.TeamPosition;
                return 0;
            }
        }
        /// <summary>
        /// Lazily fetched. The gameObject check uses Unity's overloaded null, so a destroyed object
        /// does not trigger a fresh GetComponent.
        /// </summary>
        public ActorBhv CachedActorBhv
        {
            get
            {
                if (m_CachedActorBhv == null && gameObject != null)
                    m_CachedActorBhv = GetComponent<ActorBhv>();
                return m_CachedActorBhv;
            }
        }

        /// <summary>
        /// Resolves to the proxy target that OnCombatPresentationStateChange links for conjoined
        /// proxies, otherwise to this actor's own ActorBhv. UpdateTokenAnimation uses it to decide
        /// whether an animator exists.
        /// </summary>
        public ActorBhv TargetActorBhv
        {
            get
            {
                if (CachedActorBhv.ProxyTarget != null)
                    return CachedActorBhv.ProxyTarget;
                return CachedActorBhv;
            }
        }

        public ActorInstance ActorInstance
        {
            get { return CachedActorBhv.ActorInstance; }
        }

        public GameObject GetActiveMesh()
        {
            return CachedActorBhv.GetActiveMesh();
        }

        public uint GetActorGuid()
        {
            return m_ActorGuid;
        }

        public SkillPresentationData CurrentSkillPresentation { get; private set; }
        public ResourceActor CurrentResource
        {
            get { return CachedActorBhv.CurrentResource; }
        }

        public DepthSorterBhv DepthSorter
        {
            get { return m_DepthSorterBhv; }
        }

        /// <summary>
        /// Stays 1 in edit mode or while no ActorInstance exists. PostLoadInitialize and
        /// AddToZoomIn copy this value onto the spacers.
        /// </summary>
        public int Size
        {
            get
            {
                int size = 1;
                if (UnityEngine.Application.isPlaying && CachedActorBhv.ActorInstance != null)
                {
                    ActorInstance actorInfo = CachedActorBhv.ActorInstance;
                    size = actorInfo.Size;
                }
                return size;
            }
        }

        public IReadOnlyList<MaterialPropertyBhv> MaterialPropertyBhvs
        {
            get { return m_MaterialPropertyBhvs; }
        }

        /// <summary>
        /// Returns -1 before initialization or after RemoveFromTeamPosition. During a zoom it
        /// switches to the zoom spacer's rank once the tween passes the halfway mark. For example,
        /// progress 0.6 reports the zoom spacer's rank and 0.4 reports the in-line rank.
        /// </summary>
        public int CurrentRank
        {
            get
            {
                if (!m_HasInitialized || m_InLineSpacingElement == null)
                    return -1;
                return m_TargetSpacingElement != null && m_ZoomTween.Progress > 0.5F ? m_TargetSpacingElement.Rank : m_InLineSpacingElement.Rank;
            }
        }

        /// <summary>
        /// True whenever no separate zoom spacer is borrowed. That includes the state after
        /// RemoveFromTeamPosition, where both references are null.
        /// </summary>
        public bool IsInLine
        {
            get { return m_TargetSpacingElement == m_InLineSpacingElement; }
        }

        /// <summary>
        /// Reads the sign of the world X scale, so a mirrored hierarchy reads as facing left. This
        /// decides the _FlipShadow value.
        /// </summary>
        public bool IsFacingRight
        {
            get { return transform.lossyScale.x > 0; }
        }

        /// <summary>
        /// A pending rank move. Rank-change events, class size changes and
        /// SetMoveTargetTeamPosition set it, and the next UpdateMoveRoutine consumes it.
        /// </summary>
        public bool NeedsToChangeRank
        {
            get
            {
                return m_MoveNeedsToChangeRank;
            }
        }

        /// <summary>
        /// True while a move coroutine exists. Update steps it manually until MoveNext returns
        /// false.
        /// </summary>
        public bool IsChangingRank
        {
            get { return m_MoveRoutine != null; }
        }

        /// <summary>
        /// True while Update is waiting for the animator to reach the deaths door idle state that
        /// SetActorStatusAnimation armed.
        /// </summary>
        public bool IsChangingStatus
        {
            get {  return m_ChangingStatusAnimatorStateHash != -1; }
        }

        /// <summary>
        /// True from the moment HandleBattleResult finds a tagged end timeline until the frame that
        /// timeline actually starts.
        /// </summary>
        public bool WillPlayEndTimeline { get; private set; } = false;

        /// <summary>
        /// Reads the field directly rather than the lazy property, so it relies on m_CachedActorBhv
        /// having been assigned, as PostLoadInitialize does.
        /// </summary>
        private string ActorDataId
        {
            get { return m_CachedActorBhv.CurrentResource.name; }
        }

        public ZoomInType ZoomInState
        {
            get { return m_ZoomInType; }
        }

        public ActorSpacingElement TargetSpacingElement
        {
            get
            {
                return m_TargetSpacingElement;
            }
        }

        public SpawnStates SpawnState { get; private set; } = SpawnStates.Unspawned;
        #endregion // Public Properties

        #region Private Variables
        /// <summary>
        /// Holds -1 until set. PostLoadInitialize fills it with the spacer's rank unless a move
        /// request was already recorded.
        /// </summary>
        int m_MoveTargetTeamPosition = -1;
        /// <summary>
        /// Holds -1 until the actor is first placed on its spacer. SetMoveTargetTeamPosition
        /// ignores requests while it is -1, and MoveToRank compares the new sorting order against
        /// it to choose a curve.
        /// </summary>
        int m_LastInLineSortingOrder = -1;
        float m_ChangingStatusStartTime = -1;
        bool m_HasInitialized;
        int m_ChangingStatusAnimatorStateHash = -1;

        ActorBhv m_CachedActorBhv;
        bool m_IsFromWaveSummon;
        bool m_HasSetUseSkillTrigger;
        /// <summary>
        /// Guarantees EventActorRemove fires at most once per PostLoadInitialize, even when death
        /// detach, removal from combat and skill end each try to send it.
        /// </summary>
        bool m_HasSentActorRemoveEvent;
        bool m_IsHoveredByPointer;
        bool m_KillAnimationHasCompleted;
        bool m_KillIsDeathClassValid;
        bool m_KillTriggered;
        bool m_KilledCompleteTeam;
        bool m_UpdateTokenAnimations;
        /// <summary>
        /// These two flags make both Remove*EventListeners methods safe to call repeatedly.
        /// RemoveFromTeamPosition and OnDestroy both call them.
        /// </summary>
        bool m_ArePreloadEventsSubscribed;
        bool m_ArePostloadEventsSubscribed;

        /// <summary>
        /// The anticipation skill last selected. When it is non-null, the next selection has to
        /// cancel the select pose unless the new skill fires its own select trigger.
        /// </summary>
        ResourceSkillBase m_SkillSelected;
        DeathPresentationType m_CurrentDeathPresentationType = DeathPresentationType.None;
        DepthSorterBhv m_DepthSorterBhv;
        /// <summary>
        /// Passed by ref to AudioMgr.Play. StopAnticAudio resets it to a default instance after
        /// stopping the sound.
        /// </summary>
        EventInstance m_anticAudioInst;

        /// <summary>
        /// Token ids whose material overrides and VFX are currently applied. UpdateTokenAnimation
        /// diffs this against the live tokens, and OnDestroy despawns whatever remains in it.
        /// </summary>
        HashSet<string> m_TokensApplyingVFX = new HashSet<string>();
        /// <summary>
        /// Stepped by hand in UpdateMoveRoutine, not started with StartCoroutine. Assigning a new
        /// routine therefore drops the old one on the spot, and the old one is never resumed.
        /// </summary>
        IEnumerator m_MoveRoutine;
        bool m_MoveNeedsToChangeRank;
        bool m_MoveIsPerformerZoomIn;
        bool m_MovePlaySlideAnimation;
        public delegate void KillEvent();
        /// <summary>
        /// Gathered from the current art state when the actor is shown. StartKill calls StartKill
        /// on each of them and OnDeathAnimationCompleted calls EndKill, so they must be gathered
        /// before a kill can run.
        /// </summary>
        IOnKill[] m_OnKillComponents;
        /// <summary>
        /// Caller-supplied hook that OnDeathAnimationCompleted invokes once and then clears.
        /// </summary>
        KillEvent m_KillCompleteCallback;
        /// <summary>
        /// The team slot the actor stands on in line. m_TargetSpacingElement is either this same
        /// element or a zoom spacer borrowed through AddToZoomIn, and the zoom tween interpolates
        /// between the two.
        /// </summary>
        ActorSpacingElement m_InLineSpacingElement;
        ActorSpacingElement m_TargetSpacingElement;
        /// <summary>
        /// Token ids whose animator bool was successfully set true. UpdateTokenAnimation uses it to
        /// switch off bools for tokens that are gone.
        /// </summary>
        List<string> m_AnimationTokenIdsAdded;
        List<Volume> m_PpVolumes;
        MaterialPropertyBhv[] m_MaterialPropertyBhvs;
        /// <summary>
        /// Non-empty while a hit reaction is running. It blocks StartHitReaction until
        /// FinishHitReaction or ResetHitReaction clears it.
        /// </summary>
        string m_LastHitReaction;
        TweenPosition m_ZoomTween;
        ZoomInType m_ZoomInType;
        /// <summary>
        /// Small state machine that Update advances to decide when a skill timeline has released
        /// the animator.
        /// </summary>
        BlendOutCheckState m_CheckForTimelineBlendOut = BlendOutCheckState.None;

        /// <summary>
        /// Trigger fired when MoveToRank finishes its slide. The slide itself sets it to
        /// "slide_complete" and PlayMoveAnimation sets it to "move_complete". It is cleared after
        /// firing.
        /// </summary>
        string m_TargetPositionAnimationTrigger = "";

        /// <summary>
        /// WaitForTimelineStart lasts until the timeline's animator weight exceeds 0.9.
        /// WaitForTimelineBlendOut then lasts until the weight drops below 0.9, after which deaths
        /// door transitions are allowed again.
        /// </summary>
        enum BlendOutCheckState
        {
            None,
            WaitForTimelineStart,
            WaitForTimelineBlendOut,
        }

        /// <summary>
        /// Non-instant barks wait here until the next presentation state change hands them to
        /// CombatPresentationBhv.
        /// </summary>
        List<CombatPresentationRoutine> m_UnresolvedPresentationRoutines = new List<CombatPresentationRoutine>(3);
        #endregion

        /// <summary>
        /// Returns the spacers even in edit mode, then does play-only cleanup in order: it despawns
        /// token VFX, stops antic audio, unsubscribes, and announces Unspawned.
        /// </summary>
        void OnDestroy()
        {
            // An instance that was never post-initialized took no spacers and made no
            // subscriptions, so there is nothing to undo.
            if (!m_HasInitialized)
                return;
            
            // Besides returning the spacers, this also unsubscribes both listener sets, so the
            // later Remove* calls are no-ops in that case.
            RemoveFromTeamPosition();

            if (!Application.isPlaying)
                return;

            // Skipped when the token database has no instance. Ids whose resource can no longer be
            // found are skipped as well.
            if (ResourceDatabaseTokens.HasInstance())
            {
                foreach (var tokenId in m_TokensApplyingVFX)
                {
                    var tokenResource = ResourceDatabaseTokens.Instance.GetResource(tokenId);
                    if (tokenResource == null)
                        continue;
                    foreach (SpawnVfxData vfx in tokenResource.m_SpawnVfxData)
                    {
                        vfx.Despawn(CachedActorBhv, true);
                    }
                }
            }
            m_TokensApplyingVFX.Clear();

            SpawnState = SpawnStates.Unspawned;

            StopAnticAudio(true);
            RemovePreLoadEventListeners();
            RemovePostLoadEventListeners();
            EventSpawnCombatActor.Trigger(this, GetActorGuid(), SpawnStates.Unspawned);

            m_HasInitialized = false;
        }

        /// <summary>
        /// MoveToRank indexes these lists directly, so an empty list would throw at
        /// moveCurves[curveIndex].
        /// </summary>
        void OnValidate()
        {
            ValidateUtils.AtLeastOne("m_ChangeRankForwardCurves", m_ChangeRankForwardCurves.Count);
            ValidateUtils.AtLeastOne("m_ChangeRankBackCurves", m_ChangeRankBackCurves.Count);
        }

        /// <summary>
        /// Per-frame order: advance any rank move, resolve a pending deaths door state, track skill
        /// timeline blending, apply queued token changes, and keep token material weight in step
        /// with the zoom.
        /// </summary>
        void Update()
        {
            UpdateMoveRoutine();

            // After MAX_STATUS_CHANGE_TIME the state is forced. The wait ends once the animator is
            // in the idle state, or lacks it entirely, and the int then moves to DEATHS_DOOR_IDLE.
            if (m_ChangingStatusAnimatorStateHash != -1)
            {
                if (Time.time - m_ChangingStatusStartTime > MAX_STATUS_CHANGE_TIME)
                {
                    Debug.LogError($"{name} has not finished their status change animation in {MAX_STATUS_CHANGE_TIME} seconds. Forcing them into state.", gameObject);
                    CachedActorBhv.SetAnimatorState(m_ChangingStatusAnimatorStateHash, 0F);
                }
                if (!CachedActorBhv.HasAnimatorState(m_ChangingStatusAnimatorStateHash) ||
                     CachedActorBhv.IsInAnimatorState(m_ChangingStatusAnimatorStateHash))
                {
                    m_ChangingStatusAnimatorStateHash = -1;
                    CachedActorBhv.AttemptAnimatorSetInt(STATUS_DEATHS_DOOR, (int) AnimatorDeathsDoor.DEATHS_DOOR_IDLE);
                }
            }

            // The 0.9 threshold is crossed twice: once on the way up, when the timeline takes
            // over, and once on the way down. Deaths door is re-enabled only after the second
            // crossing, so it cannot cut into a skill timeline.
            switch (m_CheckForTimelineBlendOut)
            {
                case BlendOutCheckState.WaitForTimelineStart:
                    if (CachedActorBhv.GetAnimatorWeightFromPlayableDirector() > .9f)
                        m_CheckForTimelineBlendOut = BlendOutCheckState.WaitForTimelineBlendOut;
                    break;
                case BlendOutCheckState.WaitForTimelineBlendOut:
                    if (CachedActorBhv.GetAnimatorWeightFromPlayableDirector() < .9f)
                    {
                        m_CheckForTimelineBlendOut = BlendOutCheckState.None;
                        SafeEnableDeathsDoorTransition();
                    }
                    break;
            }

            // Token work is deferred while zoomed in, since CanUpdateTokenAnimation requires
            // IsInLine. The flag stays set, so the changes apply once the actor is back in line.
            if (CanUpdateTokenAnimation())
            {
                UpdateTokenAnimation();
                m_UpdateTokenAnimations = false;
            }

            // Vfx lag behind when zooming in and it looks wrong,
            // so if we are zooming in, match the vfx tween with the zoom in tween (aka make the vfx transition out while being zoomed in)
            if (!IsInLine)
                SetTokenMaterialPropertyWeight(1 - m_ZoomTween.Progress);
        }

        /// <summary>
        /// These two are needed before the actor is loaded, so transform queries can be answered
        /// and rank changes recorded early. In edit mode nothing is added and the flag stays false.
        /// </summary>
        private void AddPreLoadEventListeners()
        {
            if (!Application.IsPlaying(this))
                return;

            EventManager.AddListener<QueryActorTransform>(HandleQueryActorTransform);
            EventManager.AddListener<EventTeamPositionChange>(HandleEventRankChange);
            m_ArePreloadEventsSubscribed = true;
        }

        /// <summary>
        /// Registered only after the spacer is bound, because many of these handlers touch
        /// m_InLineSpacingElement, the animator or the actor instance. The extra arguments on some
        /// calls set a listener priority.
        /// </summary>
        private void AddPostLoadEventListeners()
        {
            if (!Application.IsPlaying(this))
                return;

            EventManager.AddListener<EventActorChangeClass>(HandleActorChangeClassEvent, false, 1000);
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeath);
            EventManager.AddListener<EventActorCapture>(HandleEventActorCapture);
            EventManager.AddListener<EventBattleResult>(HandleBattleResult, false, 1000);
            EventManager.AddListener<EventActorStatusChanged>(HandleEventActorStatusChanged);
            EventManager.AddListener<EventActorSurviveDeathsDoor>(HandleEventActorSurviveDeathsDoor);
            EventManager.AddListener<EventActOutApplied>(HandleEventActOutApplied, false, -1000);
            EventManager.AddListener<EventAnimatorTrigger>(Handle_EventAnimatorTrigger);
            EventManager.AddListener<EventBark>(Handle_EventBark);
            EventManager.AddListener<EventBattlePass>(HandleEventBattlePass, false, -1000);
            EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults, false, -1000);
            EventManager.AddListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
            EventManager.AddListener<EventTokenAdded>(HandleEventTokenAdded);
            EventManager.AddListener<EventTokenConsumed>(HandleEventTokenConsumed);
            EventManager.AddListener<EventTokenRemoved>(HandleEventTokenRemoved);
            EventManager.AddListener<EventTokenReplaced>(HandleEventTokenReplaced);
            EventManager.AddListener<EventRankLockedTokensChanged>(HandleEventRankLockedTokensChanged);
            EventManager.AddListener<EventSummonReplace>(HandleEventSummonReplace);
            EventManager.AddListener<EventActorRemove>(HandleEventActorRemove);
            EventManager.AddListener<QueryGetCombatActorBhv>(HandleQueryCombatActorBhv);

            m_ArePostloadEventsSubscribed = true;
        }

        /// <summary>
        /// The flag check makes this idempotent, since both RemoveFromTeamPosition and OnDestroy
        /// call it.
        /// </summary>
        private void RemovePreLoadEventListeners()
        {
            if (!m_ArePreloadEventsSubscribed)
                return;

            EventManager.RemoveListener<QueryActorTransform>(HandleQueryActorTransform);
            EventManager.RemoveListener<EventTeamPositionChange>(HandleEventRankChange);
            m_ArePreloadEventsSubscribed = false;
        }

        private void RemovePostLoadEventListeners()
        {
            if (!m_ArePostloadEventsSubscribed)
                return;

            EventManager.RemoveListener<EventActorChangeClass>(HandleActorChangeClassEvent);
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
            EventManager.RemoveListener<EventActorCapture>(HandleEventActorCapture);
            EventManager.RemoveListener<EventBattleResult>(HandleBattleResult);
            EventManager.RemoveListener<EventActorStatusChanged>(HandleEventActorStatusChanged);
            EventManager.RemoveListener<EventActorSurviveDeathsDoor>(HandleEventActorSurviveDeathsDoor);
            EventManager.RemoveListener<EventActOutApplied>(HandleEventActOutApplied);
            EventManager.RemoveListener<EventAnimatorTrigger>(Handle_EventAnimatorTrigger);
            EventManager.RemoveListener<EventBark>(Handle_EventBark);
            EventManager.RemoveListener<EventBattlePass>(HandleEventBattlePass);
            EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
            EventManager.RemoveListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.RemoveListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
            EventManager.RemoveListener<EventTokenAdded>(HandleEventTokenAdded);
            EventManager.RemoveListener<EventTokenConsumed>(HandleEventTokenConsumed);
            EventManager.RemoveListener<EventTokenRemoved>(HandleEventTokenRemoved);
            EventManager.RemoveListener<EventTokenReplaced>(HandleEventTokenReplaced);
            EventManager.RemoveListener<EventRankLockedTokensChanged>(HandleEventRankLockedTokensChanged);
            EventManager.RemoveListener<EventSummonReplace>(HandleEventSummonReplace);
            EventManager.RemoveListener<EventActorRemove>(HandleEventActorRemove);
            EventManager.RemoveListener<QueryGetCombatActorBhv>(HandleQueryCombatActorBhv);
            m_ArePostloadEventsSubscribed = false;
        }

        /// <summary>
        /// Gives back everything borrowed from the layout: three depth-sorter overrides, the zoom
        /// spacer if one is held, and the in-line spacer. Afterwards CurrentRank returns -1 and
        /// UpdateMoveRoutine stops doing anything.
        /// </summary>
        private void RemoveFromTeamPosition()
        {
            if (m_InLineSpacingElement == null)
                return;

            m_DepthSorterBhv.RemoveOverride(
                DepthSorterBhv.SortingGroupType.InLine,
                this
            );
            m_DepthSorterBhv.RemoveOverride(
                DepthSorterBhv.SortingGroupType.SkillZoom,
                this
            );
            m_DepthSorterBhv.RemoveOverride(
                DepthSorterBhv.SortingGroupType.CharacterZoom,
                this
            );

            // Only when zoomed in are the two references different objects. If they are the same,
            // returning the element once below is enough.
            if (m_InLineSpacingElement != m_TargetSpacingElement)
            {
                m_TargetSpacingElement.OnUpdate -= Handle_InitialActorSpacingLayout;
                m_TargetSpacingElement.OnUpdate -= Handle_SpacerUpdateAfterZoomIn;
                m_TargetSpacingElement.ParentLayout.Area.ReturnElement(m_TargetSpacingElement);
            }
            m_InLineSpacingElement.OnUpdate -= Handle_InitialActorSpacingLayout;
            m_InLineSpacingElement.ParentLayout.Area.ReturnElement(m_InLineSpacingElement);

            m_TargetSpacingElement = m_InLineSpacingElement = null;

            RemovePreLoadEventListeners();
            RemovePostLoadEventListeners();
        }

        /// <summary>
        /// StartKill calls this with isStart true. OnDeathAnimationCompleted calls it with false
        /// after switching to the death class.
        /// </summary>
        void SendOnKillEvent(ResourceActor dyingActor, ResourceActor deathActor, bool isStart)
        {
            foreach (IOnKill killComponent in m_OnKillComponents)
            {
                if (isStart)
                    killComponent.StartKill(dyingActor, deathActor);
                else
                    killComponent.EndKill(dyingActor, deathActor);
            }
        }

        /// <summary>
        /// On selection it clears any pending use_skill trigger and stops the previous antic sound.
        /// For anticipation skills it fires "select_skill_" plus the skill's select id and starts
        /// the antic audio. On deselection it only fires deselect_skill.
        /// </summary>
        void HandleEventSkillSelectionChanged(EventSkillSelectionChanged evt)
        {
            if (evt.m_ActorGuid != m_ActorGuid)
                return;

            if(evt.m_IsSelected)
            {
                CachedActorBhv.ResetAnimatorTrigger(ANIMATOR_TRIGGERS_USE_SKILL);
                StopAnticAudio(true);
                var useTrigger = false;

                var skill = ResourceDatabaseSkills.Instance.GetResource(evt.m_SkillId) as ResourceZoomInSkill;
                if (skill != null && skill.m_Anticipation)
                {
                    string skillTriggerName = "select_skill_" + skill.GetSelectSkillId();
                    useTrigger = CachedActorBhv.AttemptAnimatorTrigger(skillTriggerName, false);

                    var path = AudioPathUtils.MakeActorSkillEventRef(m_ActorGuid, skill, SkillAudioPresentationType.Antic, CurrentResource);
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                        path,
                        transform, 
                        ref m_anticAudioInst);
                }
                // Handles switching from one selected skill to another. If the new skill fired no
                // select trigger, the old pose is cancelled through the cancel trigger, or by
                // blending to idle over 0.25 s when the animator lacks that trigger.
                if (m_SkillSelected != null && !useTrigger && !CachedActorBhv.AttemptAnimatorTrigger(ANIMATOR_TRIGGERS_CANCEL_SKILL_SELECTION, false))
                    CachedActorBhv.SetIdleAnimatorState(.25F);

                // Stored even when the cast fails and skill is null, so after selecting a
                // non-zoom-in skill the next selection does not cancel anything.
                m_SkillSelected = skill;
            }
            else
            {
                var skillTriggerName = "deselect_skill";
                CachedActorBhv.AttemptAnimatorTrigger(skillTriggerName, false);
            }
        }

        /// <summary>
        /// Passing the turn ends this actor's anticipation, including one-shot antic sounds.
        /// </summary>
        void HandleEventBattlePass(EventBattlePass evt)
        {
            if (evt.m_ActorGuid != m_ActorGuid)
                return;

            StopAnticAudio(true);
        }

        /// <summary>
        /// The performer's antic sound stops once its skill results are finalized.
        /// </summary>
        void HandleEventSkillFinalizeResults(EventSkillFinalizeResults evt)
        {
            if (evt.m_PerformerGuid != m_ActorGuid)
                return;

            StopAnticAudio(true);
        }

        /// <summary>
        /// Fires on every actor. The current actor gets the performer prefix. For a state whose
        /// enum name prints as Foo, the others receive "battle_state_foo" and the performer
        /// receives "battle_state_performer_foo".
        /// </summary>
        void HandleEventBattleStateChanged(EventBattleStateChanged battleStateChangedEvent)
        {
            var actorPrefix = battleStateChangedEvent.m_CurrentActorActorGuid == m_ActorGuid ? "battle_state_performer_" : "battle_state_";
            var triggerTag = actorPrefix + battleStateChangedEvent.m_ToBattleState.ToString().ToLowerInvariant();

            CachedActorBhv.AttemptAnimatorTrigger(triggerTag, false);
        }

        void HandleEventActorStatusChanged(EventActorStatusChanged actorStatusChangedEvent)
        {
            if (actorStatusChangedEvent.m_ActorGuid != m_ActorGuid)
                return;

            SetActorStatusAnimation(actorStatusChangedEvent.m_ActorStatusType, actorStatusChangedEvent.m_IsActive);
        }

        void HandleEventActorSurviveDeathsDoor(EventActorSurviveDeathsDoor actorSurviveDeathsDoor)
        {
            if (actorSurviveDeathsDoor.m_ActorGuid != m_ActorGuid)
                return;

            CachedActorBhv.AttemptAnimatorTrigger("survive_deaths_door",false);
        }

        /// <summary>
        /// Not filtered by guid. Every actor that has a selected skill stops its antic audio when
        /// an act-out clears skill selection.
        /// </summary>
        void HandleEventActOutApplied(EventActOutApplied evt)
        {
            ActorInstance instance = CachedActorBhv.ActorInstance;
            if (instance == null)
                return;

            if (evt.m_SourceActOut.Definition.m_Type.m_IsClearSkillSelection && !string.IsNullOrEmpty(instance.SelectedSkillId))
            {
                StopAnticAudio(true);
            }
        }

        /// <summary>
        /// This actor's own rank change schedules an animated slide without a performer zoom. A
        /// teammate's change only flags a re-layout, so this actor slides if its spacer shifts.
        /// </summary>
        void HandleEventRankChange(EventTeamPositionChange teamPositionChangeEvent)
        {
            if (teamPositionChangeEvent.m_ActorGuid == m_ActorGuid)
            {
                Debug.Log($"{name}:{m_ActorGuid} Scheduling rank change from {teamPositionChangeEvent.m_PreviousTeamPosition} to {teamPositionChangeEvent.m_NewTeamPosition}");
                SetMoveTargetTeamPosition(teamPositionChangeEvent.m_NewTeamPosition, false, true);
            }
            else if (teamPositionChangeEvent.m_TeamIndex == ActorTeamIndex)
            {
                m_MoveNeedsToChangeRank = true;
            }
        }

        /// <summary>
        /// For this actor it swaps the visual class and, in the callback, plays any class-change
        /// spawn timeline, replays every status animation and re-enables deaths door. For any
        /// member of this team whose size changes, it also flags a rank re-layout.
        /// </summary>
        void HandleActorChangeClassEvent(EventActorChangeClass actorChangeClassEvent)
        {
            ActorDataClass previousActorClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(actorChangeClassEvent.m_PreviousActorClassId);
            ActorDataClass newActorClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(actorChangeClassEvent.m_NewActorClassId);

            if (actorChangeClassEvent.m_ActorGuid == m_ActorGuid)
            {
                if (actorChangeClassEvent.m_UpdateVisuals)
                {
                    // The class change tries to set a death timeline unless the change came from a
                    // skill.
                    var attemptToSetDeathTimeline = actorChangeClassEvent.m_SourceType != SourceType.SKILL;
                    m_CachedActorBhv.ChangeClass(actorChangeClassEvent.m_NewActorClassId, attemptToSetDeathTimeline, (newResourceActor) =>
                    {
                        if (newResourceActor.m_SpawnOnClassChangeTimeline != null)
                        {
                            ForceDetachArenaControlTrack();
                            CachedActorBhv.PlayTimelineAsset(newResourceActor.m_SpawnOnClassChangeTimeline, DirectorWrapMode.None);
                        }

                        if (actorChangeClassEvent.m_UpdateVisuals)
                        {
                            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
                            // Walks every status index from last to first, casting each index to
                            // ActorStatusType, so the animator reflects the instance's statuses on
                            // the new art.
                            for (var i = actor.Statuses.Length - 1; i > -1; i--)
                            {
                                SetActorStatusAnimation(CustomEnum<ActorStatusType>.Cast(i), actor.Statuses[i]);
                            }
                        }
                        SafeEnableDeathsDoorTransition();
                    });
                }

                // Assumes PostLoadInitialize has bound the spacer. The new class size is copied so
                // the layout reserves the right width.
                if (newActorClass != null && m_InLineSpacingElement.Size != newActorClass.m_Size)
                {
                    m_InLineSpacingElement.Size = newActorClass.m_Size;
                }
            }

            if (previousActorClass != null && newActorClass != null && previousActorClass.m_Size != newActorClass.m_Size && actorChangeClassEvent.m_ActorTeamIndex == ActorInstance.TeamIndex)
            {
                m_MoveNeedsToChangeRank = true;
            }
        }

        /// <summary>
        /// Ignores death types that are not valid inline. A kill starts only for this actor, when
        /// its resource name matches the dying data id or the death type is CHAIN, and only once.
        /// killedCompleteTeam is passed as false.
        /// </summary>
        void HandleEventActorDeath(EventActorDeath actorDeathEvent)
        {
            if (!actorDeathEvent.m_DeathType.m_IsInlineDeathValid)
                return;

            // Track actor death
            if (m_ActorGuid == actorDeathEvent.m_DyingActorGuid)
            {
                if (actorDeathEvent.m_DeathType.m_DeathPresentationType == DeathPresentationType.InLineZoomIn && CurrentResource.m_SupportsInLineDeathZoomIn)
                {
                }
                else if (ActorDataId == actorDeathEvent.m_DyingActorDataId || actorDeathEvent.m_DeathType == DeathType.CHAIN)
                {
                    if (!m_KillTriggered)
                    {
                        StartKill(actorDeathEvent.m_IsDeathClassValid, false, actorDeathEvent.m_DeathType);
                    }
                }
            }

        }

        /// <summary>
        /// A captured actor leaves combat. Its GameObject is still destroyed, but the remove event
        /// carries shouldDestroy false.
        /// </summary>
        void HandleEventActorCapture(EventActorCapture actorCaptureEvent)
        {
            if (m_ActorGuid == actorCaptureEvent.m_CapturedActorGuid)
                RemoveFromCombat(false);
        }

        void Handle_EventAnimatorTrigger(EventAnimatorTrigger evt)
        {
            if (evt.m_ActorGuid != m_ActorGuid)
                return;

            CachedActorBhv.AttemptAnimatorTrigger(evt.TriggerName, false);
        }

        /// <summary>
        /// Instant barks run at once. Others are queued in m_UnresolvedPresentationRoutines until
        /// the next presentation state change passes them to CombatPresentationBhv.
        /// </summary>
        void Handle_EventBark(EventBark evt)
        {
            if (evt.m_ActorGuid != m_ActorGuid)
                return;

            if (evt.m_IsInstant)
            {
                StartCoroutine(DoBark());
            }
            else
            {
                m_UnresolvedPresentationRoutines.Add(new CombatPresentationRoutine(DoBark(),
                    $"{name} barks", gameObject, 30, false, false));
            }
            
            // Skips actors that are no longer living. It clears stale bark triggers, spawns the
            // bark, waits each frame until the bark is no longer alive, then fires bark_exit.
            IEnumerator DoBark()
            {
                if (CachedActorBhv.ActorInstance != null && CachedActorBhv.ActorInstance.IsLiving)
                {
                    ResetBarkTriggers();
                    BarkInstanceBhv barkInstance = SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.SpawnBark(
                        CachedActorBhv.ActorInstance.m_ActorGuid,
                        evt.m_BarkKey,
                        evt.m_BarkDisplayType,
                        evt.m_SourceType,
                        evt.m_SourceId,
                        new EventReference()
                    );
                    while (barkInstance.IsAlive)
                    {
                        yield return null;
                    }
                    CachedActorBhv.AttemptAnimatorTrigger(ANIMATOR_TRIGGERS_BARK_EXIT, false);
                }
            }
        }

        /// <summary>
        /// Subscribed to spacer updates so that layout recalculations reposition the actor or
        /// retarget the zoom tween.
        /// </summary>
        void Handle_InitialActorSpacingLayout(ActorSpacingElement element)
        {
            UpdatePositionFromSpacingElement();
        }

        /// <summary>
        /// Every CombatActorBhv sees the query, and only the one with the matching guid fills it
        /// in.
        /// </summary>
        void HandleQueryCombatActorBhv(QueryGetCombatActorBhv query)
        {
            if (query.ActorGuid == m_ActorGuid)
            {
                query.CombatActorBhv = this;
            }
        }

        void HandleQueryActorTransform(QueryActorTransform actorTransformQuery)
        {
            if (m_ActorGuid == actorTransformQuery.m_ActorGuid)
            {
                actorTransformQuery.SetFromCombatActor(this);
            }
        }

        /// <summary>
        /// Token events only mark the state dirty. Update does the actual work once per frame,
        /// however many events arrive.
        /// </summary>
        void HandleEventTokenAdded(EventTokenAdded tokenAddedEvent)
        {
            if (m_ActorGuid == tokenAddedEvent.m_ActorGuid)
                m_UpdateTokenAnimations = true;
        }

        void HandleEventTokenRemoved(EventTokenRemoved tokenRemovedEvent)
        {
            if (m_ActorGuid == tokenRemovedEvent.Actor.m_ActorGuid)
                m_UpdateTokenAnimations = true;
        }

        void HandleEventTokenReplaced(EventTokenReplaced tokenReplacedEvent)
        {
            if (m_ActorGuid == tokenReplacedEvent.m_ActorGuid)
                m_UpdateTokenAnimations = true;
        }

        void HandleEventRankLockedTokensChanged(EventRankLockedTokensChanged rankLockedTokensChangedEvent)
        {
            if (m_ActorGuid == rankLockedTokensChangedEvent.m_ActorGuid)
                m_UpdateTokenAnimations = true;
        }

        void HandleEventSummonReplace(EventSummonReplace summonReplaceEvent)
        {
            if (m_ActorGuid == summonReplaceEvent.m_ActorGuid)
            {
                RemoveFromCombat(true);
            }
        }

        /// <summary>
        /// A proxy removes itself when the actor it proxies is removed. This relies on ProxyTarget
        /// being set whenever IsProxy is true.
        /// </summary>
        void HandleEventActorRemove(EventActorRemove removeActorEvent)
        {
            if (CachedActorBhv.IsProxy && CachedActorBhv.ProxyTarget.GetActorGuid() == removeActorEvent.m_ActorGuid)
            {
                RemoveFromCombat(true);
            }
        }

        void HandleEventTokenConsumed(EventTokenConsumed tokenConsumedEvent)
        {
            if (m_ActorGuid == tokenConsumedEvent.m_ActorGuid)
                m_UpdateTokenAnimations = true;
        }

        /// <summary>
        /// Decides victory from the result and the team. Heroes win when the battle sequence is
        /// complete, and enemies win when it is not. For example, an enemy-team actor with an
        /// incomplete sequence counts as victorious. A tagged end timeline is preferred, otherwise
        /// an isVictory or isDefeat trigger fires.
        /// </summary>
        void HandleBattleResult(EventBattleResult evtBattleResult)
        {
            // Make certain to prevent the character from activating the 
            // animator if they're not alive
            if (!(ActorInstance.IsLiving))
            {
                return;
            }

            bool isVictory = (evtBattleResult.m_BattleResult.IsBattleSequenceComplete && ActorTeamIndex == BattleTeams.HERO_TEAM_INDEX ||
                              !evtBattleResult.m_BattleResult.IsBattleSequenceComplete &&  ActorTeamIndex == BattleTeams.ENEMY_TEAM_INDEX); 

            var endTimelineData = CachedActorBhv.CurrentResource.GetCombatEndTimelineByTag(isVictory ? "victory" : "defeat");
            if (endTimelineData != null)
            {
                WillPlayEndTimeline = true;
                StartCoroutine(WaitToPlayEndAnimation(endTimelineData));
            }
            else
            {
                CachedActorBhv.AttemptAnimatorTrigger(isVictory ? "isVictory" : "isDefeat", false);
            }
        }

        /// <summary>
        /// Optionally waits for the actor's running timelines to finish and ends any active skill.
        /// It then stops the parent presentation director and, one frame later, plays the end
        /// timeline in Hold mode. WillPlayEndTimeline is cleared only at that point.
        /// </summary>
        IEnumerator WaitToPlayEndAnimation(ResourceActor.TaggedTimelineData endTimelineData)
        {
            if (endTimelineData.WaitForOtherTimelines)
            {
                while (CachedActorBhv.IsTimelinePlaying)
                    yield return null;
            }

            if (CurrentSkillPresentation != null)
            {
                EndSkill();
            }
            // Assumes a CombatPresentationBhv with a PlayableDirector sits above this actor.
            GetComponentInParent<CombatPresentationBhv>().GetComponent<PlayableDirector>().Stop();
            StartCoroutine(CoroutineUtil.WaitAFrame(() =>
            {
                CachedActorBhv.PlayTimelineAsset(endTimelineData.Timeline, DirectorWrapMode.Hold, false);
                WillPlayEndTimeline = false;
            }));
        }

        /// <summary>
        /// First of the two setup calls. The guid must be stored before the listeners are added,
        /// because the handlers filter on it.
        /// </summary>
        public void PreLoadInitialize(uint actorGuid, bool isSummonWave)
        {
            m_ActorGuid = actorGuid;
            m_IsFromWaveSummon = isSummonWave;
            AddPreLoadEventListeners();
        }

        /// <summary>
        /// Second setup call. It binds the spacer as both the in-line and the target element, so
        /// the actor starts in line, then caches components and sets the shadow and depth
        /// overrides. m_HasInitialized is set before the play-mode-only part, so an edit-mode
        /// preview is still cleaned up in OnDestroy.
        /// </summary>
        public void PostLoadInitialize(ActorSpacingElement spacingElement, bool playSpawnAnimation)
        {
            // Make sure we're enabled.
            enabled = true;

            m_TargetSpacingElement = m_InLineSpacingElement = spacingElement;

            // Keeps a move request that was recorded before loading, if there is one.
            if (m_MoveTargetTeamPosition == -1)
            {
                m_MoveTargetTeamPosition = m_InLineSpacingElement.Rank;
            }

            // Someone summoned a character from a summon, we want to use this to make the summon look like the character itself
            m_InLineSpacingElement.Size = Size;

            // Resetting to -1 lets UpdatePositionFromSpacingElement snap the actor into place
            // instead of animating it, and blocks SetMoveTargetTeamPosition until that first
            // placement.
            m_LastInLineSortingOrder = -1;
            m_InLineSpacingElement.OnUpdate += Handle_InitialActorSpacingLayout;
            // A spacer already laid out is used right away. A dirty one triggers
            // Handle_InitialActorSpacingLayout once its layout runs.
            if (!m_InLineSpacingElement.IsDirty)
            {
                UpdatePositionFromSpacingElement();
            }

            ActorTeamIndex = m_InLineSpacingElement.ParentLayout.TeamLayout.TeamIndex;
            spacingElement.name = $"{name} Spacer";

            m_ZoomTween = GetComponent<TweenPosition>();
            // Disabled at progress 0, which is the in-line end of the zoom.
            m_ZoomTween.enabled = false;
            m_ZoomTween.Progress = 0F;

            m_CachedActorBhv = GetComponent<ActorBhv>();

            m_PpVolumes = new List<Volume>(GetComponentsInChildren<Volume>(true));

            ResetVolumes();
            ResetKillAnimation();
            m_HasSentActorRemoveEvent = false;
            m_MaterialPropertyBhvs = GetComponentsInChildren<MaterialPropertyBhv>(true);

            // Set Actor Team Position for Shader effects
            SetTeamPositionMaterialProperties();
            m_HasInitialized = true;

            if (!Application.isPlaying)
            {
                return;
            }

            // Decides whether the actor is shown now or waits for PlaySpawnAnimation. It must run
            // before listeners and the spawn event, since it sets SpawnState.
            OnClassStateLoaded(playSpawnAnimation);

            m_AnimationTokenIdsAdded = new List<string>();
            AddPostLoadEventListeners();

            // Announces either WaitingToSpawn or Spawned, as chosen just above.
            EventSpawnCombatActor.Trigger(this, m_ActorGuid, SpawnState);
            // Forces a first token sync on the next Update in line.
            m_UpdateTokenAnimations = true;
        }

        private ActorInstance GetActorData()
        {
            return
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(
                    m_ActorGuid);
        }

        /// <summary>
        /// Skill, ActOut and InLineZoomIn start at 1, already at the zoom spot. Stress and None
        /// start at 0, from the in-line position.
        /// </summary>
        private float GetStartingZoomInTweenValue(ZoomInType zoomInType)
        {
            switch (zoomInType)
            {
                case ZoomInType.Skill: return 1;
                case ZoomInType.Stress: return 0;
                case ZoomInType.ActOut: return 1;
                case ZoomInType.InLineZoomIn: return 1;
            }
            return 0;
        }

        /// <summary>
        /// Only records the request, and the next Update applies it. A second call before then
        /// overwrites the first, and calls are ignored until the actor has been placed once.
        /// </summary>
        public void SetMoveTargetTeamPosition(int moveTargetTeamPosition, bool moveIsPerformerZoomIn, bool movePlaySlideAnimation = true)
        {
            if (m_LastInLineSortingOrder == -1)
                return;

            m_MoveNeedsToChangeRank = true;
            m_MoveTargetTeamPosition = moveTargetTeamPosition;
            m_MoveIsPerformerZoomIn = moveIsPerformerZoomIn;
            m_MovePlaySlideAnimation = movePlaySlideAnimation;
        }

        /// <summary>
        /// A pending request sets the spacer's rank and replaces any running routine with a
        /// performer reposition or an animated move. One MoveNext runs per frame. When no routine
        /// runs and the actor is in line, a moved spacer is followed by snapping.
        /// </summary>
        private void UpdateMoveRoutine()
        {
            if (m_InLineSpacingElement == null)
                return;

            if (NeedsToChangeRank)
            {
                // Changing the rank makes the layout recompute. Both routines wait for
                // IsDirtyOrParentDirty to clear before reading positions.
                m_InLineSpacingElement.Rank = m_MoveTargetTeamPosition;

                if (IsChangingRank)
                {
                    m_MoveRoutine = null;
                }
                if (m_MoveIsPerformerZoomIn)
                {
                    m_MoveRoutine = SetPositionFromRank();
                }
                else
                {
                    m_MoveRoutine = MoveToRank(m_MovePlaySlideAnimation);
                }
                m_MoveNeedsToChangeRank = false;
            }
            if (m_MoveRoutine != null)
            {
                if (!m_MoveRoutine.MoveNext())
                {
                    m_MoveRoutine = null;
                }
            }
            else if (IsInLine && m_InLineSpacingElement.PositionIsDirty)
            {
                transform.position = m_InLineSpacingElement.transform.position;
                m_InLineSpacingElement.PositionIsDirty = false;
            }
        }

        /// <summary>
        /// Waits until both spacers are laid out, then retargets the zoom tween endpoints. If the
        /// tween is still essentially at the in-line end (below 0.01), the actor is placed
        /// directly. The sorting order is recorded as the baseline for the next MoveToRank.
        /// </summary>
        private IEnumerator SetPositionFromRank()
        {
            while (m_InLineSpacingElement.IsDirtyOrParentDirty || m_TargetSpacingElement.IsDirtyOrParentDirty)
            {
                yield return null;
            }
            m_ZoomTween.From = m_InLineSpacingElement.transform.position;
            m_ZoomTween.To = m_TargetSpacingElement.transform.position;

            if (m_ZoomTween.Progress < .01F)
            {
                transform.position = m_InLineSpacingElement.transform.position;
                m_InLineSpacingElement.PositionIsDirty = false;
            }
            m_LastInLineSortingOrder = m_InLineSpacingElement.SortingOrder;
        }

        /// <summary>
        /// Waits until the layout is settled and the zoom has returned below 0.01, then turns the
        /// tween off. The actor is animated along a curve only when it is more than about 0.32
        /// units away (squared distance above 0.1), otherwise it just snaps.
        /// </summary>
        private IEnumerator MoveToRank(bool playSlideAnimation)
        {
            while (m_InLineSpacingElement.IsDirtyOrParentDirty || m_ZoomTween.Progress > .01F)
            {
                yield return null;
            }
            if (m_ZoomTween.enabled)
            {
                m_ZoomTween.enabled = false;
                m_ZoomTween.Progress = 0F;
            }
            if (Vector3.SqrMagnitude(m_InLineSpacingElement.transform.position - transform.position) > .1F)
            {
                // Example: the sorting order changes from 2 to 5, so the difference is 3 and the
                // back curves are used at index min(3, count) - 1, which is 1 when there are two
                // curves. A zero or negative difference uses forward curve 0.
                var sortingOrderDif = m_InLineSpacingElement.SortingOrder - m_LastInLineSortingOrder;
                var moveCurves = sortingOrderDif > 0 ? m_ChangeRankBackCurves : m_ChangeRankForwardCurves;
                var curveIndex = 0;
                if (sortingOrderDif > 0)
                {
                    curveIndex = System.Math.Min(System.Math.Abs(sortingOrderDif), moveCurves.Count) - 1;
                }
                var originalPosition = transform.position;
                var moveCurve = moveCurves[curveIndex];

                //Cancel idle
                if (playSlideAnimation && sortingOrderDif != 0)
                {
                    CachedActorBhv.AttemptAnimatorTrigger(sortingOrderDif > 0 ? "slide_backward" : "slide_forward", false);
                    m_TargetPositionAnimationTrigger = "slide_complete";
                }

                var source = CurrentResource;
                EventReference eventRef;
                if(!source.m_switchPositionOverrideSfxEventRef.IsNull)
                {
                    eventRef = source.m_switchPositionOverrideSfxEventRef;
                }
                else
                {
                    eventRef = AudioPathsBhv.ActorChangePosition;
                }

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef, transform);
                 
                var currentTime = 0.0F;
                var moveCurveDuration = moveCurve.GetDuration();
                // The offset is recomputed each frame from the spacer's live position, so a spacer
                // that moves mid-slide is still followed. A curve value of 0 keeps the start
                // position and 1 reaches the spacer. Time advances after each yield.
                while (currentTime < moveCurveDuration)
                {
                    // RemoveFromTeamPosition nulls the spacer, which ends the move without the
                    // final snap.
                    if (m_InLineSpacingElement == null)
                        yield break;

                    var curveValue = moveCurve.Evaluate(currentTime);
                    var lastDifference = (m_InLineSpacingElement.transform.position - originalPosition);
                    transform.position = (Vector3)originalPosition + (Vector3)lastDifference * curveValue;
                    yield return null;
                    currentTime += Time.deltaTime;
                }

                // The completion trigger fires only if the curve had a duration and no kill is
                // under way, then it is cleared so it cannot fire twice.
                if (moveCurveDuration > 0 && !m_KillTriggered && !string.IsNullOrEmpty(m_TargetPositionAnimationTrigger))
                {
                    CachedActorBhv.AttemptAnimatorTrigger(m_TargetPositionAnimationTrigger, false);
                    m_TargetPositionAnimationTrigger = null;
                }
            }

            // The final snap lands exactly on the spacer, whatever value the curve ends at.
            transform.position = m_InLineSpacingElement.transform.position;
            m_InLineSpacingElement.PositionIsDirty = false;
            m_LastInLineSortingOrder = m_InLineSpacingElement.SortingOrder;
        }

        /// <summary>
        /// Used for Detach deaths before the death timeline starts. The actor gives up its team
        /// slot, leaves its parent, and announces removal with shouldDestroy true.
        /// </summary>
        void DeathDetach()
        {
            RemoveFromTeamPosition();
            transform.parent = null;
            SendActorRemoveEvent(true);
        }

        /// <summary>
        /// Wave summons get the wave spawn sound, or the resource's override, unless the resource
        /// disables it. Other spawns get a sound anchored on the actor's transform unless the
        /// combat was loaded from STORY_HERO. With no sound chosen it only logs.
        /// </summary>
        void HandleSpawnVfxSfx(bool isWave)
        {
            var combatScenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
            if (combatScenarioData == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Missing CombatScenarioData for enemy spawn SFX.");
                return;
            }

            var actorInstance =
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(
                    m_ActorGuid);
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Missing {nameof(ActorInstance)} {m_ActorGuid} for enemy spawn SFX.");
                return;
            }

            EventReference eventRef = new EventReference();
            Transform soundAnchor = null;
            if (isWave)
            {
                var source = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance.ActorDataId);
                if (!source.m_disableWaveSpawnSfx)
                {
                    // If we spawned the enemy as part of a wave/reinforcements in the middle of combat,
                    // we should play a more contextually significant sfx
                    eventRef = AudioPathsBhv.EnemyWaveSpawn;
                    if (!source.m_waveSpawnOverrideSfxEventRef.IsNull)
                    {
                        eventRef = source.m_waveSpawnOverrideSfxEventRef;
                    }
                }
            }
            else
            {
                if (combatScenarioData.m_LoadedFrom != CombatSource.STORY_HERO)
                {
                    eventRef = AudioPathsBhv.CultistSpawn;
                    soundAnchor = QueryActorTransform.Trigger(m_ActorGuid).Transform;
                }
            }

            if (eventRef.IsNull)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"No enemy spawn SFX for {actorInstance.ActorDataId} (probably in a hero story).");
                return;
            }
            // Ignore playing sfx if it's already playing.
            // This fixes issues with providing enemy wave vfx resources.
            else if (isWave && AudioEventUtils.IsEventPlaying(eventRef))
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Ignoring enemy spawn SFX for {actorInstance.ActorDataId} since it's already playing.");
                return;
            }

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef, soundAnchor);
        }

        /// <summary>
        /// Only wave summons queue boss-appear narration, using the resource's tag. Nothing happens
        /// when the tag is empty, and the resource can opt out.
        /// </summary>
        void HandleSpawnVfxNarration(bool isWave)
        {
            ActorInstance actorInstance =
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                    $"Missing {nameof(ActorInstance)} {m_ActorGuid} for enemy spawn SFX.");
                return;
            }
            if (isWave)
            {
                ResourceActor actor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance.ActorDataId);
                string narrationTag = actor.m_bossAppearNarrationTag;
                if (!string.IsNullOrEmpty(narrationTag))
                {
                    if (actor.m_disableWaveSpawnNarration)
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                            $"Ignoring wave spawn narration for {actor.DataClassId}.", gameObject);
                        return;
                    }

                    IReadOnlyList<string> schemes = new List<string>() { narrationTag };
                    SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.BOSS_APPEAR, schemes);
                }
            }
        }

        // Timeline signal receivers

        public void OnSpawnAudioSignal()
        {
            // Timeline signal receiver for spawn audio. It plays the resource's spawn timeline
            // sound and, if flagged, switches to the final biome combat music.
            var actorInstance =
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
            var resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance.ActorDataId);

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(resourceActor.m_spawnTimelineSfxEventRef);

            if (resourceActor.m_playFinalBiomeCombatMusicOnSpawn)
            {
                SingletonMonoBehaviour<MusicMgrBhv>.Instance.PlayFinalBiomeCombatMusic();
            }
        }

        public void OnSpawnFinishedNarrationSignal()
        {
            // Queues boss-appear narration with the resource tag, plus the current battle
            // configuration id when one exists.
            var actorInstance =
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
            var actor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance.ActorDataId);
            string narrationTag = actor.m_bossAppearNarrationTag;

            if (!string.IsNullOrEmpty(narrationTag))
            {
                List<string> schemes = new List<string>() { narrationTag };
                var combatScenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
                if (combatScenarioData != null)
                {
                    var combatConfig = combatScenarioData.CurrentBattleConfiguration;
                    if (combatConfig != null)
                        schemes.Add(combatConfig.m_Id);
                }

                SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.BOSS_APPEAR, schemes);
            }
        }

        public void OnRiposteZoomOutAudioSignal()
        {
            // Each missing link in the chain, from skill presentation to zoom-in skill to
            // presentation component, logs an error and stops. Otherwise the riposte return sound
            // goes to CombatPresentationBhv to play.
            var actorDataId = CachedActorBhv.ActorInstance.ActorDataId;
            var skillPresentationData = CurrentSkillPresentation;
            if (skillPresentationData == null)
            {
                Debug.LogError(
                    $"Missing {nameof(SkillPresentationData)} for {actorDataId} riposte zoom out SFX.",
                    gameObject);
                return;
            }

            var skill = skillPresentationData.SkillResource;
            if (skill == null)
            {
                Debug.LogError(
                            $"Missing {nameof(ResourceSkillBase)} for {actorDataId} riposte zoom out SFX.",
                            gameObject);
                return;
            }

            var zoomInSkill = skill as ResourceZoomInSkill;
            if (zoomInSkill == null)
            {
                Debug.LogError(
                            $"Missing {nameof(ResourceZoomInSkill)} for {actorDataId} riposte zoom out SFX.",
                            gameObject);
                return;
            }

            var combatPresentation = gameObject.GetComponentInParent<CombatPresentationBhv>();
            if (combatPresentation == null)
            {
                Debug.LogError(
                            $"Missing {nameof(CombatPresentationBhv)} for {actorDataId} riposte zoom out SFX.",
                            gameObject);
                return;
            }

            combatPresentation.HandleActorRiposteReturnSfx(zoomInSkill.RiposteReturnSfx);
        }
        
        public void OnActOutSkillReturnAudioSignal()
        {
            // Same validation chain as the riposte signal, handing over the act-out return sound
            // instead.
            var actorDataId = CachedActorBhv.ActorInstance.ActorDataId;
            var skillPresentationData = CurrentSkillPresentation;
            if (skillPresentationData == null)
            {
                Debug.LogError(
                    $"Missing {nameof(SkillPresentationData)} for {actorDataId} act out zoom out SFX.",
                    gameObject);
                return;
            }
            
            var skill = skillPresentationData.SkillResource;
            if (skill == null)
            {
                Debug.LogError(
                    $"Missing {nameof(ResourceSkillBase)} for {actorDataId} act out zoom out SFX.",
                    gameObject);
                return;
            }
            
            var zoomInSkill = skill as ResourceZoomInSkill;
            if (zoomInSkill == null)
            {
                Debug.LogError(
                    $"Missing {nameof(ResourceZoomInSkill)} for {actorDataId} act out zoom out SFX.",
                    gameObject);
                return;
            }
            
            var combatPresentation = gameObject.GetComponentInParent<CombatPresentationBhv>();
            if (combatPresentation == null)
            {
                Debug.LogError(
                    $"Missing {nameof(CombatPresentationBhv)} for {actorDataId} act out zoom out SFX.",
                    gameObject);
                return;
            }
            
            combatPresentation.HandleActorActOutSkillReturnSfx(zoomInSkill.ActOutReturnSfx);
        }

        public void OnDeathTimelineAudioSignal()
        {
            // Precedence: the last-alive sound when it is defined and no other team member is
            // living, then the regular death sound, then a generated death_01 or death_02 event.
            // For example, with two teammates both dead, the last-alive sound plays.
            var source = CurrentResource;
            EventReference eventRef;

            if (!source.m_deathTimelineLastAliveSfxEventRef.IsNull)
            {
                // Check if any of their allies are still alive.
                var queryTeam = QueryTeamActors.Trigger(ActorTeamIndex, true);
                var anyAllyAlive = false;
                foreach(var teamActorGuid in queryTeam.m_TeamActorGuids)
                {
                    if(teamActorGuid == m_ActorGuid)
                    {
                        continue;
                    }
                    var teamActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(teamActorGuid);
                    if (teamActor.IsLiving)
                    {
                        anyAllyAlive = true;
                        break;
                    }
                }

                if (!anyAllyAlive)
                {
                    eventRef = source.m_deathTimelineLastAliveSfxEventRef;
                }
                else
                {
                    eventRef = source.m_deathTimelineSfxEventRef;
                }
            }
            else if (!source.m_deathTimelineSfxEventRef.IsNull)
            {
                eventRef = source.m_deathTimelineSfxEventRef;
            }
            else
            {
                // Check if this ResourceActor is conjoined with another ResourceActor (e.g., Mara & Brutus) or if 
                // it's a separate ResourceActor (e.g. Cthom & Dirk).
                var queryTeam = QueryTeamActors.Trigger(ActorTeamIndex, true);
                var anyConjoined = true;
                // death_01 is chosen when another team member's resource is a proxy whose
                // ConjoinedActors contains this resource, and death_02 otherwise. Every other team
                // guid is expected to have a CombatActorBhv.
                foreach (var teamActorGuid in queryTeam.m_TeamActorGuids)
                {
                    if (teamActorGuid != m_ActorGuid)
                    {
                        var teamActorBhv = QueryGetCombatActorBhv.Trigger(teamActorGuid).CombatActorBhv;
                        var teamResource = teamActorBhv.CurrentResource;
                        if (teamResource.IsProxy &&
                            teamResource.ConjoinedActors.Contains(source))
                        {
                            // Found conjoined proxy, use "death_01" audio.
                            anyConjoined = false;
                            break;
                        }
                    }
                }
                if (!anyConjoined)
                {
                    eventRef = AudioPathUtils.MakeActorEventRef(m_ActorGuid, "death_01", source);
                }
                else
                {
                    eventRef = AudioPathUtils.MakeActorEventRef(m_ActorGuid, "death_02", source);
                }
            }
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef, transform);
        }

        public void OnDeathTimelineZoomInAudioSignal()
        {
            // Plays only when StartKill was told this kill wiped out the team and the resource
            // defines a last-alive sound.
            var source = CurrentResource;
            EventReference eventRef = new EventReference();

            if (m_KilledCompleteTeam)
            {
                eventRef = source.m_deathTimelineLastAliveSfxEventRef;
            }

            if (!eventRef.IsNull)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef, transform);
            }
        }

        private void OnDeathClassChangeSfx(bool isZoomIn)
        {
            // Assumes the resource has a death class. isZoomIn picks between its zoomed and
            // in-line class change sounds.
            var source = CurrentResource.m_DeathClassResource;
            EventReference eventRef = isZoomIn
                ? source.m_classChangeSfxEventRef
                : source.m_classChangeInlineSfxEventRef;

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef, transform);
        }

        public void OnDeathClassChangeTimelineAudioSignal()
        {
            OnDeathClassChangeSfx(true);
        }

        public void OnDeathClassChangeInlineTimelineAudioSignal()
        {
            OnDeathClassChangeSfx(false);
        }

        public void OnBossDeathNarrationSignal()
        {
            // Boss kill narration runs only when the biome, combat source and battle configuration
            // yield tags. The actor's data class id is then appended as an extra tag.
            BiomeType activeBiome = RunBhv.ActiveBiome;
            CombatScenarioData data = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;

            List<string> tags = NarrationUtils.GetBossBattleNarrationTags(activeBiome,
                data.m_LoadedFrom,
                data.CurrentBattleConfigurationIndex,
                data.CurrentBattleConfiguration);

            if (!tags.IsNullOrEmpty())
            {
                tags.Add(CurrentResource.DataClassId);
                SingletonMonoBehaviour<
                    NarrationMgr>.Instance.
                    Queue(NarrationType.BOSS_KILL, tags);
            }
        }

        public void OnSpawnOnClassChangeTimelineAudioSignal()
        {
            // Plays the class change sound of the resource now in use, which by the time of this
            // signal is the new class.
            var eventRef = CurrentResource.m_classChangeSfxEventRef;
            if (eventRef.IsNull)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Ignoring spawn on class change timeline " +
                    $"SFX for \"{CurrentResource.DataClassId}\" since their {nameof(ResourceActor)} " +
                    $"doesn't specify one.",
                    gameObject);
                return;
            }
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef, transform);
        }

        void StopAnticAudio(bool includeOneShot)
        {
            // Does nothing when the resource is missing or opts out. A playing antic sound is
            // stopped if it is not a one-shot, or if includeOneShot is true. An instance whose
            // one-shot status can't be read is left playing. After stopping, the handle is reset.
            var resource = CurrentResource;
            if (resource == null)
            {
                Debug.LogError($"Missing {nameof(ResourceActor)} for stopping actor " +
                    $"\"{m_ActorGuid}\" skill antic SFX.",
                    gameObject);
                return;
            }
            if (resource.m_ignoreAnticSfxStop)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Ignoring antic SFX stop for actor \"{m_ActorGuid}\" " +
                    $"because it is specified in their {nameof(ResourceActor)}.",
                    gameObject);
                return;
            }

            if (AudioEventUtils.IsInstancePlaying(m_anticAudioInst))
            {
                bool isOneShot;
                if (!AudioEventUtils.TryGetIsEventOneShot(m_anticAudioInst, out isOneShot))
                {
                    string eventName = AudioEventUtils.GetEventName(m_anticAudioInst);
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, 
                        $"Couldn't get oneshot value of antic audio \"{eventName}\".",
                        gameObject);
                    return;
                }
                // Don't stop one shot antic events because a lot of them sound bad when cut off.
                if (!isOneShot || includeOneShot)
                {
                    SingletonMonoBehaviour<AudioMgr>.Instance.Stop(m_anticAudioInst, true);
                    m_anticAudioInst = new EventInstance();
                }
            }
        }

        private void SafeEnableDeathsDoorTransition()
        {
            // Suppressed while a skill timeline blend is still being tracked. Update calls this
            // again once the blend-out completes.
            if (m_CheckForTimelineBlendOut == BlendOutCheckState.None)
                CachedActorBhv.AttemptAnimatorSetBool(CAN_ENTER_DEATHS_DOOR, true);
        }

        private void SendActorRemoveEvent(bool shouldDestroy)
        {
            // Several paths can end an actor (Detach deaths, RemoveFromCombat, self-kill in
            // EndSkill), and this guard keeps the event to one per initialization.
            if (m_HasSentActorRemoveEvent)
                return;
            m_HasSentActorRemoveEvent = true;
            EventActorRemove.Trigger(m_ActorGuid, shouldDestroy);
        }

        private void UpdatePositionFromSpacingElement()
        {
            // Positions are read only after the layout has run, which calls this again through
            // OnUpdate.
            if (m_InLineSpacingElement.IsDirty)
            {
                return;
            }

            if (IsInLine)
            {
                // In line, only the very first placement snaps here. Later rank moves go through
                // UpdateMoveRoutine so they can animate.
                if (m_MoveRoutine == null && m_LastInLineSortingOrder == -1)
                {
                    transform.position = m_InLineSpacingElement.transform.position;
                    m_LastInLineSortingOrder = m_InLineSpacingElement.SortingOrder;
                }
            }
            else
            {
                // When zoomed, the tween is retargeted to the new spacer positions and
                // re-evaluated at its current progress.
                m_ZoomTween.From = m_InLineSpacingElement.transform.position;
                m_ZoomTween.To = m_TargetSpacingElement.transform.position;
                m_ZoomTween.Evaluate();
            }
        }

        private void ForceDetachArenaControlTrack()
        {
            // Clears this actor's own timeline and strips control tracks that target this
            // GameObject from the parent presentation director, so the arena timeline stops
            // driving it before a new timeline plays.
            m_CachedActorBhv.StopAndClearTimeline();
            CombatPresentationBhv combatPresentationBhv = GetComponentInParent<CombatPresentationBhv>();
            if (combatPresentationBhv != null)
            {
                CombatTimelineUtils.DestroyControlTracksForGameObject(
                    combatPresentationBhv.GetComponent<PlayableDirector>(), gameObject);
            }
        }

        public bool ContainResourceActor(ResourceActor resourceActor)
        {
            return CachedActorBhv.ContainsResourceActor(resourceActor);
        }

        public string GetDeathClassName()
        {
            // Edit mode always reports the death class. In play mode it is reported only after a
            // kill has been flagged as having a valid death class.
            if (!Application.IsPlaying(this) || m_KillIsDeathClassValid)
            {
                if (CurrentResource.m_DeathClassResource != null)
                {
                    return CurrentResource.m_DeathClassResource.name;
                }
            }
            return null;
        }

        public void PlayMoveAnimation(bool backwardMove)
        {
            string animationTrigger = backwardMove ? "move_backward" : "move_forward";
            // "move_complete" is queued only if the animator accepted the move trigger. MoveToRank
            // fires it when the next move finishes.
            if (CachedActorBhv.AttemptAnimatorTrigger(animationTrigger, false))
            {
                m_TargetPositionAnimationTrigger = "move_complete";
            }
        }

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            // Queued barks are handed over at the end of the frame, after the state change has
            // been processed.
            StartCoroutine(_());
            IEnumerator _()
            {
                yield return new WaitForEndOfFrame();
                foreach (var routine in m_UnresolvedPresentationRoutines)
                {
                    combatPresentationBhv.AddRoutine(routine);
                }
                m_UnresolvedPresentationRoutines.Clear();
            }

            // At intro a proxy links to the spawned actor of its first conjoined resource. An
            // empty list aborts, and more than one entry logs an error but still uses entry 0.
            if (enterState == CombatPresentationState.INTRO && CurrentResource.IsProxy)
            {
                if (CurrentResource.ConjoinedActors.Length == 0)
                {
                    Debug.LogError($"{CurrentResource.name} is set to be a Proxy but m_ConjoinedActors is empty", CurrentResource);
                    return;
                }
                else if (CurrentResource.ConjoinedActors.Length >= 2)
                {
                    Debug.LogError($"{CurrentResource.name} is set to be a proxy but it has {CurrentResource.ConjoinedActors.Length} actors listed, we only currently support 1", CurrentResource);
                }
                ResourceActor mainResourcePrefab = CurrentResource.ConjoinedActors[0];

                CombatActorBhv otherCombatActorBhv = combatPresentationBhv.FindActorByResource(mainResourcePrefab);
                if (otherCombatActorBhv == null)
                {
                    Debug.LogError($"{CachedActorBhv.CurrentResource.name} is supposed to be conjoined with {mainResourcePrefab.name} but unable to find a spawned Actor of that type", gameObject);
                    return;
                }
                CachedActorBhv.ProxyTarget = otherCombatActorBhv.CachedActorBhv;
            }
        }

        public void ResetSkillPresentation()
        {
            // Unity's overloaded null check lets this be called safely on an actor that was
            // already destroyed. Only a Skill zoom is cleared.
            if (this == null)
                return;
           ResetPresentationAnimations(ZoomInType.Skill);
        }

        public void ResetBarkTriggers()
        {
            foreach (var bark_trigger in ANIMATOR_TRIGGERS_BARK)
            {
                CachedActorBhv.ResetAnimatorTrigger(bark_trigger);
            }
        }

        public void SetTeamPositionMaterialProperties()
        {
            // Skipped for prefab assets, which have no scene roots. Each property behaviour gets
            // _FlipShadow set true when the actor faces left. The depth sorter found here must
            // exist before RefreshSorting, AddToZoomIn or RemoveFromTeamPosition use it.
            GameObject activeMesh = GetActiveMesh();
            if (activeMesh == null)
                return;

            if (activeMesh.scene.rootCount == 0)
            {
                Debug.LogError("Can't set material property on a prefab. ActiveMesh is " + activeMesh.name);
                return;
            }

            if (m_MaterialPropertyBhvs != null && m_MaterialPropertyBhvs.Length > 0)
            {
                MaterialPropertyOverride flipShadow = new MaterialPropertyOverride(
                    "_FlipShadow", !IsFacingRight, false
                    );
                foreach (MaterialPropertyBhv mpb in m_MaterialPropertyBhvs)
                {
                    mpb.AddOverride(flipShadow, FLIP_SHADOW_PRIORITY, 1F, this);
                }
            }

            m_DepthSorterBhv = GetComponentInParent<DepthSorterBhv>();
            m_DepthSorterBhv.SetOverride(
                    DepthSorterBhv.SortingGroupType.InLine,
                    this,
                    0
            );
        }
        
        public void SetForegroundCharacterLayer(bool active)
        {
            // Zoomed-in actors render on Foreground, and in-line actors on Characters.
            var characterLayer = LayerMask.NameToLayer("Characters");
            var foregroundLayer = LayerMask.NameToLayer("Foreground");
            if (active)
            {
                CachedActorBhv.SetRendererLayers(foregroundLayer);
            }
            else
            {
                CachedActorBhv.SetRendererLayers(characterLayer);
            }
        }

        public void StopSkill()
        {
            // Full stop of a skill: it clears the timeline, resets volumes, stops blend tracking
            // and re-allows deaths door. InterruptSkill only clears the presentation and the
            // timeline.
            if (CurrentSkillPresentation != null)
            {
                CachedActorBhv.StopAndClearTimeline();
                ResetVolumes();
                m_CheckForTimelineBlendOut = BlendOutCheckState.None;
                SafeEnableDeathsDoorTransition();
                CurrentSkillPresentation = null;
            }
        }

        public void RefreshSorting(bool isSelectedActor)
        {
            // The selected actor gets in-line depth priority 5, everyone else 0.
            m_DepthSorterBhv.SetOverride(
                    DepthSorterBhv.SortingGroupType.InLine,
                    this,
                    isSelectedActor ? 5 : 0
            );
        }
        #region EVENT TRIGGERS
        public void OnPointerEnter(PointerEventData evt)
        {
            m_IsHoveredByPointer = true;
        }
        #endregion
        #region STATIC
        /// <summary>
        /// Actors of different teams are ordered by descending team index. Within the hero team,
        /// ranks are ordered descending; other teams are ordered ascending. For example, hero ranks
        /// 0, 1, 2 sort as 2, 1, 0.
        /// </summary>
        public static int CombatActorLeftToRightSortComparison(CombatActorBhv a, CombatActorBhv b)
        {
            if (a.ActorTeamIndex == b.ActorTeamIndex)
            {
                if (a.ActorTeamIndex == BattleTeams.HERO_TEAM_INDEX)
                {
                    return a.ActorTeamRank.CompareTo(b.ActorTeamRank) * -1;
                }

                return a.ActorTeamRank.CompareTo(b.ActorTeamRank);
            }

            return a.ActorTeamIndex.CompareTo(b.ActorTeamIndex) * -1;
        }

        public void OnPointerExit(PointerEventData evt)
        {
            m_IsHoveredByPointer = false;
        }

        void OnClassStateLoaded(bool playSpawnTimeline)
        {
            // With a spawn animation pending, the actor stays hidden until PlaySpawnAnimation.
            // Otherwise it is shown and its kill listeners and initial animator state are set up
            // right away.
            if (playSpawnTimeline)
            {
                SpawnState = SpawnStates.WaitingToSpawn;
            }
            else
            {
                CachedActorBhv.Show();
                SpawnState = SpawnStates.Spawned;
                m_OnKillComponents = CachedActorBhv.GetCurrentArtState(false).GetComponentsInChildren<IOnKill>(true);
                SetInitialAnimationStates();
            }
        }

        void SetInitialAnimationStates()
        {
            // Deaths door is enabled, the zoom bool mirrors the current placement, and an active
            // deaths door status is replayed so the actor appears in that pose.
            SafeEnableDeathsDoorTransition();
 
            CachedActorBhv.AttemptAnimatorSetBool(ANIMATOR_BOOL_IS_ZOOM_IN, !IsInLine);

            if (CachedActorBhv.ActorInstance.GetIsStatusActive(ActorStatusType.DEATHS_DOOR))
            {
                SetActorStatusAnimation(ActorStatusType.DEATHS_DOOR, true);
            }
        }
        #endregion // STATIC

        #region GENERAL
        void OnDeathAnimationCompleted()
        {
            // The callback runs first and is cleared so it can't run twice. Then, if a valid death
            // class exists, the actor turns into it and EndKill fires. Otherwise the actor is
            // removed and destroyed.
            m_KillCompleteCallback?.Invoke();
            m_KillCompleteCallback = null;

            m_KillAnimationHasCompleted = true;
            m_CachedActorBhv.StopAndClearTimeline();
            // Both values are read before ChangeClass, so EndKill receives the dying resource and
            // not the newly loaded one.
            var currentResource = m_CachedActorBhv.CurrentResource;
            var deathClassResource = m_CachedActorBhv.CurrentResource.m_DeathClassResource;
            if (m_HasInitialized && m_KillIsDeathClassValid && deathClassResource != null)
            {
                m_CachedActorBhv.ChangeClass(deathClassResource.name, true);
                SendOnKillEvent(currentResource, deathClassResource, false);
            }
            else
            {
                RemoveFromCombat(true);
            }
        }



        public void OnAnimationTrigger(ActorAnimationTriggerType animationTriggerType)
        {
            // An animation event of type DEATH ends the kill through the same path as a finished
            // death timeline.
            if (animationTriggerType == ActorAnimationTriggerType.DEATH)
            {
                OnDeathAnimationCompleted();
            }
        }

        public void PlaySpawnAnimation()
        {
            // Called once per actor. The order matters: the actor is shown and kill listeners
            // gathered before the spawn timeline plays, and the Spawned announcement comes last.
            if (SpawnState == SpawnStates.Spawned)
            {
                return;
            }

            CachedActorBhv.Show();
            SetInitialAnimationStates();
            m_OnKillComponents = CachedActorBhv.GetCurrentArtState(false).GetComponentsInChildren<IOnKill>(true);
            
            if (CurrentResource.m_SpawnOnCreateTimeline != null)
            {
                CachedActorBhv.PlayTimelineAsset(CurrentResource.m_SpawnOnCreateTimeline, DirectorWrapMode.None);
            }
            HandleSpawnVfxSfx(m_IsFromWaveSummon);
            HandleSpawnVfxNarration(m_IsFromWaveSummon);
            SpawnState = SpawnStates.Spawned;
            EventSpawnCombatActor.Trigger(this, GetActorGuid(), SpawnStates.Spawned);
        }

        public void RemoveFromCombat(bool shouldDestroy)
        {
            // Hides the actor at once and releases any zoom spacer. Destroy takes effect at the
            // end of the frame, after which OnDestroy does the rest of the cleanup.
            m_CachedActorBhv.CharacterRoot.gameObject.SetActive(false);
            RemoveFromZoomIn(m_ZoomInType);
            Destroy(gameObject);
            SendActorRemoveEvent(shouldDestroy);
        }

        public void ResetKillAnimation()
        {
            // Clears every kill flag so GetIsKillAnimationPlaying returns false and StartKill can
            // run again.
            m_KillTriggered = false;
            m_CurrentDeathPresentationType = DeathPresentationType.None;
            m_KillAnimationHasCompleted = false;
            m_KillIsDeathClassValid = false;
            m_KilledCompleteTeam = false;
        }

        private void ResetPresentationAnimations(ZoomInType zoomInType)
        {
            RemoveFromZoomIn(zoomInType);
        }

        public void ResetVolumes()
        {
            if (m_PpVolumes == null)
                return;

            // Variables that should be reset
            foreach (var volume in m_PpVolumes)
            {
                // Volumes tagged NoReset keep their weight, and every other post-processing volume
                // goes to weight 0.
                if (!volume.CompareTag("NoReset"))
                {
                    volume.weight = 0F;
                }
            }
        }

        public bool GetKillAnimationFailed()
        {
            // True when a kill started but recorded no presentation type, which happens when the
            // death type's presentation type is None.
            return m_KillTriggered && m_CurrentDeathPresentationType == DeathPresentationType.None;
        }

        public bool GetIsKillAnimationPlaying()
        {
            // A kill counts as playing until it completes or the actor has announced its removal.
            return m_KillTriggered && !m_HasSentActorRemoveEvent && !m_KillAnimationHasCompleted;
        }

        public bool GetHasSentActorRemoveEvent()
        {
            return m_HasSentActorRemoveEvent;
        }


        public bool GetIsChangingClass()
        {
            // True while the actor is swapping class or while the class-change spawn timeline is
            // still playing.
            if (CachedActorBhv.GetIsChangingClass())
            {
                return true;
            }
            return CurrentResource != null && 
                   CurrentResource.m_SpawnOnClassChangeTimeline != null && 
                   CachedActorBhv.IsTimelineAssetPlaying(CurrentResource.m_SpawnOnClassChangeTimeline);
        }

        public bool GetIsSpawnTimelinePlaying()
        {
            return (CurrentResource.m_SpawnOnCreateTimeline != null &&
                    CachedActorBhv.IsTimelineAssetPlaying(CurrentResource.m_SpawnOnCreateTimeline)) ||
                   (CurrentResource.m_SpawnOnClassChangeTimeline != null &&
                    CachedActorBhv.IsTimelineAssetPlaying(CurrentResource.m_SpawnOnClassChangeTimeline));   
        }

        public bool StartHitReaction(string hitReactionTrigger)
        {
            // Only one hit reaction at a time, and a proxy also waits for its target's reaction. A
            // stale recovery trigger is cleared first, and the reaction is recorded only if the
            // animator accepted it.
            if (!string.IsNullOrEmpty(m_LastHitReaction))
            {
                return false;
            }
            if (CachedActorBhv.ProxyTarget != null && !string.IsNullOrEmpty(CachedActorBhv.ProxyTarget.GetComponent<CombatActorBhv>().m_LastHitReaction))
            {
                return false;
            }
            CachedActorBhv.ResetAnimatorTrigger(ANIMATOR_TRIGGERS_HIT_RECOVERY);
            if (CachedActorBhv.AttemptAnimatorTrigger(hitReactionTrigger))
            {
                m_LastHitReaction = hitReactionTrigger;
                return true;
            }
            return false;
        }

        public void FinishHitReaction()
        {
            // Fires recovery and clears the reaction trigger, so StartHitReaction can run again.
            if (string.IsNullOrEmpty(m_LastHitReaction))
            {
                return;
            }
            CachedActorBhv.AttemptAnimatorTrigger(ANIMATOR_TRIGGERS_HIT_RECOVERY, false);
            CachedActorBhv.ResetAnimatorTrigger(m_LastHitReaction);
            m_LastHitReaction = null;
        }

        public void ResetHitReaction()
        {
            // Clears both triggers without playing recovery.
            if (!string.IsNullOrEmpty(m_LastHitReaction))
            {
                CachedActorBhv.ResetAnimatorTrigger(m_LastHitReaction);
                m_LastHitReaction = null;
            }
            CachedActorBhv.ResetAnimatorTrigger(ANIMATOR_TRIGGERS_HIT_RECOVERY);
        }

        public void StartKill(bool isDeathClassValid, bool killedCompleteTeam, DeathType deathType, KillEvent killCompleteCallback = null)
        {
            // Ignored once a presentation type is recorded, until ResetKillAnimation clears it.
            // Death timeline lookup order: "corpseless" when there is no death class, "InLine"
            // when in line and not Detach, the death type's name, then the presentation type's
            // name. A found timeline plays, and if none is found the kill completes immediately.
            if (m_CurrentDeathPresentationType != DeathPresentationType.None)
            {
                return;
            }
            m_KillIsDeathClassValid = isDeathClassValid;
            m_KilledCompleteTeam = killedCompleteTeam;
            m_KillCompleteCallback = killCompleteCallback;
            m_KillTriggered = true;
            m_KillAnimationHasCompleted = false;
            CachedActorBhv.ReevaluateArtPrefabs();
            TimelineAsset deathTimeline = null;
            if (!isDeathClassValid)
            {
                deathTimeline = m_CachedActorBhv.CurrentResource.GetDeathTimelineByTag("corpseless", false);
            }
            if (deathTimeline == null && (deathType.m_DeathPresentationType != DeathPresentationType.Detach && IsInLine))
            {
                // Example: an in-line actor with a valid death class dying by a non-Detach type
                // tries the "InLine" tag first.
                deathTimeline = m_CachedActorBhv.CurrentResource.GetDeathTimelineByTag("InLine", false);
            }
            if (deathTimeline == null)
            {
                deathTimeline = m_CachedActorBhv.CurrentResource.GetDeathTimelineByTag(deathType.GetName(), false);
            }
            if (deathTimeline == null)
            {
                deathTimeline = m_CachedActorBhv.CurrentResource.GetDeathTimelineByTag(deathType.m_DeathPresentationType.ToString(), true);
            }
            if (deathTimeline != null)
            {
                // Detach leaves the team slot before the timeline starts.
                if (deathType.m_DeathPresentationType == DeathPresentationType.Detach)
                {
                    DeathDetach();
                }
                StartCoroutine(DeathTimelineRoutine());
                m_CurrentDeathPresentationType = deathType.m_DeathPresentationType;
            }
            else
            {
                m_CurrentDeathPresentationType = deathType.m_DeathPresentationType;
                SendOnKillEvent(CachedActorBhv.CurrentResource, CachedActorBhv.CurrentResource.m_DeathClassResource, true);
                OnDeathAnimationCompleted();
                ResetKillAnimation();
            }

            // A proxy whose target is also dying waits for the target's timeline instead of
            // playing its own. Otherwise the arena control tracks are detached and the death
            // timeline is played and awaited.
            IEnumerator DeathTimelineRoutine()
            {
                SendOnKillEvent(CachedActorBhv.CurrentResource, CachedActorBhv.CurrentResource.m_DeathClassResource, true);
                CachedActorBhv.AttemptAnimatorTrigger(ANIMATOR_TRIGGERS_DIE, false);
                if (CachedActorBhv.ProxyTarget != null && CachedActorBhv.ProxyTarget.GetComponent<CombatActorBhv>().GetIsKillAnimationPlaying())
                {
                    while (CachedActorBhv.ProxyTarget.IsTimelinePlaying)
                        yield return null;
                }
                else
                {
                    ForceDetachArenaControlTrack();
                    yield return CachedActorBhv.PlayTimelineAssetAndYield(deathTimeline, DirectorWrapMode.None);
                }
                OnDeathAnimationCompleted();
                ResetKillAnimation();
            }

            #region death vo
            // Death VO plays for allies, enemies and props, whether or not a death timeline was
            // found, unless the resource disables it.
            var actorInstance = ActorInstance;
            if (!AudioConditionUtils.IsAlly(actorInstance) &&
                !AudioConditionUtils.IsEnemy(actorInstance) &&
                !AudioConditionUtils.IsProp(actorInstance))
            {
                return;
            }
            var actor = CurrentResource;
            if (actor.m_disableVoDeathSfx)
            {
                return;
            }
            var eventRefDeath = AudioPathUtils.MakeActorEventRef(m_ActorGuid, "vo_death", actor);
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRefDeath, transform);
            #endregion
        }

        public CinemachineVirtualCamera GetZoomCamera()
        {
            // Returns the first camera tagged "AcademicCamera" in the current art state that has
            // no filter or whose filter accepts the current resource. Otherwise it returns the
            // inspector fallback.
            var perfectRightStuff = CachedActorBhv.GetCurrentArtState(true);
            foreach (var cvc in perfectRightStuff.GetComponentsInChildren<CinemachineVirtualCamera>(true))
            {
                if(cvc.CompareTag("AcademicCamera"))
                {
                    var filter = cvc.GetComponent<ActorFilterBhv>();
                    if (filter == null  || filter.IsValidResourceActor(CurrentResource))
                    {
                        return cvc;
                    }
                }
            }

            return m_CharacterZoomCamera;
        }

        public TweenBase GetZoomTween()
        {
            return m_ZoomTween;
        }

        public void AddToZoomIn(int performerIndex, ZoomInType zoomInType, ActorSpacingElement zoomInSpacer, float sizeOffset = 0, float centerOffset = 0, int? rankOverride = null, int? depthSortingPriority =null)
        {
            // Asking for the current type again does nothing, and a different type first releases
            // the current zoom.
            if (m_ZoomInType == zoomInType)
                return;
            
            if (m_ZoomInType != ZoomInType.None)
            {
                RemoveFromZoomIn(m_ZoomInType);
            }

            m_TargetSpacingElement = zoomInSpacer;
            m_TargetSpacingElement.name = $"{name} Zoom Spacer";
            m_TargetSpacingElement.Size = Size;
            // Example: Size 2, width 4, multiplier 0.75, offset 0.5 gives 3.5. With Size 1 it
            // gives 4.5.
            if (Size > 1)
            {
                m_TargetSpacingElement.SetWidthOverride(m_TargetSpacingElement.Width * m_ZoomInLargeWidthMultiplier + sizeOffset);
            }
            else
            {
                m_TargetSpacingElement.SetWidthOverride(m_TargetSpacingElement.Width + sizeOffset);
            }
            m_TargetSpacingElement.CenterOffset = centerOffset;
            // The second handler runs once and unsubscribes itself on the spacer's first update,
            // refreshing the tween target and depth sort.
            m_TargetSpacingElement.OnUpdate += Handle_InitialActorSpacingLayout;
            m_TargetSpacingElement.OnUpdate += Handle_SpacerUpdateAfterZoomIn;

            if (rankOverride.HasValue)
            {
                m_TargetSpacingElement.Rank = rankOverride.Value;
            }

            // A performerIndex above -1 marks a performer, which also selects the performer depth
            // priority below.
            var toOffset = performerIndex > -1 ? m_ZoomInPerformerOffset : m_ZoomInTargetOffset;

            m_ZoomTween.From = m_InLineSpacingElement.transform.position;
            m_ZoomTween.To = m_TargetSpacingElement.transform.position;
            m_ZoomTween.ToOffset = toOffset;
            m_ZoomTween.Progress = GetStartingZoomInTweenValue(zoomInType);
            m_ZoomTween.enabled = true;
            // Depth priority precedence: an explicit depthSortingPriority, then the performer
            // constant, then 0.
            var depthSortingOrder = 0;
            if (depthSortingPriority.HasValue)
            {
                depthSortingOrder = depthSortingPriority.Value;
            }
            else if (performerIndex > -1)
            {
                depthSortingOrder = CommonCombatValues.DEPTH_SORTER_CURRENT_PERFORMER_PRIORITY;
            }
            
            m_DepthSorterBhv.SetOverride(
                DepthSorterBhv.SortingGroupType.SkillZoom,
                this,
                depthSortingOrder
            );
            SetForegroundCharacterLayer(true);
            // Token material effects are hidden while zoomed. Update blends them back as the tween
            // returns.
            SetTokenMaterialPropertyWeight(0);
            m_ZoomInType = zoomInType;

            if (!Application.isPlaying)
            {
                return;
            }
            CachedActorBhv.AttemptAnimatorSetBool(ANIMATOR_BOOL_IS_ZOOM_IN, true);
            EventActorZoomIn.Trigger(this, true, zoomInType);
        }

        /// <summary>
        /// Acts only when the given type matches the active zoom, so None or a mismatched type is a
        /// no-op. It returns the borrowed spacer, restores the in-line target and undoes the layer,
        /// token weight, depth and tween changes.
        /// </summary>
        public void RemoveFromZoomIn(ZoomInType zoomInType)
        {
            // Shut off vfx we're zoomed in on
            if (m_ZoomInType == zoomInType && m_ZoomInType != ZoomInType.None)
            {
                m_TargetSpacingElement.ParentLayout.Area.ReturnElement(m_TargetSpacingElement);
                m_TargetSpacingElement.OnUpdate -= Handle_InitialActorSpacingLayout;
                m_TargetSpacingElement.OnUpdate -= Handle_SpacerUpdateAfterZoomIn;
                m_TargetSpacingElement = m_InLineSpacingElement;
                SetForegroundCharacterLayer(false);

                SetTokenMaterialPropertyWeight(1);
                m_DepthSorterBhv.RemoveOverride(
                    DepthSorterBhv.SortingGroupType.SkillZoom, this
                );

                m_ZoomTween.Progress = 0F;
                m_ZoomTween.enabled = false;
                m_ZoomInType = ZoomInType.None;

                if (!Application.isPlaying)
                {
                    return;
                }
                CachedActorBhv.AttemptAnimatorSetBool(ANIMATOR_BOOL_IS_ZOOM_IN, false);
                SafeEnableDeathsDoorTransition();
                EventActorZoomIn.Trigger(this, false, zoomInType);
            }
        }

        void Handle_SpacerUpdateAfterZoomIn(ActorSpacingElement spacingElement)
        {
            // Unity's overloaded null check on transform skips the handler for a destroyed actor.
            if (transform == null)
            {
                return;
            }
            m_TargetSpacingElement.OnUpdate -= Handle_SpacerUpdateAfterZoomIn;
            m_ZoomTween.enabled = true;
            m_ZoomTween.To = m_TargetSpacingElement.transform.position;
            m_ZoomTween.Evaluate();

            m_DepthSorterBhv.Sort(
                DepthSorterBhv.SortingGroupType.SkillZoom,
                this
            );
        }

        public bool CanUpdateTokenAnimation()
        {
            // Pending token changes apply only while in line. Otherwise they wait, because zoomed
            // actors hide token effects.
            return m_UpdateTokenAnimations && IsInLine;
        }

        /// <summary>
        /// First syncs animator bools: true for current token ids, false for previously set ids
        /// that are gone. Then it diffs ids against m_TokensApplyingVFX to add or remove material
        /// overrides and VFX.
        /// </summary>
        public void UpdateTokenAnimation()
        {
            var tokenResourceIdsList = CachedActorBhv.ActorInstance.TokenContainer.GetDistinctIds();

            // Set animator bools
            if (TargetActorBhv.HasAnimator())
            {
                foreach (string tokenId in tokenResourceIdsList)
                {
                    string boolName = "token_" + tokenId;
                    if (CachedActorBhv.AttemptAnimatorSetBool(boolName, true))
                    {
                        m_AnimationTokenIdsAdded.Add(tokenId);
                    }
                }

                foreach (string tokenAddedId in m_AnimationTokenIdsAdded)
                {
                    if (!tokenResourceIdsList.Contains(tokenAddedId))
                    {
                        string boolName = "token_" + tokenAddedId;
                        CachedActorBhv.AttemptAnimatorSetBool(boolName, false);
                    }
                }
            }

            // Apply any VFX
            foreach (string tokenId in tokenResourceIdsList)
            {
                // Spawned VFX are skipped for tokens locked to a team position (LockedTeamPosition
                // not -1). The id is still recorded, even if its resource is missing, so the work
                // isn't retried every sync.
                TokenInstance instance = CachedActorBhv.ActorInstance.TokenContainer.GetFirstInstanceWithId(tokenId);
                if (!m_TokensApplyingVFX.Contains(tokenId))
                {
                    ResourceToken tokenResource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId);
                    if (tokenResource != null)
                    {
                        if (tokenResource.m_AppliedMaterialPropertySettings != null)
                        {
                            tokenResource.m_AppliedMaterialPropertySettings.AddTarget(
                                m_CachedActorBhv,
                                tokenResource.m_AppliedPropertyOverridePriority,
                                this,
                                1F
                                );
                        }
                        if (instance.LockedTeamPosition == -1)
                        {
                            foreach (SpawnVfxData vfx in tokenResource.m_SpawnVfxData)
                            {
                                vfx.Spawn(CachedActorBhv, null);
                            }
                        }
                    }
                    m_TokensApplyingVFX.Add(tokenId);
                }
            }

            // Ids applied earlier but absent now have their material target removed and their VFX
            // despawned. Ids with no resource are simply dropped.
            HashSet<string> except = new HashSet<string>(m_TokensApplyingVFX);
            except.ExceptWith(tokenResourceIdsList);
            foreach (string tokenId in except)
            {
                ResourceToken tokenResource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId);
                if (tokenResource == null)
                {
                    m_TokensApplyingVFX.Remove(tokenId);
                    continue;
                }
                if (tokenResource.m_AppliedMaterialPropertySettings != null)
                {
                    tokenResource.m_AppliedMaterialPropertySettings.RemoveTarget(m_CachedActorBhv, this);
                }

                foreach (SpawnVfxData vfx in tokenResource.m_SpawnVfxData)
                {
                    vfx.Despawn(CachedActorBhv, true);
                }
                m_TokensApplyingVFX.Remove(tokenId);
            }
        }

        /// <summary>
        /// Only tokens both present and already applied get their material weight set. AddToZoomIn
        /// passes 0, RemoveFromZoomIn passes 1, and Update passes 1 minus the zoom progress.
        /// </summary>
        public void SetTokenMaterialPropertyWeight(float weight)
        {
            if (!Application.IsPlaying(gameObject))
                return;

            IReadOnlyList<string> idList = CachedActorBhv.ActorInstance.TokenContainer.GetDistinctIds();
            foreach (string tokenId in idList)
            {
                if (m_TokensApplyingVFX.Contains(tokenId))
                {
                    ResourceToken tokenResource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId);
                    if (tokenResource != null)
                    {
                        if (tokenResource.m_AppliedMaterialPropertySettings != null)
                        {
                            tokenResource.m_AppliedMaterialPropertySettings.SetWeight(
                                weight,
                                m_CachedActorBhv,
                                this
                                );
                        }
                    }
                }
            }
        }

        public void SetActorStatusAnimation(ActorStatusType actorStatusType, bool isStatusActive)
        {
            // Turning deaths door on sets the int to DEATHS_DOOR and, if the animator has the idle
            // state, arms Update's wait for it. Turning it off sets BASE and cancels the wait.
            if(actorStatusType == ActorStatusType.DEATHS_DOOR)
            {
                AnimatorDeathsDoor value = AnimatorDeathsDoor.BASE;
                if(isStatusActive)
                {
                    value = AnimatorDeathsDoor.DEATHS_DOOR;
                    int stateHash = Animator.StringToHash(DEATHS_DOOR_IDLE_STATE_NAME);
                    if (CachedActorBhv.HasAnimatorState(stateHash))
                    {
                        m_ChangingStatusAnimatorStateHash = stateHash;
                        m_ChangingStatusStartTime = Time.time;
                    }
                }
                else
                {
                    m_ChangingStatusAnimatorStateHash = -1;
                }
                CachedActorBhv.AttemptAnimatorSetInt(STATUS_DEATHS_DOOR, (int)value);
                CachedActorBhv.AttemptAnimatorSetBool(STATUS_DEATHS_DOOR, isStatusActive);
            }
            else
            {
                // Other statuses map to a "status_" bool named after the status in lower case.
                string boolName = "status_" + actorStatusType.ToString().ToLowerInvariant();
                CachedActorBhv.AttemptAnimatorSetBool(boolName, isStatusActive);
            }
        }

        public void SetSkill(SkillPresentationData skillPresentation)
        {
            CurrentSkillPresentation = skillPresentation;
            if (!Application.isPlaying)
                return;

            // A zoom-in skill that zooms borrows a zoom spacer if the actor is in line: act-out
            // performers get rank 100, others a computed rank. It then sets the timeline, fires
            // use_skill, disables deaths door and starts blend tracking when there is a sequence.
            var zoomInSkill = skillPresentation.SkillResource as ResourceZoomInSkill;
            if (zoomInSkill != null)
            {
                if (zoomInSkill.ZoomIn)
                {
                    if (IsInLine)
                    {
                        ActorSpacingElement zoomInSpacer = SingletonMonoBehaviour<ArenaBhv>.Instance.GetActorSpacing(this, TeamLayout.PositionType.ZoomIn);

                        int? rank = null;
                        if (skillPresentation.TrackType == CombatTimelineUtils.TrackType.Actout_Performer)
                        {
                            rank = 100;
                        }
                        else
                        {
                            rank = CommonCombatValues.CalculateZoomInRankForPerformer(skillPresentation.PresentationIndex, ActorTeamRank, zoomInSkill.m_ZoomInPositionOverride);
                        }
                        AddToZoomIn(skillPresentation.PresentationIndex, ZoomInType.Skill, zoomInSpacer, zoomInSkill.PerformerSizeOffset, zoomInSkill.PerformerCenterOffset, rank);
                    }
                    CachedActorBhv.SetTimelineAsset(zoomInSkill.m_TimelineSequence, DirectorWrapMode.Hold, skillPresentation.TrackType == CombatTimelineUtils.TrackType.Default_Performer);
                }
                else
                {
                    CachedActorBhv.PlayTimelineAsset(zoomInSkill.m_TimelineSequence, DirectorWrapMode.Hold, false);
                }
                
                CachedActorBhv.AttemptAnimatorTrigger(ANIMATOR_TRIGGERS_USE_SKILL, false);
                if (zoomInSkill.m_TimelineSequence != null)
                {
                    CachedActorBhv.AttemptAnimatorSetBool(CAN_ENTER_DEATHS_DOOR, false);
                    m_CheckForTimelineBlendOut = BlendOutCheckState.WaitForTimelineStart;
                }
            }

            // Cleared so the next skill selection does not try to cancel a select pose.
            m_SkillSelected = null;
        }

        public void InterruptSkill()
        {
            // Unlike StopSkill, this leaves volumes, blend tracking and the deaths door bool as
            // they are.
            CurrentSkillPresentation = null;
            CachedActorBhv.StopAndClearTimeline();
        }

        public void EndSkill()
        {
            if (CurrentSkillPresentation == null)
                return;

            // Unity's overloaded null check skips an actor that is already destroyed.
            if (gameObject == null)
                return;

            ResetVolumes();

            // A result that kills its own performer removes that actor from combat.
            foreach (ActorResult result in CurrentSkillPresentation.SkillResults)
            {
                if (result.IsSelfTargeting && result.IsKill)
                {
                    RemoveFromCombat(true);
                }
            }
            // The skill's timeline is cleared only if it is still the one playing and no kill is
            // running, so a death timeline started in the meantime keeps playing.
            if (!GetIsKillAnimationPlaying() && CachedActorBhv != null)
            {
                ResourceZoomInSkill zoomInSkill = CurrentSkillPresentation.SkillResource as ResourceZoomInSkill;
                if (zoomInSkill != null && CachedActorBhv.GetCurrentTimelineAsset() == zoomInSkill.m_TimelineSequence)
                {
                    CachedActorBhv.StopAndClearTimeline();
                }
            }

            CurrentSkillPresentation = null;
        }
        #endregion
    }
}
