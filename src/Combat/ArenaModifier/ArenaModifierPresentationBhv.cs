/*
 * Shows or hides the visuals of one arena modifier according to whether its id matches the
 * combat's current arena modifier. It initializes when the combat presentation enters INTRO: it
 * stops the director, hides the VFX, applies the current state without timelines and starts
 * listening for EventArenaModifierChanged. Later changes play the start or stop timeline instead
 * of toggling the VFX directly. m_isActive remembers the last applied state, so events that bring
 * no change do nothing.
 */
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Events;
using Assets.Code.Tests;
using Assets.Code.Utils;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.ArenaModifier
{
    [RequireComponent(typeof(PlayableDirector))]
    public class ArenaModifierPresentationBhv : MonoBehaviour, IMonobehaviourValidationTest, IOnCombatPresentationStateChange
    {
        [SerializeField]
        private ParticleSystem m_vfxRoot;

        [SerializeField]
        private string m_arenaModifierId;

        [SerializeField]
        private TimelineAsset m_startTimeline;
        [SerializeField]
        private TimelineAsset m_stopTimeline;

        private bool m_isInitialized;
        private bool m_isActive;
        private PlayableDirector m_myPlayableDirector;

        private void AddListeners()
        {
            EventManager.AddListener<EventArenaModifierChanged>(Handle_EventArenaModifiedChanged);

        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventArenaModifierChanged>(Handle_EventArenaModifiedChanged);
        }

        private void Handle_EventArenaModifiedChanged(EventArenaModifierChanged evt)
        {
            UpdateFromArenaModifier(true);
        }

        public void SerializedFieldValidationTest()
        {
        }

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            // Disabled or inactive objects ignore state changes and so never initialize.
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (enterState == CombatPresentationState.INTRO)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            m_myPlayableDirector = GetComponent<PlayableDirector>();
            m_myPlayableDirector.Stop();

            // Hiding the VFX and clearing m_isActive first makes the following update apply the
            // state from scratch. An active modifier then shows and plays its VFX, and an inactive
            // one stays hidden.
            m_vfxRoot.gameObject.SetActive(false);
            m_isActive = false;
            UpdateFromArenaModifier(false);

            AddListeners();
            m_isInitialized = true;
        }

        private void OnDestroy()
        {
            // Only listeners that Initialize added are removed.
            if (m_isInitialized)
            {
                RemoveListeners();
            }
            m_isInitialized = false;
        }

        private void UpdateFromArenaModifier(bool playTimeline)
        {
            // The ids are compared ignoring case, so an id that differs only in letter case still
            // matches.
            bool isThisArenaModifierActive = string.Compare(m_arenaModifierId, Assets.Code.Utils.SingletonMonoBehaviour<CombatBhv>.Instance.CurrentArenaModifierId, StringComparison.InvariantCultureIgnoreCase) == 0;
            if (isThisArenaModifierActive == m_isActive)
            {
                return;
            }

            if (playTimeline)
            {
                // On this path only the timeline is played, and m_vfxRoot is not toggled here.
                m_myPlayableDirector.Play(isThisArenaModifierActive ? m_startTimeline : m_stopTimeline);
            }
            else
            {
                m_vfxRoot.gameObject.SetActive(isThisArenaModifierActive);
                if (isThisArenaModifierActive)
                {
                    m_vfxRoot.Play();
                }
            }

            m_isActive = isThisArenaModifierActive;
        }

    }
}
