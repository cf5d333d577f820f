/*
 * Shows a timeline-driven popup for one actor's affinity changes. Actual changes arrive as events
 * and call Play, while in combat, skill hovers and skill selection changes query a skill preview
 * and show a looping telegraph instead. OnActorSet must run first, because it caches the data
 * context, director and actor info that every handler uses; AddListeners then picks the combat or
 * non-combat events by the current game mode. Play and the telegraph share the one
 * PlayableDirector: a telegraph hides the actor's DOT panel and uses Hold extrapolation, and Play
 * or HideSkillTelegraph restores the panel. TryBindActors points the timeline's actor bindings at
 * scene actors, in combat only.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Utils;
using Assets.Code.Combat;
using Assets.Code.Game;
using Assets.Code.UI.Widgets;
using FMODUnity;
using Assets.Code.Audio;
using Coffee.UIEffects;
using System;
using Assets.Code.Gfx.Timeline;
using Assets.Code.Skill;
using Assets.Code.Skill.Queries;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Actor.Queries;
using Assets.Code.UI.Managers;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(PlayableDirector))]
    [RequireComponent(typeof(DataContextBhv))]
    public class AffinityChangeUIBhv : MonoBehaviour, ITimelineLoopIsAllowed
    {
        /// <summary>
        /// Binding and exposed-reference names looked up in the timelines. THIS_ACTOR gets this
        /// UI's actor and OTHER_ACTOR gets the other actor of the connection.
        /// </summary>
        const string BINDING_THIS_ACTOR = "THIS_ACTOR";
        const string BINDING_OTHER_ACTOR = "OTHER_ACTOR";

        DataContextBhv m_dataContextBhv;
        private IActorInfoUI m_ourActorInfoUi;
        PlayableDirector m_playableDirector;

        /// <summary>
        /// True while a telegraph timeline is shown. IsTimelineLoopAllowed reads it, and Play and
        /// HideSkillTelegraph clear it.
        /// </summary>
        bool m_showTelegraph;

        /// <summary>
        /// Set once a listener set has been added, so repeated AddListeners or RemoveListeners
        /// calls do nothing.
        /// </summary>
        bool m_subscribedToListeners;
        /// <summary>
        /// Records which set was added, so RemoveListeners removes that same set even if the game
        /// mode has changed since.
        /// </summary>
        bool m_subscribedCombatListeners;

        /// <summary>
        /// Telegraph timelines are previews shown on hover or skill selection. Normal and crit
        /// timelines play for an applied change, picked by the sign of the change and the crit
        /// flag.
        /// </summary>
        [Header("Positive")]
        [SerializeField]
        TimelineAsset m_positiveTelegraphTimeline;
        [SerializeField]
        TimelineAsset m_normalPositiveTimeline;
        [SerializeField]
        TimelineAsset m_critPositiveTimeline;

        [Header("Negative")]
        [SerializeField]
        TimelineAsset m_negativeTelegraphTimeline;
        [SerializeField]
        TimelineAsset m_normalNegativeTimeline;
        [SerializeField]
        TimelineAsset m_critNegativeTimeline;

        /// <summary>
        /// True when the last hover event during turn selection was over this UI's own actor; it
        /// selects the plain monster mouseover sound.
        /// </summary>
        bool m_isHoveringOverActor;

        public bool IsPlaying => m_playableDirector.IsPlaying();

        /// <summary>
        /// Combat subscribes to applied tick triggers, hover, skill finalize and skill selection.
        /// Any other mode subscribes only to connection leaning changes.
        /// </summary>
        public void AddListeners()
        {
            if (m_subscribedToListeners) return;

            if (Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.COMBAT)
            {
                EventManager.AddListener<EventAffinityTickTriggerApplied>(Handle_AffinityTickTriggerApplied);
                EventManager.AddListener<EventActorSelectionHoverChanged>(Handle_EventActorSelectionHoverChanged);
                EventManager.AddListener<Skill.Events.EventSkillFinalizeResults>(Handle_EventSkillFinalizeResults);
                EventManager.AddListener<EventSkillSelectionChanged>(Handle_EventSkillSelectionChanged);
                m_subscribedCombatListeners = true;
            }
            else
            {
                EventManager.AddListener<Affinity.Events.EventAffinityConnectionLeaningChange>(Handle_EventAffinityConnectionLeaningChange);
                m_subscribedCombatListeners = false;
            }

            m_subscribedToListeners = true;
        }

        public void RemoveListeners()
        {
            if (!m_subscribedToListeners) return;

            if (m_subscribedCombatListeners)
            {
                EventManager.RemoveListener<EventAffinityTickTriggerApplied>(Handle_AffinityTickTriggerApplied);
                EventManager.RemoveListener<EventActorSelectionHoverChanged>(Handle_EventActorSelectionHoverChanged);
                EventManager.RemoveListener<Skill.Events.EventSkillFinalizeResults>(Handle_EventSkillFinalizeResults);
                EventManager.RemoveListener<EventSkillSelectionChanged>(Handle_EventSkillSelectionChanged);
            }
            else
            {
                EventManager.RemoveListener<Affinity.Events.EventAffinityConnectionLeaningChange>(Handle_EventAffinityConnectionLeaningChange);
            }

            m_subscribedToListeners = false;
        }

        /// <summary>
        /// Plays an applied tick trigger only when this actor belongs to the connection. In driving
        /// mode the current combat actor's popup is skipped; in other modes the barking speaker's
        /// popup is skipped instead.
        /// </summary>
        void Handle_AffinityTickTriggerApplied(EventAffinityTickTriggerApplied evt)
        {
            if (!ListUtils.Contains(evt.m_AffinityTickTriggerInstance.m_Connection.ActorGuids, m_ourActorInfoUi.ActorGuid))
                return;

            if (GameModeMgr.CurrentMode == GameModeType.DRIVING)
            {
                ActorInstance actor = SingletonMonoBehaviour<CombatBhv>.Instance.GetCurrentActor();
                if (actor != null && actor.ActorGuid == m_ourActorInfoUi.ActorGuid)
                    return;
            }
            else if (evt.m_AffinityTickTriggerInstance.BarkingSpeakerActorGuid == m_ourActorInfoUi.ActorGuid)
                return;

            Play(evt.m_AffinityTickTriggerInstance.m_LeaningChange,
                evt.m_AffinityTickTriggerInstance.m_Connection,
                evt.m_AffinityTickTriggerInstance.m_IsCrit);
        }

        /// <summary>
        /// Builds a telegraph for the hovered target. It needs a hover during IN_TURN_SELECT and a
        /// current actor, other than ours, with a selected skill. That skill is previewed against
        /// the hovered actor, and the telegraph shows if the preview's tick trigger includes our
        /// actor.
        /// </summary>
        void Handle_EventActorSelectionHoverChanged(EventActorSelectionHoverChanged evt)
        {
            // Cleared first so any early exit, including an unhover, leaves the flag false.
            m_isHoveringOverActor = false;

            (bool isLeaningPositive, AffinityConnection affinityChange) affinityDataToDisplay = (false, null);
            
            if (evt.m_IsHovered && SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleState == BattleState.IN_TURN_SELECT)
            {
                ActorInstance currentActor = SingletonMonoBehaviour<CombatBhv>.Instance.GetCurrentActor();
                if (currentActor != null)
                {
                    // Set before the skill checks, so hovering our own actor counts even when no
                    // telegraph follows.
                    m_isHoveringOverActor = evt.m_ActorBhv.GetActorGuid() == m_ourActorInfoUi.ActorGuid;
                    
                    // Our own actor never telegraphs its own skill, and no preview is possible
                    // without a selected skill.
                    if (currentActor.ActorGuid != m_ourActorInfoUi.ActorGuid &&
                        !currentActor.GetSelectedSkillId().IsNullOrEmpty())
                    {
                        QuerySkillPreview skillPreviewData =
                            QuerySkillPreview.Trigger(currentActor.ActorGuid, currentActor.GetSelectedSkillId(),
                                evt.m_ActorBhv.GetActorGuid());

                        if (skillPreviewData.m_AffinityTickTriggerInstance != null)
                        {
                            if (ListUtils.Contains(skillPreviewData.m_AffinityTickTriggerInstance.m_Connection.ActorGuids,
                                m_ourActorInfoUi.ActorGuid))
                            {
                                // A leaning change above zero counts as positive; zero and below
                                // use the negative telegraph.
                                affinityDataToDisplay = (skillPreviewData.m_AffinityTickTriggerInstance.m_LeaningChange > 0,
                                    skillPreviewData.m_AffinityTickTriggerInstance.m_Connection);
                            }
                        }
                    }
                    
                }
            }

            EventReference mouseoverAudio = default;
            // With a telegraph, an up or down mouseover sound plays. Otherwise a hover on our own
            // actor plays the monster mouseover, and any telegraph is hidden.
            if (affinityDataToDisplay.affinityChange != null)
            {
                ShowSkillTelegraph(affinityDataToDisplay.isLeaningPositive, affinityDataToDisplay.affinityChange);

                mouseoverAudio = affinityDataToDisplay.isLeaningPositive 
                    ? AudioPathsBhv.AffinityChangeUpMouseover 
                    : AudioPathsBhv.AffinityChangeDownMouseover;
            }
            else
            {
                if (m_isHoveringOverActor)
                {
                    mouseoverAudio = AudioPathsBhv.MonsterMouseover;
                }
                HideSkillTelegraph();
            }

            if (!mouseoverAudio.IsNull)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(mouseoverAudio);
            }
        }

        /// <summary>
        /// Once a skill's results are final, hover state is dropped and any telegraph removed;
        /// HideSkillTelegraph leaves a result timeline alone.
        /// </summary>
        void Handle_EventSkillFinalizeResults(Skill.Events.EventSkillFinalizeResults evt)
        {
            m_isHoveringOverActor = false;
            HideSkillTelegraph();
        }

        /// <summary>
        /// Uses the same preview logic as the hover handler, but the target comes from
        /// QueryHoveredActor, so changing the skill while already hovering updates the telegraph.
        /// No audio is played here.
        /// </summary>
        void Handle_EventSkillSelectionChanged(EventSkillSelectionChanged obj)
        {
            (bool isLeaningPositive, AffinityConnection affinityChange) affinityDataToDisplay = (false, null);
            
            if (SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleState == BattleState.IN_TURN_SELECT)
            {
                ActorInstance currentActor = SingletonMonoBehaviour<CombatBhv>.Instance.GetCurrentActor();
                if (currentActor != null && currentActor.ActorGuid != m_ourActorInfoUi.ActorGuid &&
                    !currentActor.GetSelectedSkillId().IsNullOrEmpty())
                {
                    // NOTE: Normally I don't want to add additional queries. Testing tying this UI
                    // to the preview targeting rather than our old triggered results version.
                    QueryHoveredActor queryHoveredActor = QueryHoveredActor.Trigger(blockActorInfo: false);
                    // With no valid hovered actor, the tuple stays empty and the telegraph is
                    // hidden below.
                    if (queryHoveredActor.m_actorGuid.IsValid())
                    {
                        
                        QuerySkillPreview skillPreviewData =
                            QuerySkillPreview.Trigger(currentActor.ActorGuid, currentActor.GetSelectedSkillId(),
                                queryHoveredActor.m_actorGuid);

                        if (skillPreviewData.m_AffinityTickTriggerInstance != null)
                        {
                            if (ListUtils.Contains(skillPreviewData.m_AffinityTickTriggerInstance.m_Connection.ActorGuids,
                                m_ourActorInfoUi.ActorGuid))
                            {
                                affinityDataToDisplay = (skillPreviewData.m_AffinityTickTriggerInstance.m_LeaningChange > 0,
                                    skillPreviewData.m_AffinityTickTriggerInstance.m_Connection);
                            }
                        }
                    }
                }
            }

            if (affinityDataToDisplay.affinityChange != null)
            {
                ShowSkillTelegraph(affinityDataToDisplay.isLeaningPositive, affinityDataToDisplay.affinityChange);
            }
            else
            {
                HideSkillTelegraph();
            }
        }
        
        /// <summary>
        /// Non-combat path: plays when our actor is in the connection and did not cause the change,
        /// and never as a crit. A source GUID without a value never causes a skip.
        /// </summary>
        void Handle_EventAffinityConnectionLeaningChange(EventAffinityConnectionLeaningChange evt)
        {
            if (!ListUtils.Contains(evt.m_Connection.ActorGuids, m_ourActorInfoUi.ActorGuid))
                return;

            if (evt.m_SouceActorGuid.HasValue && evt.m_SouceActorGuid == m_ourActorInfoUi.ActorGuid)
                return;

            Play(evt.m_LeaningChange, evt.m_Connection, isCrit: false);
        }


        /// <summary>
        /// Must run before any handler or Play, since they dereference the cached components and
        /// actor info. It stops a graph left from a previous actor and clears the asset so nothing
        /// replays; listeners are added only when requested.
        /// </summary>
        public void OnActorSet(IActorInfoUI actorInfoUi, bool addActorListeners)
        {
            m_dataContextBhv = GetComponent<DataContextBhv>();
            m_ourActorInfoUi = actorInfoUi;
            m_playableDirector = GetComponent<PlayableDirector>();
            // Stop is called only on a valid graph; a director that has never played has none.
            if (m_playableDirector.playableGraph.IsValid())
            {
                m_playableDirector.Stop();
            }
            m_playableDirector.playableAsset = null;
            if (addActorListeners)
                AddListeners();
        }

        /// <summary>
        /// Resets the widget for reuse. A valid graph is stopped and cleared and the DOT panel
        /// restored in case a telegraph had hidden it; then the listeners are dropped.
        /// </summary>
        public void OnRecycle()
        {
            m_isHoveringOverActor = false;

            if (m_playableDirector != null)
            {
                if (m_playableDirector.playableGraph.IsValid())
                {
                    m_playableDirector.Stop();
                    m_playableDirector.playableAsset = null;
                    m_ourActorInfoUi.SetDOTPanelActive(true);
                }
            }
            RemoveListeners();
        }

        void OnDestroy()
        {
            // RemoveListeners does nothing if no listeners were added, so this is harmless after
            // OnRecycle.
            RemoveListeners();
            m_ourActorInfoUi = null;
        }

        /// <summary>
        /// Shows an actual leaning change. Example: 3, not crit, in combat gives label "+3", the
        /// normal positive timeline, AffinityChangeUp and the positive colour. Example: -2 with
        /// isCrit gives "-2", the crit negative timeline and AffinityChangeDownCrit. Zero takes the
        /// negative branch and shows "0".
        /// </summary>
        public void Play(int leaningChange, AffinityConnection affinityConnection, bool isCrit)
        {
            gameObject.SetActive(true);

            m_dataContextBhv.SetStringValue("affinity_leaning_change",
                leaningChange > 0 ? $"+{leaningChange}" : leaningChange.ToString());
            // Current and max leaning feed the popup's data bindings alongside the signed change
            // label.
            m_dataContextBhv.SetIntValue("affinity_current", affinityConnection.GetLeaning());
            m_dataContextBhv.SetIntValue("affinity_max", affinityConnection.GetLeaningMax());

            // Driving mode uses one up sound and one down sound regardless of crit, though the
            // timelines still differ by crit.
            bool isDrivingMode = GameModeMgr.CurrentMode == GameModeType.DRIVING;

            Color colour;
            EventReference sfx;

            if (leaningChange > 0)
            {
                if (isCrit)
                {
                    m_playableDirector.playableAsset = m_critPositiveTimeline;

                    if (isDrivingMode)
                    {
                        sfx = AudioPathsBhv.AffinityChangeUpDriving;
                    }
                    else
                    {
                        sfx = AudioPathsBhv.AffinityChangeUpCrit;
                    }
                }
                else
                {
                    m_playableDirector.playableAsset = m_normalPositiveTimeline;

                    if (isDrivingMode)
                    {
                        sfx = AudioPathsBhv.AffinityChangeUpDriving;
                    }
                    else
                    {
                        sfx = AudioPathsBhv.AffinityChangeUp;
                    }
                    
                }
                colour = SingletonMonoBehaviour<CommonUiBhv>.Instance.PositiveColour;
            }
            else
            {
                if (isCrit)
                {
                    m_playableDirector.playableAsset = m_critNegativeTimeline;

                    if (isDrivingMode)
                    {
                        sfx = AudioPathsBhv.AffinityChangeDownDriving;
                    }
                    else
                    {
                        sfx = AudioPathsBhv.AffinityChangeDownCrit;
                    }
                }
                else
                {
                    m_playableDirector.playableAsset = m_normalNegativeTimeline;

                    if (isDrivingMode)
                    {
                        sfx = AudioPathsBhv.AffinityChangeDownDriving;
                    }
                    else
                    {
                        sfx = AudioPathsBhv.AffinityChangeDown;
                    }
                }
                colour = SingletonMonoBehaviour<CommonUiBhv>.Instance.NegativeColour;
            }

            m_dataContextBhv.SetColorValue("affinity_colour", colour);

            // A result replaces any telegraph still shown, so its loop and hidden DOT panel end here.
            if (m_showTelegraph)
            {
                m_showTelegraph = false;
                m_ourActorInfoUi.SetDOTPanelActive(true);
            }

            // None lets the result timeline finish and stop, unlike the Hold used for telegraphs.
            m_playableDirector.extrapolationMode = DirectorWrapMode.None;
            TryBindActors(affinityConnection);
            m_playableDirector.Play();
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(sfx);
        }

        /// <summary>
        /// Starts the preview for a pending change. Hold keeps the last frame after the end, and
        /// IsTimelineLoopAllowed stays true while m_showTelegraph is set. The actor's DOT panel
        /// stays hidden until Play or HideSkillTelegraph restores it.
        /// </summary>
        void ShowSkillTelegraph(bool isPositive, AffinityConnection affinityConnection)
        {
            m_showTelegraph = true;
            m_playableDirector.playableAsset = isPositive ? m_positiveTelegraphTimeline : m_negativeTelegraphTimeline;
            m_playableDirector.extrapolationMode = DirectorWrapMode.Hold;
            TryBindActors(affinityConnection);
            m_playableDirector.Play();
            
            m_ourActorInfoUi.SetDOTPanelActive(false);
        }

        /// <summary>
        /// Stops only a telegraph: it returns unless the graph exists, is playing and holds one of
        /// the two telegraph assets. As a result, a later unhover never cuts short a result started
        /// by Play.
        /// </summary>
        void HideSkillTelegraph()
        {
            if (m_playableDirector.playableGraph.IsValid() == false)
                return;

            if (!m_playableDirector.playableGraph.IsPlaying())
                return;

            if (m_playableDirector.playableAsset != m_positiveTelegraphTimeline &&
                m_playableDirector.playableAsset != m_negativeTelegraphTimeline)
                return;

            m_showTelegraph = false;

            m_playableDirector.Stop();
            m_playableDirector.playableAsset = null;

            m_ourActorInfoUi.SetDOTPanelActive(true);
        }

        /// <summary>
        /// Combat only. Example: connection GUIDs {5, 9} with our actor 5 binds THIS_ACTOR to actor
        /// 5 and OTHER_ACTOR to actor 9. With several other actors, each later one overwrites
        /// OTHER_ACTOR.
        /// </summary>
        void TryBindActors(AffinityConnection affinityConnection)
        {
            if (GameModeMgr.CurrentMode != GameModeType.COMBAT)
                return;

            ActorBhv actorBhv = QueryGetActorBhv.Trigger(m_ourActorInfoUi.ActorGuid).actorBhv;
            // If our actor has no scene behaviour, nothing is bound, including the other actor.
            if (actorBhv == null)
                return;

            // Each name is set both as an exposed reference and as a track binding, so a timeline
            // may use either.
            CombatTimelineUtils.TrySetReferenceValue(m_playableDirector, BINDING_THIS_ACTOR, actorBhv.gameObject);
            
            CombatTimelineUtils.TrySetGenericBinding(m_playableDirector, BINDING_THIS_ACTOR, actorBhv.gameObject);

            for (int i = 0; i < affinityConnection.ActorGuids.Count; i++)
            {
                if (affinityConnection.ActorGuids[i] != m_ourActorInfoUi.ActorGuid)
                {
                    ActorBhv otherActorBhv = QueryGetActorBhv.Trigger(affinityConnection.ActorGuids[i]).actorBhv;
                    if (otherActorBhv != null)
                    {
                        CombatTimelineUtils.TrySetReferenceValue(m_playableDirector, BINDING_OTHER_ACTOR,
                            otherActorBhv.gameObject);
                        CombatTimelineUtils.TrySetGenericBinding(m_playableDirector, BINDING_OTHER_ACTOR,
                            otherActorBhv.gameObject);
                    }
                    else
                    {
                        // A missing other actor is logged, and its binding keeps whatever value it
                        // held before.
                        Debug.LogError(
                            $"Could not find a CombatActorBhv for GUID {affinityConnection.ActorGuids[i]}", this);
                    }
                }
            }
        }

        /// <summary>
        /// True only while a telegraph is shown, so loop permission ends as soon as Play or
        /// HideSkillTelegraph clears the flag.
        /// </summary>
        public bool IsTimelineLoopAllowed => m_showTelegraph;
    }
}
