/*
 * Plays store and hospital feedback sounds. It subscribes to purchase, heal, treatment and
 * insufficient-funds events for its lifetime, from Start to OnDestroy. Each handler picks one of
 * the serialized event references and plays it through AudioMgr with no transform to follow.
 */
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Item.Events;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Sfx
{
    public class StoreSfxBhv : MonoBehaviour
    {
        [SerializeField]
        private EventReference m_purchaseEventRef;

        [SerializeField]
        private EventReference m_purchaseStackEventRef;

        [SerializeField]
        private EventReference m_healPartialEventRef;

        [SerializeField]
        private EventReference m_healTotalEventRef;

        [SerializeField]
        private EventReference m_cureDiseaseEventRef;

        [SerializeField]
        private EventReference m_cureQuirkEventRef;

        [SerializeField]
        private EventReference m_insufficientFundsEventRef;

        /// <summary>
        /// Because subscribing happens in Start, events raised before this object's first frame are
        /// not heard.
        /// </summary>
        private void Start()
        {
            AddListeners();
        }

        /// <summary>
        /// Each handler removed here must match one added in AddListeners, so that all five
        /// subscriptions end with this object.
        /// </summary>
        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventInventoryItemPurchased>(
                HandleEventInventoryItemPurchased, false, -1000);
            EventManager.AddListener<EventHospitalHealActor>(
                HandleEventHospitalHealActor, false, -1000);
            EventManager.AddListener<EventHospitalDiseaseTreated>(
                HandleEventHospitalDiseaseTreated, false, -1000);
            EventManager.AddListener<EventHospitalQuirkTreated>(
                HandleEventHospitalQuirkTreated, false, -1000);
            EventManager.AddListener<EventPurchaseInsufficientFunds>(
                HandleEventPurchaseInsufficientFunds, false, -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventInventoryItemPurchased>(HandleEventInventoryItemPurchased);
            EventManager.RemoveListener<EventHospitalHealActor>(HandleEventHospitalHealActor);
            EventManager.RemoveListener<EventHospitalDiseaseTreated>(HandleEventHospitalDiseaseTreated);
            EventManager.RemoveListener<EventHospitalQuirkTreated>(HandleEventHospitalQuirkTreated);
            EventManager.RemoveListener<EventPurchaseInsufficientFunds>(HandleEventPurchaseInsufficientFunds);
        }

        /// <summary>
        /// Buying the entire stack swaps to the stack sound; any other purchase plays the single
        /// purchase sound.
        /// </summary>
        private void HandleEventInventoryItemPurchased(EventInventoryItemPurchased evt)
        {
            EventReference eventReference = m_purchaseEventRef;

            if (evt.m_isEntireStack)
                eventReference = m_purchaseStackEventRef;

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventReference);
        }

        /// <summary>
        /// A full heal uses the total heal sound; any other heal uses the partial one.
        /// </summary>
        private void HandleEventHospitalHealActor(EventHospitalHealActor evt)
        {
            EventReference eventReference = m_healPartialEventRef;

            if (evt.m_isFullHeal)
                eventReference = m_healTotalEventRef;

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventReference);
        }

        /// <summary>
        /// The event's contents are not read; every disease treatment plays the same sound.
        /// </summary>
        private void HandleEventHospitalDiseaseTreated(EventHospitalDiseaseTreated evt)
        {
            EventReference eventReference = m_cureDiseaseEventRef;
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventReference);
        }

        private void HandleEventHospitalQuirkTreated(EventHospitalQuirkTreated evt)
        {
            EventReference eventReference = m_cureQuirkEventRef;
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventReference);
        }

        /// <summary>
        /// Plays the same sound whichever purchase failed, since the event's contents are not read.
        /// </summary>
        private void HandleEventPurchaseInsufficientFunds(EventPurchaseInsufficientFunds evt)
        {
            EventReference eventReference = m_insufficientFundsEventRef;
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventReference);
        }
    }
}
