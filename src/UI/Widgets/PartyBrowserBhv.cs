/*
 * Shows one party member at a time through a data context, either stepping through the roster's
 * party guids or jumping to the actor picked in a hero ribbon event. Browsing writes the actor's
 * name, art, stats and glow sprite, then raises a party-browsed event. Initialize must run before
 * any browse, because that is where the data context is fetched.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Data.Utils;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
    [RequireComponent(typeof(DataContextBhv))]
    public class PartyBrowserBhv : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Replaces the default character sheet hero switch SFX.")]
        private EventReference m_HeroSwitchOverrideEventRef;

        private DataContextBhv m_DataContextBhv;

        /// <summary>
        /// Guid of the actor being shown; ChangeCurrentActor uses it to find the current place in
        /// the party list.
        /// </summary>
        private uint m_CurrentActorGuid;

        public void Initialize()
        {
            m_DataContextBhv = GetComponent<DataContextBhv>();

            var actorGuidsInParty = CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
            if (actorGuidsInParty.Count > 0)
            {
                OnBrowse(actorGuidsInParty.First());
            }
        }

        private void OnEnable()
        {
            EventManager.AddListener<EventHeroRibbonSelect>(HandleHeroRibbonSelected);
        }

        private void OnDisable()
        {
            EventManager.RemoveListener<EventHeroRibbonSelect>(HandleHeroRibbonSelected);
        }

        public void Previous()
        {
            ChangeCurrentActor(-1);
        }

        public void Next()
        {
            ChangeCurrentActor(1);
        }

        private void ChangeCurrentActor(int direction)
        {
            var roster = CampaignBhv.Instance.Roster;
            var actorGuidsInParty = roster.GetActorGuids(RosterStatusType.PARTY);
            var currentIndex = actorGuidsInParty.FindIndex(m_CurrentActorGuid);
            var newIndex = actorGuidsInParty.GetLoopedIndex(currentIndex, direction);

            // A new actor is shown only when the index moved, but the switch sound plays either
            // way, using the serialized override when it is set.
            if (currentIndex != newIndex)
            {
                OnBrowse(actorGuidsInParty[newIndex]);
            }

            EventReference eventRef = AudioPathsBhv.CharacterSheetSwitchActor;
            if (!m_HeroSwitchOverrideEventRef.IsNull)
            {
                eventRef = m_HeroSwitchOverrideEventRef;
            }
            AudioMgr.Instance.Play(eventRef);
        }

        private void OnBrowse(uint newActorGuid)
        {
            // The guid is stored and the event raised even when the library has no instance for
            // it, and in that case the data context keeps its previous values.
            m_CurrentActorGuid = newActorGuid;
            var actorInstance = SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_CurrentActorGuid);
            if (actorInstance != null)
            {
                var resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance.ActorDataId);
                m_DataContextBhv.SetStringValue("actor_name", actorInstance.ActorName);
                m_DataContextBhv.PopulateArtDataContextFromResourceActor(resourceActor);
                m_DataContextBhv.PopulateStatsDataContextFromActor(actorInstance);

                // Clear the data context first, otherwise it will stay stuck with the previous value.
                m_DataContextBhv.SetSpriteValue("actor_glow", null);
                // The glow is filled in later, when the addressable load calls back with its
                // result.
                StartCoroutine(AddressableUtils.SafeLoad<Sprite>(resourceActor.StoryPortraitGlowSpriteReference, (success, result) =>
                {
                    m_DataContextBhv.SetSpriteValue("actor_glow", result);
                }));
            }

            EventPartyBrowsed.Trigger(newActorGuid);
        }

        private void HandleHeroRibbonSelected(EventHeroRibbonSelect obj)
        {
            OnBrowse(obj.m_ActorGuid);
        }
    }
}
