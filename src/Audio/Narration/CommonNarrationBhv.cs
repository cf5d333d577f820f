/*
 * Queues recruit narration when a roster entry moves from hire to party status. The component
 * subscribes in Start and unsubscribes in OnDestroy, so it listens for its whole lifetime rather
 * than for one game mode. The handler looks up the actor instance by GUID and passes its actor
 * data id as the only narration tag.
 */
using UnityEngine;

using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Narration
{
    public class CommonNarrationBhv : MonoBehaviour
    {
        private void Start()
        {
            AddListeners();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged, priority: -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);
        }

        private void HandleEventRosterEntryStatusChanged(EventRosterEntryStatusChanged evt)
        {
            // Only the HIRE to PARTY transition counts, and statuses are compared by reference.
            // Any other transition, such as PARTY to HIRE, is ignored.
            if (ReferenceEquals(evt.m_FromRosterStatus, RosterStatusType.HIRE)
                && ReferenceEquals(evt.m_ToRosterStatus, RosterStatusType.PARTY))
            {

                uint actorGuid = evt.m_ActorGuid;
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                // A missing instance logs an error against this object and skips the narration
                // instead of queuing it with no tag.
                if (actorInstance == null)
                {
                    Debug.LogError($"Couldn't get {nameof(ActorInstance)} {actorGuid} for hire narration.", gameObject);
                    return;
                }

                string actorDataId = actorInstance.ActorDataId;
                var narrationTags = new System.Collections.Generic.List<string>()
                {
                    actorDataId
                };
                NarrationMgr.Instance.Queue(NarrationType.RECRUIT_INN_HERO, narrationTags);
            }
        }
    }
}
