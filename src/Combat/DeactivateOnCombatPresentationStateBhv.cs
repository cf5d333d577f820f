/*
 * Hides its GameObject when the combat presentation enters the state chosen in the inspector. It
 * subscribes in Awake and unsubscribes in OnDestroy, so it keeps listening while inactive, and it
 * never reactivates the object.
 */
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Combat
{
    public class DeactivateOnCombatPresentationStateBhv : MonoBehaviour
    {
        [SerializeField]
        private CombatPresentationState m_combatPresentationState = CombatPresentationState.SIZE;

        private void Awake()
        {
            EventManager.AddListener<EventCombatPresentationStateChanged>(OnEventCombatPresentationStateChanged);
        }
        private void OnDestroy()
        {
            EventManager.RemoveListener<EventCombatPresentationStateChanged>(OnEventCombatPresentationStateChanged);
        }

        private void OnEventCombatPresentationStateChanged(EventCombatPresentationStateChanged combatPresentationStateChangedEvent)
        {
            if(combatPresentationStateChangedEvent.m_ToState == m_combatPresentationState)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
