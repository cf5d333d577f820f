/*
 * Plays act outs: while in combat mode it takes each selected act out, runs skill-block ones at
 * once at top priority, and queues the rest in FIFO lists, immediate types as pending skill act
 * outs and others as pending state act outs. Each runs as a CombatPresentationRoutine that waits
 * for actor updates, then either plays the bark-and-effect timeline with both actors zoomed in or
 * fires a bark. m_CurrentActOut stays set throughout so timeline signals act on it, and
 * EndActOutRoutine clears it before the next pending act out is chained. Combat state changes
 * drain the lists, holding SKILL_BEFORE routines until PLAY_SKILL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.ActOut.Events;
using Assets.Code.Actor.Events;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Presentation;
using Assets.Code.Audio;
using Assets.Code.Bark;
using Assets.Code.Bark.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.CommonLogic;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Gfx;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Tests;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Queries;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using Cinemachine;
using FMODUnity;
using RedExternal;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Assets.Code.ActOut.Presentation
{
    /// <summary>
    /// Supports Act Outs via scripted timelines. Entered on new custom Act Outs.
    /// </summary>
    [RequireComponent(typeof(PlayableDirector))]
    public class ActOutPresentationBhv : PresentationTimelinePlayerBase, IGameModeEnterStart, IGameModeExitStart, IGameModeEnterAsyncPreStart, IOnSkillPresentation,
        IOnSkillTimelineLoaded, IMonobehaviourValidationTest, IOnCombatPresentationStateChange
    {
        /// <summary>
        /// Zoom-in placement comes from the serialized hero layout, which ActOutRoutine also uses
        /// to pick each zoomed actor's spacing element by team rank.
        /// </summary>
        public override ActorSpacingLayout ZoomInSpacingLayout => m_heroSpacingLayout;

        [SerializeField] private ActorSpacingLayout m_heroSpacingLayout;
        
        /// <summary>
        /// Per-state beats; GetCurrentBeat returns the first whose state matches the current one,
        /// giving a routine its priority and a beat to wait on at its end.
        /// </summary>
        [SerializeField] private CombatBeat[] m_CombatBeats;
        /// <summary>
        /// Shown with the act out's relationship id during zoom-in and hidden afterwards; its
        /// starting local position is cached in Start so ResetMotifPosition can restore it before
        /// each play.
        /// </summary>
        [SerializeField] private SetGameObjectByStringBhv m_RelationshipMotifs;
        /// <summary>
        /// Each of these is shown with a relationship id too, both for relationship-sourced
        /// timeline act outs and before skill presentations.
        /// </summary>
        [SerializeField] private SetGameObjectByStringBhv[] m_SetActiveByRelationships = Array.Empty<SetGameObjectByStringBhv>();
        
        [Header("Timelines")]
        [SerializeField] private TimelineAsset m_TimelineJustBark;
        /// <summary>
        /// The only timeline ActOutRoutine plays; a zoom-in act out logs an error and ends early if
        /// it is unset, and OnPortraitShowAudioSignal plays sound only while it is the director's
        /// asset.
        /// </summary>
        [SerializeField] private TimelineAsset m_TimelineBarkAndEffect;
        /// <summary>
        /// Optional; when set it receives the act out source and two actor guids before a timeline
        /// or skill presentation.
        /// </summary>
        [SerializeField] private RelationshipPortraitBhv m_RelationshipPortrait;
        
        [Header("Visual Effects")]
        [SerializeField] private ActOutMapping[] m_ActOutVfxMappings;
        
        [Header("Language / Font")]
        [SerializeField] private List<Mask> m_relationshipTitleMasks = new List<Mask>();
        [SerializeField] private List<GameObject> m_relationshipTitleShineObjects = new List<GameObject>();
        
        [Header("Audio")]
        [SerializeField] private ActOutTurnStartSfx[] m_ActOutTurnStartSfxs;

        /// <summary>
        /// The act out being presented: set once ActOutRoutine has waited for actor updates and
        /// cleared by EndActOutRoutine; signal handlers, the VFX callback and IsActOutPresenting
        /// all read it.
        /// </summary>
        private ActOutQueueElement m_CurrentActOut;
        /// <summary>
        /// Id of the act out last started, matched against m_ActOutTurnStartSfxs when the portrait
        /// audio signal fires.
        /// </summary>
        private string m_CurrentActOutId;
        /// <summary>
        /// Gathered in Start, inactive children included, and all populated with the same bark data
        /// before a timeline plays.
        /// </summary>
        private BarkInstanceBhv[] m_BarkInstances;
        private CombatPresentationBhv m_CombatPresentationBhv;
        /// <summary>
        /// Last routine built by RunActOut; on leaving combat its coroutine is stopped and the
        /// presentation ended.
        /// </summary>
        private CombatPresentationRoutine m_CurrentRoutine;
        private DataContextBhv m_DataContextBhv;
        private TimelineAsset m_LastTimelineAsset;
        /// <summary>
        /// Non-immediate act outs waiting for a combat state change or for a non-skill act out to
        /// finish; always taken from index 0, so first in, first out.
        /// </summary>
        private readonly List<ActOutQueueElement> m_PendingStateActOuts = new List<ActOutQueueElement>(3);
        /// <summary>
        /// Immediate, non-skill-block act outs; BeforeSkillPresentation and OnSkillTimelineLoaded
        /// peek at index 0 without removing it, while state changes and finished skill act outs
        /// remove it.
        /// </summary>
        private readonly List<ActOutQueueElement> m_PendingSkillActOuts = new List<ActOutQueueElement>(3);
        /// <summary>
        /// Routines of SKILL_BEFORE act outs, already applied, held until the presentation next
        /// enters PLAY_SKILL and then all added at once.
        /// </summary>
        private readonly Queue<CombatPresentationRoutine> m_PostSkillActOutRoutines = new Queue<CombatPresentationRoutine>(2);
        private Vector3 m_initialMotifLocalPosition;
        private bool m_startedPreloading;
        
        /// <summary>
        /// Two instances so the act out timeline and skill timelines are each muted through their
        /// own muter.
        /// </summary>
        private readonly TimelineSuffixMuter m_ActOutTimelineSuffixMuter = new TimelineSuffixMuter();
        private readonly TimelineSuffixMuter m_SkillTimelineSuffixMuter = new TimelineSuffixMuter();

        #region ActOutHandlers

        private void AddListeners()
        {
            // Registered on entering combat and removed on leaving it, so selections outside
            // combat are not handled here.
            EventManager.AddListener<EventActOutSelected>(HandleProcessedActOut, false, 100);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventActOutSelected>(HandleProcessedActOut);
        }
        
        /// <summary>
        /// Handles building routines for any Act Outs emitted from the Act Out Manager
        /// </summary>
        /// <param name="evt"></param>
        private void HandleProcessedActOut(EventActOutSelected evt)
        {
            // Immediately start run actouts
            if (evt.m_ActOutQueueElement.m_SourceActOut.Definition.m_Type == ActOutType.SKILL_BLOCK)
            {
                // Skill-block act outs bypass the pending lists and get int.MaxValue priority;
                // passing an override also skips the beat lookup, so this routine waits on no beat
                // at its end.
                CombatPresentationRoutine routine = RunActOut(evt.m_ActOutQueueElement, int.MaxValue);
                m_CombatPresentationBhv.AddRoutine(routine);
            }
            else if (evt.m_ActOutQueueElement.m_SourceActOut.Definition.m_Type.m_IsImmediate)
            {
                // Immediate act outs wait for the skill presentation hooks, a state change with a
                // beat, or a finished skill act out.
                m_PendingSkillActOuts.Add(evt.m_ActOutQueueElement);
            }
            else
            {
                // All other act outs wait for RunNextActOut(false), called on every state change
                // and after a non-skill act out finishes.
                m_PendingStateActOuts.Add(evt.m_ActOutQueueElement);
            }
        }

        private void SpawnVFXForEffect(ActOutMapping actOutMapping)
        {
            // An invalid handle spawns nothing; a load that is already done spawns at once,
            // otherwise spawning waits for Completed.
            AsyncOperationHandle<GameObject> opHandle = actOutMapping.VFX.LoadPrefab();

            // load may finish immediately if its already resolved and in memory
            if (opHandle.IsValid())
            {
                if (opHandle.IsDone)
                {
                    VFXLoadedCallback(opHandle);
                }
                else
                {
                    opHandle.Completed += VFXLoadedCallback;
                }
            }

            // lamba this to store references to the Act Out Data before the presentation completes
            void VFXLoadedCallback(AsyncOperationHandle<GameObject> loadedHandle)
            {
                // actOutMapping is captured from the call, while the target guid is read from
                // m_CurrentActOut when the callback runs.
                SpawnVFXUtil.SpawnVFXOnTarget(m_CurrentActOut.m_EffectActorGuids.m_TargetActorGuid, actOutMapping.BonePath, loadedHandle.Result,
                    true);
            }
        }

        #endregion ActOutHandlers

        #region Presentation Routines

        protected override void Start()
        {
            base.Start();
            // Passing true also collects inactive bark instances; each is hidden here and later
            // populated for every timeline act out.
            m_BarkInstances = GetComponentsInChildren<BarkInstanceBhv>(true);
            foreach (BarkInstanceBhv instance in m_BarkInstances)
            {
                instance.gameObject.SetActive(false);
            }

            m_CombatPresentationBhv = GetComponentInParent<CombatPresentationBhv>();
            m_DataContextBhv = GetComponent<DataContextBhv>();
            // Cached so ResetMotifPosition can undo any change to the motifs' local position
            // between presentations.
            m_initialMotifLocalPosition = m_RelationshipMotifs.transform.localPosition;
        }

        /// <summary>
        /// Coroutine for one act out. A bark actor that can't be resolved logs an error and ends
        /// it. Zoom-in act outs play the timeline and wait until it stops; others only raise a bark
        /// event. It then calls ApplyActOut(false), ends the presentation, chains the next pending
        /// act out (skill list if this one's data type is SKILL, else state list) and finally waits
        /// on the given beat, if any.
        /// </summary>
        private IEnumerator ActOutRoutine(ActOutQueueElement actOut, CombatBeat combatBeat)
        {
            // Runs first so the title masks match the current language before anything is shown.
            CheckForCJKLanguages();
            
            // wait for updates
            yield return m_CombatPresentationBhv.WaitForActorUpdates(true, true, true, true);
            
            // Setup Start
            m_CurrentActOut = actOut;
            ActOutDefinition actOutDefinition = actOut.m_SourceActOut.Definition;
            m_CurrentActOutId = actOutDefinition.m_Id;
            TimelineAsset timelineAsset = null;
            
            // Only zoom-in act outs get a timeline; for every other one timelineAsset stays null
            // and the routine takes the plain bark path further down.
            if (actOutDefinition.IsZoomIn)
            {
                timelineAsset = m_TimelineBarkAndEffect;
                if (timelineAsset == null)
                {
                    Debug.LogError("Could not load Act Out Timeline for $" + actOutDefinition.m_Id);
                    yield break;
                }
            }
            
            // Set Effect Performer Skill 
            if (actOutDefinition.m_Type == ActOutType.SKILL_BLOCK)
            {
                // For skill-block act outs the effect target is the actor that plays use_skill; a
                // guid with no actor is skipped by the null check.
                CombatActorBhv effectPerformerActor = QueryGetCombatActorBhv.Trigger(actOut.m_EffectActorGuids.m_TargetActorGuid).CombatActorBhv;
                effectPerformerActor?.CachedActorBhv.AttemptAnimatorTrigger("use_skill");
            }

            QueryGetCombatActorBhv queryGetBarkerPerformer = QueryGetCombatActorBhv.Trigger(actOut.m_BarkActorguids.m_PerformerActorGuid);
            QueryGetCombatActorBhv queryGetBarkingTargetActor = QueryGetCombatActorBhv.Trigger(actOut.m_BarkActorguids.m_TargetActorGuid);

            // we store the intended relationship because the affinity manager's history
            // could have been updated by the time we want to present the state.
            string actOutRelationshipId = null;
            // Only relationship-sourced act outs carry a relationship id; for other sources it
            // stays null, which skips the motif and relationship object steps.
            if (actOut.m_SourceActOut.SourceType == SourceType.RELATIONSHIP)
            {
                actOutRelationshipId = actOut.m_SourceActOut.SourceId;
            }
            
            // Apply Act Out Presentation Routine
            CombatActorBhv barkerPerformerActor = queryGetBarkerPerformer.CombatActorBhv;
            CombatActorBhv barkingTargetActor = queryGetBarkingTargetActor.CombatActorBhv;
            // Bark key derived from the whole queue element; it feeds either the bark instances or
            // the plain bark event.
            string barkLocId = LocalizationCascadingLookup.GetBarkActOutLocKey(actOut);

            if (barkerPerformerActor == null || barkingTargetActor == null)
            {
                Debug.LogError("ActOutPresentationBhv: Act Out Is Not Valid:" + actOut.LogString);
                yield break;
            }

            // The definition's raw display type is cast for the bark calls, and the raw value also
            // drives timeline muting below.
            BarkDisplayType barkDisplayType = CustomEnum<BarkDisplayType>.Cast(actOutDefinition.m_DisplayType);

            // Play Timeline Route
            if (timelineAsset != null)
            {
                if (actOutDefinition.IsZoomIn)
                {
                    // wait for the last timeline to finish 
                    while (barkerPerformerActor.CachedActorBhv.IsTimelinePlaying)
                    {
                        yield return null;
                    }
                    while (barkingTargetActor.CachedActorBhv.IsTimelinePlaying)
                    {
                        yield return null;
                    }
                }
                
                barkerPerformerActor.ResetBarkTriggers();
                barkingTargetActor.ResetBarkTriggers();

                foreach (BarkInstanceBhv instance in m_BarkInstances)
                {
                    // Every instance gets the same performer, key and source, and the empty-string
                    // check runs per instance, so with three instances one missing key logs three
                    // errors.
                    instance.Populate(barkerPerformerActor.GetActorGuid(), barkLocId, barkDisplayType, actOut.m_SourceActOut.SourceType, actOut.m_SourceActOut.SourceId);
                    if (string.IsNullOrEmpty(Locale.Localization.Instance.GetString(barkLocId, true)))
                    {
                        Debug.LogError($"Act Out Barks - LocID:{barkLocId} produced an empty string result", this);
                    }
                }

                // kick off zoom in
                if (actOutDefinition.IsZoomIn)
                {
                    // bark performer starts with zooming in master args
                    ActorSpacingElement barkerPerformerSpacingElement = m_heroSpacingLayout.Area.GetElement(barkerPerformerActor.ActorTeamRank);
                    // The barker takes zoom index 0 and depth priority 20, the target index 1 and
                    // priority 10, each placed by the layout element for its team rank.
                    barkerPerformerActor.AddToZoomIn(0, CombatActorBhv.ZoomInType.ActOut, barkerPerformerSpacingElement, depthSortingPriority: 20);
                    
                    // default priority for targeted actor
                    ActorSpacingElement targetActorSpacingElement = m_heroSpacingLayout.Area.GetElement(barkingTargetActor.ActorTeamRank);
                    barkingTargetActor.AddToZoomIn(1, CombatActorBhv.ZoomInType.ActOut, targetActorSpacingElement, depthSortingPriority: 10);
                    
                    // show motifs
                    if (actOutRelationshipId != null)
                    {
                        // there is not always an intended relationship
                        m_RelationshipMotifs.Show(actOutRelationshipId);
                    }

                    // hide actor info ui on advisor
                    if (QueryActorInfoUi.TryGet(barkingTargetActor.GetActorGuid(), out ActorInfoUiBhv actorInfoUiBhv))
                    {
                        // The target's info UI stops refreshing for the zoom-in and is turned back
                        // on after playback or by RefreshActorInfo from the timeline.
                        actorInfoUiBhv.CanRefresh = false;
                    }

                    m_heroSpacingLayout.TeamLayout.ZoomTweenGroup.Progress = 1f;
                }
                
                // handle relationship motifs
                if (actOutRelationshipId != null)
                {
                    foreach (SetGameObjectByStringBhv setGameObjectByStringBhv in m_SetActiveByRelationships)
                    {
                        setGameObjectByStringBhv.Show(actOutRelationshipId);
                    }
                }

                // get effect actors
                QueryGetCombatActorBhv queryGetEffectPerformer = QueryGetCombatActorBhv.Trigger(actOut.m_EffectActorGuids.m_PerformerActorGuid);
                QueryGetCombatActorBhv queryGetEffectTarget = QueryGetCombatActorBhv.Trigger(actOut.m_EffectActorGuids.m_TargetActorGuid);
                CombatActorBhv effectPerformerActor = queryGetEffectPerformer.CombatActorBhv;
                CombatActorBhv effectTargetActor = queryGetEffectTarget.CombatActorBhv;
                
                // The effect guids may not resolve to actors; the log tolerates either being
                // null.
                RedDebug.Log(TextBasedEditorPrefsBaseType.COMBAT_PRESENTATION_TAG, $"Starting {actOutDefinition.m_Id} Act Out presentation from {effectPerformerActor?.name} to {effectTargetActor?.name}", gameObject);

                AddTarget(barkerPerformerActor, activeCharacter: true, performerIndex: 0);
                // Index 0 adds the barker as the performer; -1 adds the barked-at actor as a target.
                AddTarget(barkingTargetActor, activeCharacter: true, performerIndex: -1);
                AddInactiveCharacters(new uint[] { barkerPerformerActor.GetActorGuid(), barkingTargetActor.GetActorGuid() });
                
                // mute actors depending on display type
                m_ActOutTimelineSuffixMuter.MuteTimelineBySuffix(timelineAsset, actOutDefinition.m_DisplayType);

                if (m_RelationshipPortrait != null)
                {
                    m_RelationshipPortrait.SetActOutData(actOut.m_SourceActOut, barkerPerformerActor.GetActorGuid(), barkingTargetActor.GetActorGuid());
                }
                
                // Restores the motifs' cached start position before each play.
                ResetMotifPosition();

                // begin playing
                MyPlayableDirector.Play(timelineAsset);
                
                // map camera
                CinemachineHelperUtil.SetCinemachineBrainOnTimelineAsset(timelineAsset, MyPlayableDirector);
                // The UI blocker stays on for the whole playback and is switched off once the
                // director stops.
                CombatUiBhv.Instance.SetUIBlockerActive(true);
                
                // Polls once per frame until the director stops; apply-effect and other timeline
                // signals arrive during this wait through OnNotify.
                while (PlayableDirectorUtil.IsPlaying(MyPlayableDirector))
                {
                    yield return null;
                }
                
                // Undoes the zoom-in: both actors leave the ActOut zoom, the motifs hide and the
                // target's info UI may refresh again.
                if (actOutDefinition.IsZoomIn)
                {
                    // reset
                    barkerPerformerActor.RemoveFromZoomIn(CombatActorBhv.ZoomInType.ActOut);
                    barkingTargetActor.RemoveFromZoomIn(CombatActorBhv.ZoomInType.ActOut);
                    m_RelationshipMotifs.Hide();

                    // show actor info ui on advisor
                    if (QueryActorInfoUi.TryGet(barkingTargetActor.GetActorGuid(), out ActorInfoUiBhv actorInfoUiBhv))
                    {
                        actorInfoUiBhv.CanRefresh = true;
                    }
                }
                
                CombatUiBhv.Instance.SetUIBlockerActive(false);
            }
            // Otherwise we just trigger the bark to make %s for the buff definition work correctly
            else
            {
                // Non-zoom act outs only raise a bark event with the act out as source, so no
                // timeline, zoom or UI blocker is involved.
                EventBark.Trigger(barkerPerformerActor.GetActorGuid(), barkLocId, barkDisplayType, true, SourceType.ACT_OUT, actOutDefinition.m_Id);
            }
            
            // With false the act out is applied here only when no VFX mapping has its id; mapped
            // act outs are left to the apply-effect signal or ApplyActOut(true).
            ApplyActOut(false);

            // close the routine   
            EndActOutRoutine();
            
            // start the next skill
            CombatPresentationRoutine combatPresentationRoutine = RunNextActOut(actOutDefinition.m_Type.m_ActOutDataType == ActOutDataType.SKILL, out ActOutQueueElement actOutToRun);
            // The chained routine is added before this routine waits on its beat, so the next act
            // out is queued while this one finishes.
            if (combatPresentationRoutine != null)
            {
                m_CombatPresentationBhv.AddRoutine(combatPresentationRoutine);
            }

            // A beat exists only when no priority override was given, so skill-block act outs end
            // here without waiting.
            if (combatBeat != null)
            {
                // Finished
                yield return combatBeat.WaitForBeat();
            }
        }

        /// <summary>
        /// Moves the director to the end of its timeline before stopping it, clears its asset and
        /// targets, then clears m_CurrentRoutine and m_CurrentActOut so IsActOutPresenting reports
        /// false.
        /// </summary>
        private void EndActOutRoutine()
        {
            PlayableDirectorUtil.ForceDirectorToEndOfTimeline(MyPlayableDirector);
            MyPlayableDirector.Stop();
            MyPlayableDirector.playableAsset = null;
            ClearTargets();

            m_CurrentRoutine = null;
            m_CurrentActOut = null;
        }

        /// <summary>
        /// Returns the first serialized beat whose state equals the current presentation state, or
        /// null when none matches.
        /// </summary>
        private CombatBeat GetCurrentBeat()
        {
            CombatPresentationState currentState = m_CombatPresentationBhv.CurrentPresentationState;

            foreach (CombatBeat combatBeat in m_CombatBeats)
            {
                if (combatBeat.combatPresentationState == currentState)
                {
                    return combatBeat;
                }
            }

            return null;
        }

        /// <summary>
        /// Priority comes from the override when given, otherwise from the current beat, or 1000
        /// with no beat. Example: a skill-block act out gets int.MaxValue and a null beat; a state
        /// act out during a state whose beat has priority 50 gets 50 and waits on that beat. The
        /// routine is only built and stored as m_CurrentRoutine here; callers add it to the
        /// presentation.
        /// </summary>
        private CombatPresentationRoutine RunActOut(ActOutQueueElement actOut, int? priorityOverride)
        {
            int priority = 1000;
            CombatBeat combatBeat = null;
            if (priorityOverride.HasValue)
            {
                priority = priorityOverride.Value;
            }
            else
            {
                combatBeat = GetCurrentBeat();
                if (combatBeat != null)
                {
                    priority = combatBeat.Priority;
                }
            }

            m_CurrentRoutine = new CombatPresentationRoutine(ActOutRoutine(actOut, combatBeat), "Running Act Out",
                gameObject, priority);
            return m_CurrentRoutine;
        }

        /// <summary>
        /// Asks the act out manager to select the next combat act out, then takes the oldest entry
        /// from the skill or state list per the flag and builds its routine; if that list is empty
        /// it returns null with actOutToRun null, and the other list is never touched.
        /// </summary>
        private CombatPresentationRoutine RunNextActOut(bool runSkillActOuts, out ActOutQueueElement actOutToRun)
        {
            actOutToRun = null;
            RunBhv.Instance.ActOutManager.SelectNextActOut(ActOutQueueType.COMBAT);
            if (runSkillActOuts)
            {
                if (this.m_PendingSkillActOuts.Count > 0)
                {
                    actOutToRun = this.m_PendingSkillActOuts[0];
                    this.m_PendingSkillActOuts.RemoveAt(0);
                }
            }
            else if (m_PendingStateActOuts.Count > 0)
            {
                actOutToRun = this.m_PendingStateActOuts[0];
                this.m_PendingStateActOuts.RemoveAt(0);
            }

            if (actOutToRun != null)
            {
                return RunActOut(actOutToRun, null);
            }

            return null;
        }

        private void ResetMotifPosition()
        {
            // Reset the position of the Motifs
            m_RelationshipMotifs.transform.localPosition = m_initialMotifLocalPosition;
        }
        #endregion

        #region Signals

        /// <summary>
        /// Ignored outside play mode; after the base handling, an ApplyEffectSignal from a signal
        /// emitter applies the current act out, while other notifications only reach the base
        /// class.
        /// </summary>
        public override void OnNotify(Playable origin, INotification notification, object context)
        {
            if (!Application.isPlaying)
            {
                return;
            }
            
            base.OnNotify(origin, notification, context);

            if ((notification as SignalEmitter)?.asset is ApplyEffectSignal applyEffectSignal)
            {
                m_CurrentActOut.AttemptApply();
            }
        }

        public void OnPortraitShowAudioSignal()
        {
            // Reacts only during the bark-and-effect timeline; the first sound entry with the
            // current act out id plays, and nothing plays if none matches.
            if (MyPlayableDirector.playableAsset != m_TimelineBarkAndEffect)
            {
                return;
            }
            
            ActOutTurnStartSfx actOutTurnStartSfx = Array.Find(m_ActOutTurnStartSfxs, sfx => sfx.m_actOutId == m_CurrentActOutId);

            if (actOutTurnStartSfx != null)
            {
                AudioMgr.Instance.Play(actOutTurnStartSfx.m_eventRef);
            }
        }

        /// <summary>
        /// Spawns the VFX of the first mapping whose id equals the current act out's; act outs
        /// without a mapping spawn nothing.
        /// </summary>
        public void SpawnVfx()
        {
            // Search for the right vfx
            foreach (ActOutMapping actOutMapping in m_ActOutVfxMappings)
            {
                if (actOutMapping.ActOutId == m_CurrentActOut.m_SourceActOut.Definition.m_Id)
                {
                    SpawnVFXForEffect(actOutMapping);
                    return;
                }
            }
        }
        
        /// <summary>
        /// With a mapping for the current id, the act out is applied only when called with true and
        /// ApplyInZoomIn is set; with no mapping, only the call with false applies it. Example: a
        /// mapped act out with ApplyInZoomIn false is applied by neither call, leaving it to the
        /// ApplyEffectSignal.
        /// </summary>
        public void ApplyActOut(bool duringZoomIn)
        {

            // Search for the right vfx, and process the act out apply logic there (if needed)
            foreach (ActOutMapping actOutMapping in m_ActOutVfxMappings)
            {
                if (actOutMapping.ActOutId == m_CurrentActOut.m_SourceActOut.Definition.m_Id)
                {
                    if (actOutMapping.ApplyInZoomIn && duringZoomIn)
                    {
                        m_CurrentActOut.AttemptApply();
                    }
                    return;
                }
            }
            
            // If no matching actout, we don't want to wait for a zoom in option, apply it here
            if (duringZoomIn == false)
            {
                m_CurrentActOut.AttemptApply();
            }
        }

        /// <summary>
        /// Called from IActOutChangePortrait.playable m_RefreshActorInfoText
        /// </summary>
        public void RefreshActorInfo()
        {
            // If the query fails an error will hold up the entire call stack   
            if (QueryActorInfoUi.TryGet(m_CurrentActOut.m_BarkActorguids.m_TargetActorGuid, out ActorInfoUiBhv actorInfoUiBhv))
            {
                // Only the bark target's info UI is re-enabled; with no UI found nothing changes.
                actorInfoUiBhv.CanRefresh = true;
            }
        }

        /// <summary>
        /// When the current language relies on fallback fonts every title mask is disabled and
        /// every shine object hidden; otherwise all are enabled and shown.
        /// </summary>
        public void CheckForCJKLanguages()
        {
            bool isUsingFallbackDependantFont = Localization.Instance.GetLanguage().IsFallbackReliant;
            
            foreach (Mask mask in this.m_relationshipTitleMasks)
            {
                mask.enabled = !isUsingFallbackDependantFont;
            }
            
            foreach (GameObject relationshipTitleShineObject in this.m_relationshipTitleShineObjects)
            {
                relationshipTitleShineObject.SetActive(!isUsingFallbackDependantFont);
            }
        }
        #endregion

        #region GameMode Events

        public void OnGameModeEnterStart(GameModeType mode, bool isLoad)
        {
            // Only combat registers the selection listener.
            if (mode != GameModeType.COMBAT)
            {
                return;
            }

            AddListeners();
        }

        /// <summary>
        /// Unless m_startedPreloading is set, it starts loading every mapped prefab and returns
        /// true; when set, it returns true while any mapped prefab is not loaded and false once all
        /// are.
        /// </summary>
        public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
        {
            if (m_startedPreloading)
            {
                foreach (ActOutMapping actOutVfxMapping in m_ActOutVfxMappings)
                {
                    if (!actOutVfxMapping.VFX.IsLoaded)
                    {
                        return true;
                    }
                }
                return false;
            }
            
            foreach (ActOutMapping actOutVfxMapping in m_ActOutVfxMappings)
            {
                actOutVfxMapping.VFX.LoadPrefab();
            }

            return true;
        }

        public void OnGameModeExitStart(GameModeType mode)
        {
            if (mode != GameModeType.COMBAT)
            {
                return;
            }

            // A running act out has its coroutine stopped and presentation ended, and only then
            // are deferred SKILL_BEFORE routines dropped; the listener and all mapped VFX are
            // released either way.
            if (this.m_CurrentRoutine != null)
            {
                StopCoroutine(m_CurrentRoutine.Routine);
                EndActOutRoutine();
                
                m_PostSkillActOutRoutines.Clear();
            }
            
            RemoveListeners();

            // Release VFXs
            foreach (ActOutMapping actOutVfxMapping in m_ActOutVfxMappings)
            {
                actOutVfxMapping.VFX.Unload();
            }
        }

        #endregion

        #region Skill Presentation

        /// <summary>
        /// Peeks at the oldest pending skill act out without removing it and prepares its portrait,
        /// using the effect actor guids, and relationship visuals before the skill. The
        /// relationship shown is the current one of the bark actors' connection, not a stored id as
        /// in ActOutRoutine. Always returns null, so no extra routine runs before the skill.
        /// </summary>
        public CombatPresentationRoutine BeforeSkillPresentation(IList<SkillPresentationData> skillPresentations)
        {
            if (this.m_PendingSkillActOuts.Count == 0)
            {
                return null;
            }
            
            ResetMotifPosition();
            ActOutQueueElement pendingActOut = this.m_PendingSkillActOuts[0];

            AffinityConnection connection = RunBhv.Instance.AffinityManager.GetConnection(pendingActOut.m_BarkActorguids.m_PerformerActorGuid,
                                                                                          pendingActOut.m_BarkActorguids.m_TargetActorGuid);

            if (m_RelationshipPortrait != null)
            {
                m_RelationshipPortrait.SetActOutData(pendingActOut.m_SourceActOut,
                                                     pendingActOut.m_EffectActorGuids.m_PerformerActorGuid,
                                                     pendingActOut.m_EffectActorGuids.m_TargetActorGuid);
            }
            
            // handle relationship motifs
            foreach (SetGameObjectByStringBhv setGameObjectByStringBhv in m_SetActiveByRelationships)
            {
                setGameObjectByStringBhv.Show(connection.GetCurrentRelationship().m_Id);
            }
            m_RelationshipMotifs.Show(connection.GetCurrentRelationship().m_Id);
            
            return null;
        }
        
        public void StartSkillPresentation(IList<SkillPresentationData> skillPresentations, CombatPresentationBhv combatPresentation)
        {
        }

        public CombatPresentationRoutine AfterSkillPresentation(IList<SkillPresentationData> skillPresentations)
        {
            return null;
        }

        /// <summary>
        /// Mutes the loaded skill timeline by the display type of the oldest pending skill act out,
        /// which stays queued.
        /// </summary>
        public void OnSkillTimelineLoaded(PlayableDirector playableDirector, TimelineAsset timelineAsset, IList<SkillPresentationData> skillPresentations)
        {
            if (m_PendingSkillActOuts.Count == 0)
            {
                return;
            }

            ActOutQueueElement pendingActOut = m_PendingSkillActOuts[0];
            
            // mute actors depending on display type
            m_SkillTimelineSuffixMuter.MuteTimelineBySuffix(timelineAsset, pendingActOut.m_SourceActOut.Definition.m_DisplayType);
        }

        /// <summary>
        /// Entering PLAY_SKILL with deferred routines adds them all; otherwise, with a skill act
        /// out pending and a beat for the new state, the oldest runs at that beat's priority. Then
        /// the next state act out is taken: a SKILL_BEFORE one is applied at once and its routine
        /// deferred until PLAY_SKILL, any other is added to the given presentation; e.g. a
        /// SKILL_BEFORE bark chosen before a skill applies now but plays only once PLAY_SKILL
        /// begins.
        /// </summary>
        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            if (!Application.IsPlaying(this))
            {
                return; //edge case observed
            }
            
            if (enterState == CombatPresentationState.PLAY_SKILL && m_PostSkillActOutRoutines.Count > 0)
            {
                // remove all post skill act outs from pending list
                while (m_PostSkillActOutRoutines.Count > 0)
                {
                    CombatPresentationRoutine routine = m_PostSkillActOutRoutines.Dequeue();
                    m_CombatPresentationBhv.AddRoutine(routine);
                }
            }
            else if (this.m_PendingSkillActOuts.Count > 0 && GetCurrentBeat() != null)
            {
                // not time to play the post skill quote
                ActOutQueueElement pendingActOut = this.m_PendingSkillActOuts[0];
                this.m_PendingSkillActOuts.Remove(pendingActOut);
                    
                CombatPresentationRoutine routine = RunActOut(pendingActOut, null);
                m_CombatPresentationBhv.AddRoutine(routine);
            }
            
            // run the next state act out as well, pending skill acts have priority
            CombatPresentationRoutine combatPresentationRoutine = RunNextActOut(false, out ActOutQueueElement actOutToRun);
            if (combatPresentationRoutine != null)
            {
                if (actOutToRun.m_SourceActOut.Definition.m_Type == ActOutType.SKILL_BEFORE)
                {
                    actOutToRun.AttemptApply();
                    m_PostSkillActOutRoutines.Enqueue(combatPresentationRoutine);
                }
                else
                {
                    combatPresentationBhv.AddRoutine(combatPresentationRoutine);
                }
            }
        }

        /// <summary>
        /// True from the moment ActOutRoutine sets the current act out until EndActOutRoutine
        /// clears it; a routine still waiting for actor updates doesn't count.
        /// </summary>
        public bool IsActOutPresenting()
        {
            return m_CurrentActOut != null;
        }

        #endregion

        #region Structures

        /// <summary>
        /// Inspector entry tying an act out id to a VFX prefab, the bone path it spawns on at the
        /// effect target, and whether ApplyActOut(true) applies the act out.
        /// </summary>
        [Serializable]
        public class ActOutMapping
        {
            [SerializeField] private string m_actOutId;
            [SerializeField] private string m_bonePath;
            [SerializeField] private GameObjectMapEntry m_vfx;
            [SerializeField] private bool m_applyInZoomIn;
            
            public string ActOutId => m_actOutId;
            public string BonePath => m_bonePath;
            public GameObjectMapEntry VFX => m_vfx;
            public bool ApplyInZoomIn => m_applyInZoomIn;
        }

        /// <summary>
        /// Inspector entry linking an act out id to the sound event played when the portrait audio
        /// signal fires.
        /// </summary>
        [Serializable]
        public class ActOutTurnStartSfx
        {
            public string m_actOutId;
            public EventReference m_eventRef;
        }

        #endregion structures
        
        #region Test

        public void SerializedFieldValidationTest()
        {
            // currently these are the only serialized fields we require to not be null
            // others can be configured later or not used at all as the design evolves
            MonobehaviourTestHelpers.AssertReferenceHelper(this, m_TimelineJustBark, nameof(m_TimelineJustBark));
            MonobehaviourTestHelpers.AssertReferenceHelper(this, m_TimelineBarkAndEffect, nameof(m_TimelineBarkAndEffect));
        }
        #endregion
    }
}
