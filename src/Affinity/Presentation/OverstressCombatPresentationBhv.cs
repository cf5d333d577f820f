/*
 * Plays the combat presentation for overstressed actors. When a configured combat beat matches the
 * presentation state being entered or updated, a routine is queued on the combat presentation.
 * That routine waits for pop text to finish, then resolves overstressed actors one at a time. For
 * each actor it applies the overstress through the stress manager, picks a positive, negative or
 * specialized timeline, binds the actor's health bar, populates the bark instances and plays the
 * timeline with a zoom-in. It then applies the pending overstress while collecting affinity
 * leaning changes, and shows them later. While in combat mode it also turns affinity tick triggers
 * into barks.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Affinity.Events;
using Assets.Code.Animation;
using Assets.Code.Animation.Tweens;
using Assets.Code.Audio;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Stress;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Queries;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Assets.Code.Bark;
using Assets.Code.Utils;

namespace Assets.Code.Affinity.Presentation
{
    public class OverstressCombatPresentationBhv : PresentationTimelinePlayerBase, IOnCombatPresentationStateChange, IOnCombatPresentationStateUpdate, IGameModeEnterComplete, IGameModeExitStart
    {
        /// <summary>
        /// Links an overstress definition id to a specialized timeline and to the audio event that
        /// OnSpecializedOverstressPresentationStartAudioSignal plays when that timeline is the
        /// current one.
        /// </summary>
        [System.Serializable]
        public class OverstressTimelineData
        {
            public string Id => m_Id;
            public TimelineAsset Timeline => m_TimelineAsset;
            public EventReference EventRef => m_eventRef;

            [SerializeField] string m_Id;
            [SerializeField] TimelineAsset m_TimelineAsset;
            [SerializeField] EventReference m_eventRef;
        }

        /// <summary>
        /// Both keys share one name: it is looked up as an exposed reference on control tracks and
        /// as a track name for generic bindings, on every child director.
        /// </summary>
        const string EXPOSED_REFERENCE_HEALTH_BAR = "health_bar";
        const string GENERIC_BINDING_HEALTH_BAR = "health_bar";
        const string INFO_AFFINITY_PRESENTATION = "Affinity Presentation";

        /// <summary>
        /// Gathered in Start, including inactive children, and all filled with the same speaker,
        /// key and display type by SetupBark.
        /// </summary>
        private BarkInstanceBhv[] m_BarkInstances;
        /// <summary>
        /// Set by ShowAffinityChanges and reset at the start of WaitAndPlayAffinityChanges, so only
        /// a signal arriving after that reset ends the wait early.
        /// </summary>
        private bool m_playAffinityChanges;
        /// <summary>
        /// Holds the most recently queued routine; RunOverstressSequence writes its Info text while
        /// waiting for an actor's timeline.
        /// </summary>
        private CombatPresentationRoutine m_CurrentPresentationRoutine;

        /// <summary>
        /// Written only by the affinity tick handler; IsPositiveChange reads its sign.
        /// </summary>
        int m_CurrentLeaningChange;
        uint m_CurrentSpeaker;

        /// <summary>
        /// FormerlySerializedAs keeps values that were serialized under the old field name.
        /// </summary>
        [FormerlySerializedAs("m_AffinityBeats")]
        [SerializeField] CombatBeat[] m_EnterStateCombatBeats;
        /// <summary>
        /// Checked on every state update, unlike the enter beats, which are only checked when a
        /// state is entered.
        /// </summary>
        [SerializeField] CombatBeat[] m_UpdateStateCombatBeats;

        [SerializeField] DataContextBhv m_DataContextBhv;

        [Header("Overstress")]
        [SerializeField] TimelineAsset m_OverstressPositiveTimeline;
        [SerializeField] TimelineAsset m_OverstressNegativeTimeline;
        /// <summary>
        /// Searched only when the base timeline for the definition's sign is assigned; every
        /// matching entry overwrites the choice, so the last match wins.
        /// </summary>
        [SerializeField] OverstressTimelineData[] m_SpecializedOverstressTimelines = System.Array.Empty<OverstressTimelineData>();

        [Header("CJK Fixes")]
        // this is a lot of boilerplate to control plenty differently modified ui elements with CJK logic in one order, unified timing. 
        // it is the lesser evil so far. future UI design should keep this in mind. 
        [SerializeField] List<Mask> m_textLabelMasks = new List<Mask>();
        [SerializeField] List<GameObject> m_textMaskGlowObjects = new List<GameObject>();

        /// <summary>
        /// Element 0 of this layout's area is the zoom target for the resolving actor.
        /// </summary>
        [SerializeField] ActorSpacingLayout m_MeltdownZoomLayout;
        /// <summary>
        /// Reset to 0 before playback and copied into the zoom tween's progress every frame while
        /// the director plays; this class never changes it otherwise.
        /// </summary>
        [SerializeField][Range(0.0f, 1.0f)] float m_ZoomInBlend;

        // True: Affinity increased
        // False: Affinity decreased
        public bool IsPositiveChange
        {
            // A change of 0 counts as negative, so a zero-leaning tick barks with NEGATIVE
            // display.
            get => m_CurrentLeaningChange > 0;
        }

        #region Affinity Presentation

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            // This is for editor mode only! Our PresentationTimelinePlayerBaseEditor for editor needs the method to be 
            // available to popluate the entry options in the dropdown menu for the development. 
            // Play mode will be handled from our combat state machine.
            if (!Application.IsPlaying(this)) { return; }

            TrySchedulePresentation(enterState, combatPresentationBhv, m_EnterStateCombatBeats);
        }

        public void OnCombatPresentationStateUpdate(CombatPresentationState state, CombatPresentationBhv combatPresentationBhv)
        {
            // No play-mode guard here, unlike OnCombatPresentationStateChange.
            TrySchedulePresentation(state, combatPresentationBhv, m_UpdateStateCombatBeats);
        }

        void TrySchedulePresentation(CombatPresentationState state, CombatPresentationBhv combatPresentationBhv, CombatBeat[] combatBeats)
        {
            // Nothing is queued without a live combat instance.
            if (!CombatBhv.HasInstance(false)) { return; };
            // Each matching beat queues its own routine with that beat's priority; if two beats
            // match, two routines are added and the field keeps only the last.
            foreach (CombatBeat combatbeat in combatBeats)
            {
                if (combatbeat.combatPresentationState == state)
                {
                    m_CurrentPresentationRoutine = new CombatPresentationRoutine(CheckForPresentation(combatPresentationBhv, combatbeat), "Affinity Presentation: Starting", this.gameObject, combatbeat.Priority);
                    combatPresentationBhv.AddRoutine(m_CurrentPresentationRoutine);
                }
            }
        }

        IEnumerator CheckForPresentation(CombatPresentationBhv combatPresentation, CombatBeat combatBeat)
        {
            // With no overstressed actor the routine ends at once; otherwise it yields frame by
            // frame until pop text stops displaying, then resolves overstresses.
            bool playOverstressed = false;

            if (RunBhv.Instance.StressManager.GetIsAnyActorOverstressed())
            {
                playOverstressed = true;
            }

            if (playOverstressed)
            {
                while (PopTextManager.Instance.IsPopTextDisplaying(true)) { yield return null; }
            }
            else
            {
                yield break;
            }

            if (playOverstressed)
            {
                yield return PlayOverstresses(combatPresentation);
            }
        }

        IEnumerator PlayOverstresses(CombatPresentationBhv combatPresentation)
        {
            // Loops until no actor is overstressed; each pass runs ProcessOverstressedActor, which
            // is expected to clear the first actor's state, otherwise the loop ends.
            while (RunBhv.Instance.StressManager.GetIsAnyActorOverstressed())
            {
                // The guid is captured before the sequence so it can be compared with the first
                // overstressed actor afterwards.
                uint resolveActorGuid = RunBhv.Instance.StressManager.GetFirstOverstressedActorGuid();
                yield return RunOverstressSequence(resolveActorGuid, combatPresentation);
                if (RunBhv.Instance.StressManager.GetFirstOverstressedActorGuid() == resolveActorGuid)
                {
                    yield break;
                }
            }
        }

        #endregion

        #region Affinity Assets

        /// <summary>
        /// Added on entering combat mode; removed on leaving it and on destroy.
        /// </summary>
        void AddEventListeners()
        {
            EventManager.AddListener<EventAffinityTickTriggerApplied>(HandleEventAffinityTickTriggerApplied);
        }

        void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventAffinityTickTriggerApplied>(HandleEventAffinityTickTriggerApplied);
        }

        // Handler for barks after affinity tick.
        void HandleEventAffinityTickTriggerApplied(EventAffinityTickTriggerApplied evt)
        {
            // Ticks without an instance are ignored and leave the stored leaning change as it was.
            if (evt.m_AffinityTickTriggerInstance == null) { return; }

            m_CurrentLeaningChange = evt.m_AffinityTickTriggerInstance.m_LeaningChange;

            BarkDisplayType barkDisplayType = (IsPositiveChange ? BarkDisplayType.POSITIVE : BarkDisplayType.NEGATIVE);
            string locKey = LocalizationCascadingLookup.GetBarkAffinityTickTriggerKey(evt.m_AffinityTickTriggerInstance);

            // The bark is raised as an event tagged with the AFFINITY source and the tick
            // trigger's id.
            Bark.Events.EventBark.Trigger(evt.m_AffinityTickTriggerInstance.BarkingSpeakerActorGuid, locKey, barkDisplayType, true, SourceType.AFFINITY, evt.m_AffinityTickTriggerInstance.m_Id);
        }

        #endregion

        protected override void Start()
        {
            base.Start();
            // Passing true also returns components on inactive objects, which is why they can all
            // be deactivated afterwards.
            m_BarkInstances = GetComponentsInChildren<BarkInstanceBhv>(true);

            // deactivate barks after get component. get component needs to gather all 
            // associated gameobject (hence also the inactive elements) first
            foreach (BarkInstanceBhv barkInstance in m_BarkInstances)
            {
                barkInstance.gameObject.SetActive(false);
            }
        }

        void OnDestroy()
        {
            RemoveEventListeners();
        }

        IEnumerator RunOverstressSequence(uint resolveActorGuid, CombatPresentationBhv combatPresentation)
        {
            // The local handler captures the variable, not the list, so reassigning it before
            // subscribing later makes the handler fill the new list.
            var dataLeanChanges = new List<EventAffinityConnectionLeaningChange>();

            void handleLeanChange(EventAffinityConnectionLeaningChange evt)
            {
                dataLeanChanges.Add(evt);
            }

            // Get ActorBhv.
            QueryGetCombatActorBhv query = QueryGetCombatActorBhv.Trigger(resolveActorGuid);
            CombatActorBhv testActorBhv = query.CombatActorBhv;

            if (testActorBhv == null)
            {
                Debug.LogError("Meltdown ActorBhv could not be found", gameObject);
            }
            else
            {
                // Yields frame by frame until the actor's own timeline stops, updating the
                // routine's Info each frame.
                while (testActorBhv.CachedActorBhv.IsTimelinePlaying)
                {
                    m_CurrentPresentationRoutine.Info = $"{INFO_AFFINITY_PRESENTATION}: Waiting for {testActorBhv.name} to finish Timeline ";
                    yield return null;
                }
            }

            // Fallback-reliant languages turn the masks and glow objects off; every other language
            // turns them on.
            bool isFallbackReliant = Localization.Instance.GetLanguage().IsFallbackReliant;
            foreach (var textMask in m_textLabelMasks)
            {
                textMask.enabled = !isFallbackReliant;
            }
            foreach (var glowObject in m_textMaskGlowObjects)
            {
                glowObject.SetActive(!isFallbackReliant);
            }

            float previousValue = testActorBhv.ActorInstance.DisplayedHp;
            // A null definition ends the sequence here, before the pause request, UI blocker or
            // targets are set, so nothing needs undoing.
            RunBhv.Instance.StressManager.ProcessOverstressedActor(resolveActorGuid, out OverstressDefinition overstressDefinition);

            if (overstressDefinition != null)
            {
                string overstressName = Localization.Instance.GetString($"overstress_{overstressDefinition.m_Id}", true);
                m_DataContextBhv.SetStringValue("overstress_label", overstressName);
            }
            else
            {
                yield break;
            }

            // The localized label is a format string and gets the actor's name as its argument.
            string overstressActorName = string.Format(Localization.Instance.GetString("actor_resolve_is_tested_label", true), testActorBhv.ActorInstance.ActorName);
            m_DataContextBhv.SetStringValue("actor_resolve_label", overstressActorName);

            // Targeting and raised sorting are undone after playback by RefreshSorting(false) and
            // ClearTargets.
            AddTarget(testActorBhv, true);
            testActorBhv.RefreshSorting(true);

            var healthBar = default(StatusBarBhv);
            // Pop text stays paused until RemovePauseRequest near the end of the sequence.
            PopTextManager.Instance.AddPauseRequest(this);

            TimelineAsset timelineAsset = overstressDefinition.IsPositive ? m_OverstressPositiveTimeline : m_OverstressNegativeTimeline;
            if (timelineAsset != null)
            {
                foreach (OverstressTimelineData timelineData in m_SpecializedOverstressTimelines)
                {
                    // The id comparison uses the invariant culture and ignores case.
                    if (timelineData.Id.Equals(overstressDefinition.m_Id, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        timelineAsset = timelineData.Timeline;
                    }
                }
            }

            // we can keep this assignment as is. The main reason we set it the first time is to 
            // provide a reference when creating a new binding
            MyPlayableDirector.playableAsset = timelineAsset;

            // The health bar is bound only if health is visible and the actor's info UI is found;
            // otherwise healthBar stays null and the later unpause is skipped.
            if (testActorBhv.ActorInstance.GetIsHealthVisible()
                && QueryActorInfoUi.TryGet(resolveActorGuid, out ActorInfoUiBhv actorInfoUi))
            {
                healthBar = actorInfoUi.HealthBar;
                healthBar.SetValue(testActorBhv.ActorInstance.DisplayedHp, testActorBhv.ActorInstance.DisplayedHpMax);

                PlayableDirector[] playableDirectors = transform.GetComponentsInChildren<PlayableDirector>();
                bool isReferenceOverridden = false;
                foreach (PlayableDirector playableDirector in playableDirectors)
                {
                    // The |= keeps the result true once any director accepts either binding, so
                    // the bar's own updates are paused only when the timeline is actually wired to
                    // it.
                    isReferenceOverridden |= CombatTimelineUtils.TrySetReferenceValue<ControlTrack, ControlPlayableAsset>(playableDirector, EXPOSED_REFERENCE_HEALTH_BAR, healthBar.gameObject);
                    isReferenceOverridden |= CombatTimelineUtils.TrySetGenericBinding<TrackAsset>(playableDirector, GENERIC_BINDING_HEALTH_BAR, healthBar.gameObject);
                }

                healthBar.UpdatePaused = isReferenceOverridden;
            }

            {
                // The bark key is built from "bark", the definition id and the actor's data id;
                // the display type follows the sign of the definition's leaning change, with 0
                // giving NEGATIVE.
                string barkLocKey = LocalizationCascadingLookup.GetLocKey("bark", overstressDefinition.m_Id, query.CombatActorBhv.ActorInstance.ActorDataId);

                SetupBark(resolveActorGuid, barkLocKey, overstressDefinition.m_LeaningChange > 0 ? BarkDisplayType.POSITIVE : BarkDisplayType.NEGATIVE);
            }

            // The UI blocker stays on for the whole timeline playback and is switched off right
            // after it stops.
            CombatUiBhv.Instance.SetUIBlockerActive(true);
            
            // Here we play the overstress animation.
            MyPlayableDirector.Play();

            ActorSpacingElement resolveElement = m_MeltdownZoomLayout.Area.GetElement(0);
            testActorBhv.AddToZoomIn(0, CombatActorBhv.ZoomInType.Stress, resolveElement);
            AddInactiveCharacters(new uint[] { resolveActorGuid });

            // If this is triggered from an authored timeline, the originating timeline will have the
            // editor flag "Ignore Tween Groups" set. This will prevent tweens started by authored
            // SmallScaleShake (see CombatTimelineUtilities.AddSmallScaleShake) from halting before
            // they are completed.
            TweenBase zoomInTween = testActorBhv.GetZoomTween();
            // Every frame while the director plays, the zoom tween's progress follows
            // m_ZoomInBlend, starting at 0.
            zoomInTween.IgnoreTweenGroups = true;
            m_ZoomInBlend = 0.0f;
            while (PlayableDirectorUtil.IsPlaying(MyPlayableDirector))
            {
                zoomInTween.Progress = m_ZoomInBlend;
                yield return null;
            }

            dataLeanChanges = new List<EventAffinityConnectionLeaningChange>(3);
            // The listener is attached only around ApplyPendingOverstress, so only leaning changes
            // raised during that call are collected; 3 is just the initial capacity.
            EventManager.AddListener<EventAffinityConnectionLeaningChange>(handleLeanChange);
            testActorBhv.ActorInstance.ApplyPendingOverstress();
            EventManager.RemoveListener<EventAffinityConnectionLeaningChange>(handleLeanChange);

            // StartCoroutine runs the coroutine up to its first yield right away, resetting
            // m_playAffinityChanges before the director is stopped below.
            StartCoroutine(WaitAndPlayAffinityChanges(dataLeanChanges, resolveActorGuid));

            MyPlayableDirector.Stop();
            // Clearing the asset matters here: OnSpecializedOverstressPresentationStartAudioSignal
            // looks up the current asset to pick its audio.
            MyPlayableDirector.playableAsset = null;

            testActorBhv.RemoveFromZoomIn(CombatActorBhv.ZoomInType.Stress);
            zoomInTween.IgnoreTweenGroups = false;
            
            //We need to always unregister the UI blocker here to make sure it does not remain open until the presentation ends. 
            //Since this is the end of the sequence, and we have no further knowledge about the next sequence, we close it right away.   
            CombatUiBhv.Instance.SetUIBlockerActive(false);

            if (healthBar != null)
            {
                healthBar.UpdatePaused = false;
            }

            testActorBhv.RefreshSorting(false);
            ClearTargets();
            PopTextManager.Instance.RemovePauseRequest(this);

            // Yields a frame while the bark manager still processes a trigger or a bark is
            // spawned; the loop ends on the first frame where neither holds.
            bool processingBarks = true;
            while (processingBarks)
            {
                if (RunBhv.Instance.BarkManager.AttemptProcessTrigger())
                {
                    processingBarks = true;
                }
                else
                {
                    processingBarks = BarkSpawnerSingleton.Instance.GetIsBarkSpawned();
                }

                if (processingBarks)
                {
                    yield return null;
                }
            }

            // Finally waits for pending actor updates; a null enumerator means there is nothing to
            // wait for.
            IEnumerator enumerator = combatPresentation.WaitForActorUpdates(true, true, true, true);
            if (enumerator != null)
            {
                yield return enumerator;
            }
        }

        void SetupBark(uint barkingSpeakerActorGuid, string locKey, BarkDisplayType barkDisplayType)
        {
            QueryGetCombatActorBhv query = QueryGetCombatActorBhv.Trigger(barkingSpeakerActorGuid);
            // The speaker's bark triggers are reset before every bark instance is filled with the
            // same key and display type.
            query.CombatActorBhv.ResetBarkTriggers();

            foreach (BarkInstanceBhv barkInstance in m_BarkInstances)
            {
                barkInstance.Populate(barkingSpeakerActorGuid, locKey, barkDisplayType, SourceType.AFFINITY, null);
            }

            m_CurrentSpeaker = barkingSpeakerActorGuid;
        }

        void PlayAffinityChanges(List<EventAffinityConnectionLeaningChange> leaningChanges, uint ourActorGuid)
        {
            foreach (EventAffinityConnectionLeaningChange leaningChange in leaningChanges)
            {
                // Each change is shown on the actor at the other end of the connection from
                // ourActorGuid; changes whose adjacent actor has no info UI are skipped.
                if (QueryActorInfoUi.TryGet(leaningChange.m_Connection.GetAdjacentActorGuid(ourActorGuid), out ActorInfoUiBhv actorInfoUi))
                {
                    actorInfoUi.GetComponentInChildren<AffinityChangeUIBhv>().Play(leaningChange.m_LeaningChange, leaningChange.m_Connection, false);
                }
            }
        }

        IEnumerator WaitAndPlayAffinityChanges(List<EventAffinityConnectionLeaningChange> leaningChanges, uint ourActorGuid)
        {
            m_playAffinityChanges = false;
            // One frame always passes first; after that the wait lasts only while the flag is
            // unset and the director is playing again.
            yield return null;
            while (!m_playAffinityChanges && PlayableDirectorUtil.IsPlaying(MyPlayableDirector))
            {
                yield return null;
            }
            PlayAffinityChanges(leaningChanges, ourActorGuid);
        }

        #region IGameModeEnterComplete

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            // Listeners are only attached when combat mode is entered.
            if (enteringGameMode != GameModeType.COMBAT) { return; }
            AddEventListeners();
        }

        #endregion

        #region IGameModeExitStart

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode != GameModeType.COMBAT) { return; }
            RemoveEventListeners();
        }

        #endregion

        public void OnSpecializedOverstressPresentationStartAudioSignal()
        {
            PlayableAsset curPlayableAsset = MyPlayableDirector.playableAsset;
            // Finds the first entry whose timeline is the asset now on the director; if none
            // matches, an error is logged and no sound plays.
            OverstressTimelineData timelineData = System.Array.Find(m_SpecializedOverstressTimelines, (OverstressTimelineData data) => data.Timeline == curPlayableAsset);
            if (timelineData == null)
            {
                Debug.LogError($"{nameof(OnSpecializedOverstressPresentationStartAudioSignal)}() couldn't find matching " +
                    $"{nameof(OverstressTimelineData)} for \"{curPlayableAsset.name}\" playable asset.", gameObject);
            }
            else
            {
                AudioMgr.Instance.Play(timelineData.EventRef);
            }
        }

        public void OnResolutePresentationStartAudioSignal()
        {
            AudioMgr.Instance.Play(AudioPathsBhv.ResolutePresentationStart);
        }

        public void OnMeltdownPresentationStartAudioSignal()
        {
            AudioMgr.Instance.Play(AudioPathsBhv.MeltdownPresentationStart);
        }

        public void ShowAffinityChanges()
        {
            // Ends the wait in WaitAndPlayAffinityChanges, so the collected leaning changes are
            // shown on the next frame it checks.
            m_playAffinityChanges = true;
        }
    }
}
