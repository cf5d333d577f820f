/*
 * Provides the pass-turn control for combat. The button is interactable only while the battle
 * state is IN_TURN_SELECT. A click or the SkipTurn input action fires EventBattlePass for the
 * actor last given to OnSelectedActor, then plays the pass-turn sound at that actor's transform.
 * Listeners are registered in Start and removed in OnDestroy.
 */
using Assets.Code.Actor.Queries;
using Assets.Code.Audio;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class PassTurnButtonBhv : MonoBehaviour
    {
        private const string INPUT_ACTION_SKIP_TURN = "SkipTurn";
        /// <summary>
        /// The Button component is looked up again on every access.
        /// </summary>
        private Button Button => GetComponent<Button>();

        /// <summary>
        /// Stays 0 until OnSelectedActor is called.
        /// </summary>
        public uint m_SelectedActorGuid;

        private void Awake()
        {
        }

        private void Start()
        {
            AddEventListeners();
        }

        public void OnDestroy()
        {
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            // Listen to some events to see if we should grey out this button, due to the player not being able to act at that moment.
            EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged, priority: -1000);

            InputSystemBhv.AddListener(INPUT_ACTION_SKIP_TURN, HandleInputSkipTurn);

            Button.onClick.AddListener(OnPass);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);

            InputSystemBhv.RemoveListener(INPUT_ACTION_SKIP_TURN, HandleInputSkipTurn);

            Button.onClick.RemoveListener(OnPass);
        }

        #region EventListeners
        private void HandleEventBattleStateChanged(EventBattleStateChanged battleStateChangedEvent)
        {
            var doEnable = false;
            // Any other target state disables the button. Before the first state change arrives,
            // the button keeps whatever interactable state it already had.
            if (battleStateChangedEvent.m_ToBattleState == BattleState.IN_TURN_SELECT)
            {
                doEnable = true;
            }
            Button.interactable = doEnable;
        }

        private void HandleInputSkipTurn(string action, InputActionDelegateValues values)
        {
            // Only the performed phase of the action counts, and the interactable check means the
            // shortcut is blocked whenever a click would be.
            if (values.m_performed)
            {
                if (Button.interactable)
                {
                    OnPass();
                }
            }
        }
        #endregion

        public void OnSelectedActor(uint actorGuid)
        {
            m_SelectedActorGuid = actorGuid;
        }

        private void OnPass()
        {
            // The pass event is raised before the actor's transform is queried for the sound
            // position.
            EventBattlePass.Trigger(actorGuid: m_SelectedActorGuid);
            var transform = QueryActorTransform.Trigger(actorGuid: m_SelectedActorGuid);
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.PassTurn, transform.Transform);
        }
    }
}
