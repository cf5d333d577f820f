/*
 * A pooled button on the embark screen that stands for one affinity connection between two actors:
 * it binds both actors' portraits, plays an intro timeline and a hover timeline, and plays a
 * relationship-applied timeline once the connection has a current relationship. Init must run
 * first, with the parent UI and the connection; until then, and again after OnRecycle clears the
 * connection, the hover handlers do nothing. The button stays non-interactable until
 * OnIntroFinished, which the intro timeline triggers, decides whether the player may press it. A
 * press marks the calculated relationship pending and then waits for the reveal state of
 * EventRelationshipTestShowing before it sets up the applied timeline. When
 * EventAffinityRelationshipApplied arrives for the same actors, the data-context values are
 * rebound and the applied timeline plays.
 */
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio;
using Assets.Code.Combat.Presentation;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Locale;
using Assets.Code.Skill;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class EmbarkRelationshipBtnBhv : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// One director plays both the intro and the hover asset, and its playableAsset is swapped
        /// between them, so the hover code checks which asset is loaded before it reverses.
        /// </summary>
        [SerializeField] private PlayableDirector m_buttonDirector;
        [SerializeField] private PlayableAsset m_hoverAsset;
        [SerializeField] private TimelineAsset m_introAsset;
        [SerializeField] private PlayableDirector m_relationshipAppliedDirector;
        [SerializeField] private DataContextBhv m_DataContextBhv;

        /// <summary>
        /// Expects two entries: index 0 is for the first actor in the connection's ActorGuids and
        /// index 1 for the last. SetSkillModifierSkills and SetFirstModifiedSkillSelected index
        /// them directly.
        /// </summary>
        [SerializeField] private List<CharacterSheetSkillButtonBhv> m_skillModifiedButtons = new List<CharacterSheetSkillButtonBhv>(2);

        [Header("Audio")]
        [SerializeField] private EventReference m_introEventRef;
        [SerializeField] private EventReference m_outroEventRef;
        [SerializeField] private EventReference m_pointerEnterEventRef;
        [SerializeField] private EventReference m_pointerExitEventRef;

        private AffinityConnection m_affinityConnection;
        /// <summary>
        /// Set before any early return in the hover handlers, so the last pointer or selection
        /// state is kept even when no animation plays.
        /// </summary>
        private bool m_IsHoving;
        /// <summary>
        /// OnRecycle nulls the connection, so this turns false after recycling and the hover
        /// handlers return early.
        /// </summary>
        private bool IsInitialized => m_parentUiBhv != null && m_affinityConnection != null;
        private Button m_Button;
        private EmbarkUiBhv m_parentUiBhv;
        private TimelineSuffixMuter m_suffixMuter;

        /// <summary>
        /// Starts true so hover input is ignored before and during the intro; only the director's
        /// stopped callback clears it.
        /// </summary>
        public bool IsPlayingIntro { get; private set; } = true;

        public void Init(EmbarkUiBhv parentUi, AffinityConnection connection)
        {
            m_parentUiBhv = parentUi;
            m_affinityConnection = connection;

            // The skill buttons stay hidden until SetSkillModifierSkills finds a modified skill
            // for that actor.
            foreach (var skillButon in m_skillModifiedButtons)
            {
                skillButon.gameObject.SetActive(false);
            }

            // Actor A is the First guid and actor B the Last, the same order the skill buttons
            // use.
            ActorInstance actorAInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_affinityConnection.ActorGuids.First());
            ResourceActor actorAResourcePortraits = m_parentUiBhv.ActorResourceDatabase.GetResource(actorAInstance.ActorDataId);
            m_DataContextBhv.SetSpriteValue("actor_a_sprite", actorAResourcePortraits.m_ColorPortrait);

            ActorInstance actorBInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_affinityConnection.ActorGuids.Last());
            ResourceActor actorBResourcePortraits = m_parentUiBhv.ActorResourceDatabase.GetResource(actorBInstance.ActorDataId);
            m_DataContextBhv.SetSpriteValue("actor_b_sprite", actorBResourcePortraits.m_ColorPortrait);

            // The applied flag is bound before the intro, so the data context already shows the
            // applied state on the first frame.
            m_DataContextBhv.SetBoolValue("relationship_applied", IsApplied());

            AddListeners();

            m_buttonDirector.playableAsset = m_introAsset;

            // Time 0 followed by Evaluate poses the button at the intro's first frame at once,
            // without starting playback.
            m_buttonDirector.time = 0;
            m_buttonDirector.Evaluate();

            IsPlayingIntro = true;
            // Subscribed on each Init. It clears IsPlayingIntro whenever this director stops,
            // whichever asset it was playing.
            m_buttonDirector.stopped += (PlayableDirector director) =>
            {
                IsPlayingIntro = false;
            };

            // Plays the intro sound on the next playback. The handler then unsubscribes itself, so
            // the sound plays once per subscription.
            m_buttonDirector.played += HandleIntroAudio;

            m_Button = GetComponent<Button>();

            // used to mute timeline tracks that are suffixed with a certain text: "positive" or "negative"
            m_suffixMuter = new TimelineSuffixMuter();

            // Disabled until OnIntroFinished enables it for a connection that is not yet applied.
            m_Button.interactable = false;
        }

        public void OnRecycle()
        {
            // Clearing the connection makes IsInitialized false before the event listener is
            // removed.
            m_affinityConnection = null;
            RemoveListeners();
        }

        public void OnOutro()
        {
            // A running applied timeline is stopped and forced to its end so its final pose
            // remains before the object is hidden.
            if (PlayableDirectorUtil.IsPlaying(m_relationshipAppliedDirector))
            {
                m_relationshipAppliedDirector.Stop();
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_relationshipAppliedDirector);
            }

            m_relationshipAppliedDirector.gameObject.SetActive(false);
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventAffinityRelationshipApplied>(HandleEventAffinityRelationshipApplied);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventAffinityRelationshipApplied>(HandleEventAffinityRelationshipApplied);
        }

        #region Pointer methods
        /// <summary>
        /// Pointer enter and exit share the same hover logic as navigation select and deselect.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverStarted();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverStopped();
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnHoverStarted();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnHoverStopped();
        }

        private void OnHoverStarted()
        {
            m_IsHoving = true;

            if (!IsInitialized)
            {
                return;
            }

            if (IsPlayingIntro)
            {
                return;
            }

            // Only connections that are not yet applied animate on hover; an applied button keeps
            // its applied visuals.
            if (!IsApplied())
            {
                m_buttonDirector.playableAsset = m_hoverAsset;


                // if the director is playing in reverse or changing directions, we need to stop it before playing
                if (PlayableDirectorUtil.IsPlayingReverse(m_buttonDirector))
                {
                    PlayableDirectorUtil.StopPlayReverse(m_buttonDirector);
                }

                // Forward hover playback uses wrap mode None, while OnHoverStopped switches to
                // Loop before the reverse playback.
                m_buttonDirector.extrapolationMode = DirectorWrapMode.None;
                m_buttonDirector.Play(m_hoverAsset);

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_pointerEnterEventRef);
            }
        }

        private void OnHoverStopped()
        {
            m_IsHoving = false;

            if (!IsInitialized)
            {
                return;
            }

            // There is nothing to reverse during the intro or on an applied button.
            if (IsPlayingIntro || IsApplied())
            {
                return;
            }

            m_buttonDirector.extrapolationMode = DirectorWrapMode.Loop;
            // The reverse and the exit sound happen only if the hover asset is loaded; if the
            // intro asset is still assigned because hover never started, exit is silent.
            if (m_buttonDirector.playableAsset == m_hoverAsset)
            {
                PlayableDirectorUtil.PlayReverse(m_buttonDirector);

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_pointerExitEventRef);
            }
        }
        #endregion

        /// <summary>
        /// Called on animation event on intro timeline
        /// </summary>
        public void OnIntroFinished()
        {

            // An already applied connection shows its relationship at once and stays
            // non-interactable; otherwise the player can now press the button.
            if (IsApplied())
            {
                // isPositive stays null when there is no current relationship or no resource for
                // it; the applied timeline then plays without being set up again.
                SetRelationship(out bool? isPositive);

                if (isPositive != null)
                {
                    SetupRelationshipAppliedTimeline((bool)isPositive);
                }

                m_relationshipAppliedDirector.Play();
                m_Button.interactable = false;
            }
            else
            {
                m_Button.interactable = true;
            }
        }

        private void SetupRelationshipAppliedTimeline(bool isPositive)
        {
            // The director is stopped before its colour is rebound and its tracks are muted; each
            // caller then plays it or re-evaluates it.
            m_relationshipAppliedDirector.Stop();

            if (isPositive)
            {
                m_DataContextBhv.SetColorValue("relationship_color", CommonUiBhv.Instance.PositiveColour);
                // The "positive" or "negative" suffix passed matches the relationship's sign, so
                // the muter acts on the tracks with that suffix.
                m_suffixMuter.MuteTimelineBySuffix(m_relationshipAppliedDirector.playableAsset as TimelineAsset, "positive");
            }
            else
            {
                m_DataContextBhv.SetColorValue("relationship_color", CommonUiBhv.Instance.NegativeColour);
                m_suffixMuter.MuteTimelineBySuffix(m_relationshipAppliedDirector.playableAsset as TimelineAsset, "negative");
            }

            // A one-shot subscription: the handler only removes itself on the next play.
            m_relationshipAppliedDirector.played += HandleRelationshipApplied_Played;
        }

        /// <summary>
        /// Listens for event when relationship has been applied to selected actors to update texts and play relationship applied timeline
        /// </summary>
        private void HandleEventAffinityRelationshipApplied(EventAffinityRelationshipApplied obj)
        {
            // The event counts as this connection's only if every guid in it is among this
            // connection's guids; an event with no guids also counts.
            bool isRelationshipThis = true;
            foreach (var guid in obj.m_ActorGuids)
            {
                if (!m_affinityConnection.ActorGuids.Contains(guid))
                {
                    isRelationshipThis = false;
                }
            }

            // Any applied event, matching or not, jumps a running intro to its end.
            if (IsPlayingIntro)
            {
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_buttonDirector);
            }

            if (isRelationshipThis)
            {
                // The applied flag, relationship text, colour and skill buttons are rebound before
                // the applied timeline plays.
                m_DataContextBhv.SetBoolValue("relationship_applied", IsApplied());
                SetRelationship(out _);

                m_relationshipAppliedDirector.Play();
            }
        }

        /// <summary>
        /// A coroutine that polls once per frame until the button director stops, then replays
        /// hover enter or exit from the last recorded hover state with null event data.
        /// </summary>
        private IEnumerator WaitForIntroToComplete()
        {
            while (PlayableDirectorUtil.IsPlaying(m_buttonDirector))
            {
                yield return null;
            }

            if (m_IsHoving)
            {
                OnPointerEnter(null);

            }
            else
            {
                OnPointerExit(null);
            }
        }

        private void SetRelationship(out bool? isPositive)
        {
            // Stays null unless a resource for the relationship is found, so callers can tell that
            // the sign is unknown.
            isPositive = null;

            AffinityRelationshipDefinition relationship = m_affinityConnection.GetCurrentRelationship();
            if (relationship != null)
            {
                // The displayed text is the localised string keyed by the relationship id.
                m_DataContextBhv.SetStringValue("relationship_string", Singleton<Localization>.Instance.GetString(relationship.m_Id));

                ResourceAffinityRelationship resourceRelationship = m_parentUiBhv.GetResource(relationship.m_Id);

                if (resourceRelationship != null)
                {
                    if (resourceRelationship.IsPositive)
                    {
                        m_DataContextBhv.SetColorValue("relationship_color", CommonUiBhv.Instance.PositiveColour);
                        isPositive = true;
                    }
                    else
                    {
                        m_DataContextBhv.SetColorValue("relationship_color", CommonUiBhv.Instance.NegativeColour);
                        isPositive = false;
                    }
                }
                else
                {
                    // default, shows when there is no resource - e.g in showcase scene
                    m_DataContextBhv.SetColorValue("relationship_color", Color.grey);
                }

                // Skill buttons and the outro sound are handled only when a current relationship
                // exists.
                SetSkillModifierSkills();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_outroEventRef);
            }
            else
            {
                // default, shows when there is no relationship
                m_DataContextBhv.SetBoolValue("relationship_applied", IsApplied());
                m_DataContextBhv.SetStringValue("relationship_string", "");
                m_DataContextBhv.SetColorValue("relationship_color", Color.grey);
            }
        }

        private void SetSkillModifierSkills()
        {
            if (m_affinityConnection.GetCurrentRelationship() != null)
            {
                // Button 0 is for actor A and button 1 for actor B. A button stays hidden when its
                // actor has no combat skill modified by this connection.
                ActorInstance actorInstance1 = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_affinityConnection.ActorGuids.First());
                SkillInstance combatSkillInstance1 = actorInstance1.GetModifiedCombatSkillInstance(m_affinityConnection);

                if (combatSkillInstance1 != null)
                {
                    m_skillModifiedButtons[0].gameObject.SetActive(true);

                    ResourceSkillBase skillResource = Singleton<ResourceDatabaseSkills>.Instance.GetResource(combatSkillInstance1.SkillId);
                    ResourceActor actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance1.ActorDataId);
                    m_skillModifiedButtons[0].Init(actorInstance1.m_ActorGuid, actorResource, combatSkillInstance1.SkillId, skillResource, true, false, false, false, true);
                }

                ActorInstance actorInstance2 = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_affinityConnection.ActorGuids.Last());
                SkillInstance combatSkillInstance2 = actorInstance2.GetModifiedCombatSkillInstance(m_affinityConnection);

                if (combatSkillInstance2 != null)
                {
                    m_skillModifiedButtons[1].gameObject.SetActive(true);

                    ResourceSkillBase skillResource = Singleton<ResourceDatabaseSkills>.Instance.GetResource(combatSkillInstance2.SkillId);
                    ResourceActor actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance2.ActorDataId);
                    m_skillModifiedButtons[1].Init(actorInstance2.m_ActorGuid, actorResource, combatSkillInstance2.SkillId, skillResource, true, false, false, false, true);
                }
            }
        }

        public void OnRelationshipButtonPressed()
        {
            // Presses are ignored while the parent UI is applying.
            if (m_parentUiBhv.IsApplying)
            {
                return;
            }

            // The button is disabled even if the relationship is already applied, so repeated
            // presses do nothing.
            m_Button.interactable = false;

            if (!IsApplied())
            {
                // Only a connection that is not yet applied becomes pending and starts listening
                // for the relationship test reveal.
                m_affinityConnection.SetCalculatedRelationshipToPending();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);

                EventManager.AddListener<EventRelationshipTestShowing>(WaitForRelationshipTestEvent);
            }
        }       

        public void OnApplyAllReplationshipButtonPressed()
        {
            // Unlike a single press, this marks the relationship pending and applies it straight
            // away, with no wait for the test event.
            m_Button.interactable = false;

            // if not applied yet
            if (!IsApplied())
            {
                m_affinityConnection.SetCalculatedRelationshipToPending();

                m_affinityConnection.ApplyPendingRelationship();
            }
        }

        /// <summary>
        /// Checks if the connection has Calculated or Current relationship
        /// </summary>
        public bool HasAffinityRelationship()
        {
            // Null-safe, unlike IsApplied and IsApplying. The connection must be active and have
            // either a calculated or a current relationship.
            return m_affinityConnection != null && m_affinityConnection.IsActive && (m_affinityConnection.GetHasCalculatedRelationship() || m_affinityConnection.GetHasCurrentRelationship());
        }

        /// <summary>
        /// Checks if connection has Current relationship
        /// </summary>
        public bool IsApplied()
        {
            return m_affinityConnection.GetHasCurrentRelationship();
        }

        /// <summary>
        /// Checks if connection has Pending relationship
        /// </summary>
        public bool IsApplying()
        {
            return m_affinityConnection.GetHasPendingRelationship();
        }

        private void WaitForRelationshipTestEvent(EventRelationshipTestShowing evt)
        {
            // Earlier states are ignored and the listener stays registered until the reveal state
            // arrives.
            if (evt.currentState != EventRelationshipTestShowing.State.Reveal)
                return;

            // Removed before the setup, so the reveal is handled once per press.
            EventManager.RemoveListener<EventRelationshipTestShowing>(WaitForRelationshipTestEvent);

            // Here the sign comes from the "positive" tag on the event connection's pending or
            // current relationship, not from the resource's IsPositive flag.
            SetupRelationshipAppliedTimeline(evt.affinityConnection.GetPendingOrCurrentRelationship().m_Tags.Contains("positive"));

            // The applied timeline is posed at its first frame without playing.
            m_relationshipAppliedDirector.time = 0;
            m_relationshipAppliedDirector.Evaluate();

            SetFirstModifiedSkillSelected();
        }

        public void SetFirstModifiedSkillSelected()
        {
            // Moves EventSystem selection to actor A's skill button and calls its OnSelect
            // directly, so its selected visuals update at once.
            EventSystem.current.SetSelectedGameObject(m_skillModifiedButtons[0].gameObject);
            m_skillModifiedButtons[0].OnSelect(null);
        }

        private void HandleIntroAudio(PlayableDirector playableDirector)
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_introEventRef);
            // Unsubscribing inside the handler makes the intro sound play once per subscription.
            playableDirector.played -= HandleIntroAudio;
        }

        private void HandleRelationshipApplied_Played(PlayableDirector playableDirector)
        {
            playableDirector.played -= HandleRelationshipApplied_Played;
        }

        private void SetActiveForArray(GameObject[] gameObjects, bool active)
        {
            // Sets every object in the array to the same active state.
            foreach (GameObject go in gameObjects)
            {
                go.SetActive(active);
            }
        }
    }
}
